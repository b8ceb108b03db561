/*
 * Lays out the app's folders under the platform app-data directory and creates the session,
 * session audio and exports folders up front. CurrentSongFolder is the only settable path, and the
 * studio switches it between songs.
 */
using JustSing.Core;

namespace JustSing.Services;

/// <summary>App-private folders for projects and exports.</summary>
public sealed class AppPaths
{
    public string Root { get; }
    public string Songs { get; }
    public string Exports { get; }
    public string SettingsFile { get; }
    public string CurrentSongFolder { get; set; }

    public AppPaths()
    {
        Root = Path.Combine(FileSystem.AppDataDirectory, "JustSing");
        Songs = Path.Combine(Root, "Songs");
        Exports = Path.Combine(Root, "Exports");
        SettingsFile = Path.Combine(Root, "settings.json");
        CurrentSongFolder = Path.Combine(Songs, "_session");
        Directory.CreateDirectory(CurrentSongFolder);
        Directory.CreateDirectory(Path.Combine(CurrentSongFolder, "audio"));
        Directory.CreateDirectory(Exports);
    }

    /// <summary>
    /// This only builds the path from the cleaned title and does not create the folder.
    /// </summary>
    public string FolderForTitle(string title) => Path.Combine(Songs, SongFolder.Sanitize(title));
}
