using JustSing.ViewModels;
#if WINDOWS
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
#endif

namespace JustSing.Pages;

public partial class StudioPage : ContentPage
{
    /// <summary>
    /// Code-behind for the studio screen; the row buttons pass their part's Id as CommandParameter,
    /// and the handlers below forward it to the view model.
    /// </summary>
    public StudioPage()
    {
        InitializeComponent();
        // If the service is missing, BindingContext is null, and every handler and key press then
        // does nothing.
        BindingContext = IPlatformApplication.Current?.Services.GetService<StudioViewModel>();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is StudioViewModel vm)
        {
            // Re-read on each appearance so the route label matches after returning from another
            // page.
            vm.RefreshRoute();
        }
    }

    private void OnMute(object sender, EventArgs e)
    {
        if (sender is Button button && button.CommandParameter is string id &&
            BindingContext is StudioViewModel vm)
        {
            vm.ToggleMute(id);
        }
    }

    private void OnSolo(object sender, EventArgs e)
    {
        if (sender is Button button && button.CommandParameter is string id &&
            BindingContext is StudioViewModel vm)
        {
            vm.ToggleSolo(id);
        }
    }

    private async void OnDelete(object sender, EventArgs e)
    {
        if (sender is Button button && button.CommandParameter is string id &&
            BindingContext is StudioViewModel vm &&
            await DisplayAlertAsync("Delete part", "Remove this part?", "Delete", "Cancel"))
        {
            vm.DeletePart(id);
        }
    }

    private async void OnTiming(object sender, EventArgs e)
    {
        if (sender is Button button && button.CommandParameter is string id &&
            BindingContext is StudioViewModel vm)
        {
            await vm.OpenTimingAsync(id);
        }
    }

#if WINDOWS
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        if (Handler?.PlatformView is not FrameworkElement native)
        {
            return;
        }

        // Space and R are marked handled so focused controls don't also act on them; the play and
        // record tasks are not awaited.
        native.KeyDown += (_, args) =>
        {
            if (BindingContext is not StudioViewModel vm)
            {
                return;
            }

            switch (args.Key)
            {
                case global::Windows.System.VirtualKey.Space:
                    _ = vm.PlayOrStopAsync();
                    args.Handled = true;
                    break;
                case global::Windows.System.VirtualKey.R:
                    _ = vm.RecordOrStopAsync();
                    args.Handled = true;
                    break;
            }
        };
    }
#endif
}
