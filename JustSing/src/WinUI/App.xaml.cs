/*
 * WinUI application that hands startup to the shared MauiProgram.CreateMauiApp.
 */
using Microsoft.UI.Xaml;

namespace JustSing.WinUI;

public partial class App : MauiWinUIApplication
{
    public App()
    {
        InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
