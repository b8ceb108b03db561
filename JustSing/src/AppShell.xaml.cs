/*
 * Navigation shell that loads its XAML and then registers four page types under string route
 * names, so that navigating to one of those names builds the matching page.
 */
using JustSing.Pages;

namespace JustSing;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute("SettingsPage", typeof(SettingsPage));
        Routing.RegisterRoute("TimingPage", typeof(TimingPage));
        Routing.RegisterRoute("LoadSongPage", typeof(LoadSongPage));
        Routing.RegisterRoute("TapDelayPage", typeof(TapDelayPage));
    }
}
