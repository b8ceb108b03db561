/*
 * Rebuilds the saved-song list each time the page appears, taking the studio view model from the
 * app's services; each song button loads that song's folder into the view model, then navigates
 * back one level.
 */
using JustSing.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace JustSing.Pages;

public partial class LoadSongPage : ContentPage
{
    public LoadSongPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Clearing first stops repeated appearances from stacking duplicate entries.
        SongList.Children.Clear();

        var vm = IPlatformApplication.Current?.Services.GetService<StudioViewModel>();
        // Without the view model the list stays blank, with no message.
        if (vm is null) return;

        var songs = vm.ListSavedSongs();
        if (songs.Count == 0)
        {
            SongList.Children.Add(new Label { Text = "No saved songs yet. Record something, name it, then tap Save.", LineBreakMode = LineBreakMode.WordWrap });
            return;
        }

        foreach (var song in songs)
        {
            var button = new Button { Text = song.Name + "  ·  " + song.Detail, HorizontalOptions = LayoutOptions.Fill };
            button.Clicked += async (_, _) =>
            {
                // The load runs before navigation starts.
                vm.LoadFromFolder(song.Folder);
                await Shell.Current.GoToAsync("..");
            };
            SongList.Children.Add(button);
        }
    }
}
