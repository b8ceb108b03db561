/*
 * Application object that loads its XAML resources and opens one window titled "JustSing" hosting
 * AppShell.
 */
namespace JustSing;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState) =>
        new Window(new AppShell()) { Title = "JustSing" };
}
