/*
 * Settings screen bound to the registered studio view model; the metronome switch updates and
 * saves its setting, and the buttons open tap-delay calibration or go back.
 */
namespace JustSing.Pages;

public partial class SettingsPage : ContentPage
{
    public SettingsPage()
    {
        InitializeComponent();
        // The context is null when no current application or registered view model exists, so each
        // handler checks its type before acting.
        BindingContext = IPlatformApplication.Current?.Services.GetService<ViewModels.StudioViewModel>();
    }

    void OnMetronome(object sender, ToggledEventArgs e)
    {
        if (BindingContext is not ViewModels.StudioViewModel vm)
            return;
        // Updates both the live studio flag and the stored setting before persisting.
        vm.Studio.MetronomeDuringTake = e.Value;
        vm.Settings.MetronomeDuringTake = e.Value;
        vm.Persist();
    }

    async void OnCalibrate(object sender, EventArgs e)
    {
        if (BindingContext is ViewModels.StudioViewModel vm)
            await vm.OpenTapDelayAsync();
    }

    async void OnBack(object sender, EventArgs e) =>
        await Shell.Current.GoToAsync("..");
}
