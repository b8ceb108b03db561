/*
 * Turns a song name into a folder name by trimming, removing characters the platform forbids in
 * file names, and trimming again; a result that is blank or empty becomes "Untitled".
 */
namespace JustSing.Core;

public static class SongFolder
{
    public static string Sanitize(string name)
    {
        var t = (name ?? "").Trim();
        if (string.IsNullOrWhiteSpace(t)) return "Untitled";

        var invalid = Path.GetInvalidFileNameChars();
        var chars = new char[t.Length];
        var n = 0;
        foreach (var c in t)
        {
            if (Array.IndexOf(invalid, c) >= 0) continue;
            chars[n++] = c;
        }

        var cleaned = new string(chars, 0, n).Trim();
        return string.IsNullOrWhiteSpace(cleaned) ? "Untitled" : cleaned;
    }
}
