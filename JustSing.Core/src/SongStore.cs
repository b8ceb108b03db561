/*
 * Saves and loads songs as folders, each holding a camel-case song.json and an audio subfolder
 * with one mono 16-bit WAV per part. Save writes the studio's samples for every part first and
 * then the song. Load reads the song and attaches each WAV it finds to a new studio, matched by
 * part id. List scans a root folder for song folders with a readable song.json and returns them
 * sorted by name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JustSing.Core;

public sealed class SavedSong
{
    public string Folder { get; set; } = "";
    public string Name { get; set; } = "";
    public int PartCount { get; set; }

    public string Detail => PartCount == 1 ? "1 part" : $"{PartCount} parts";
}

public static class SongStore
{
    /// <summary>
    /// Shared by Save, List and Load so property names match when writing and reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public static void Save(StudioController studio, string folder)
    {
        Directory.CreateDirectory(folder);
        var audioDir = Path.Combine(folder, "audio");
        Directory.CreateDirectory(audioDir);

        foreach (var part in studio.Song.Parts)
        {
            // A part without a file name gets one from its id; it is stored on the part, so
            // song.json names it.
            if (string.IsNullOrWhiteSpace(part.FileName))
                part.FileName = $"{part.Id}.wav";

            var samples = studio.LoadedSamples(part.Id);
            // GetFileName strips any directory from the stored name, keeping the WAV inside audio;
            // a part with no loaded samples is written as an empty WAV.
            WavFile.WriteMono16(Path.Combine(audioDir, Path.GetFileName(part.FileName)), samples, studio.SampleRate);
        }

        // song.json is written after the WAVs, so it names only files that were just saved, and
        // records the rate they were written at.
        studio.Song.SampleRate = studio.SampleRate;
        File.WriteAllText(Path.Combine(folder, "song.json"), JsonSerializer.Serialize(studio.Song, JsonOptions));
    }

    public static IReadOnlyList<SavedSong> List(string songsRoot)
    {
        var list = new List<SavedSong>();
        if (!Directory.Exists(songsRoot)) return list;

        foreach (var dir in Directory.GetDirectories(songsRoot))
        {
            var songFile = Path.Combine(dir, "song.json");
            if (!File.Exists(songFile)) continue;
            try
            {
                // Folders whose JSON fails to parse are skipped by the catch below.
                var song = JsonSerializer.Deserialize<Song>(File.ReadAllText(songFile), JsonOptions);
                if (song is null) continue;
                // A blank song name falls back to the folder's own name.
                list.Add(new SavedSong
                {
                    Folder = dir,
                    Name = string.IsNullOrWhiteSpace(song.Name) ? Path.GetFileName(dir) : song.Name,
                    PartCount = song.Parts.Count
                });
            }
            catch
            {
                // skip corrupt folders
            }
        }

        // Sorted case-insensitively, so "abc" and "Abc" sort together.
        return list.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// After loading a Song.json, pull every WAV back into the studio.
    public static StudioController Load(string folder)
    {
        var json = File.ReadAllText(Path.Combine(folder, "song.json"));
        // A JSON null gives an empty song; a missing song.json or malformed JSON throws.
        var song = JsonSerializer.Deserialize<Song>(json, JsonOptions) ?? new Song();
        // The studio rate comes from the file, which Save set to the rate the WAVs were written
        // at.
        var studio = new StudioController { Song = song, SampleRate = song.SampleRate };
        var audioDir = Path.Combine(folder, "audio");
        foreach (var part in song.Parts)
        {
            var path = Path.Combine(audioDir, Path.GetFileName(part.FileName));
            // A part whose WAV is missing keeps no samples and mixes as silence.
            if (!File.Exists(path)) continue;
            // The WAV's own header rate is discarded; song.json's rate is used.
            var samples = WavFile.ReadMono16(path, out _);
            studio.AttachSamples(part.Id, samples);
        }

        return studio;
    }
}
