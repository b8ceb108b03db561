/*
 * Holds user preferences that are saved as indented JSON, including a latency in milliseconds for
 * each audio route, keyed by the route's enum name. LatencyFor returns the stored value clamped to
 * -400…400, or the route's fallback when nothing is stored. SetLatency clamps the value, stores it
 * and marks the route calibrated. Load falls back to defaults when the file is missing, unreadable
 * or deserializes to null.
 */
using System.Text.Json;

namespace JustSing.Core;

public sealed class AppSettings
{
    public bool UsePhoneMicrophone { get; set; } = true;
    public AudioRoute Route { get; set; } = AudioRoute.BluetoothListenPhoneMic;
    public Dictionary<string, int> LatencyByRoute { get; set; } = new();
    public HashSet<string> CalibratedRoutes { get; set; } = new();
    public bool MetronomeDuringTake { get; set; }
    public int DefaultBpm { get; set; } = Tempo.DefaultBpm;
    public string? LastSongFolder { get; set; }

    public int LatencyFor(AudioRoute route)
    {
        // Keys are enum member names, so renaming a route member leaves its stored latency and
        // calibration unmatched.
        var key = route.ToString();
        return LatencyByRoute.TryGetValue(key, out var ms)
            ? OffsetMath.ClampMs(ms)
            : AudioRoutes.FallbackLatencyMs(route);
    }

    public void SetLatency(AudioRoute route, int ms)
    {
        // Clamped before storing, so 600 is saved as 400.
        LatencyByRoute[route.ToString()] = OffsetMath.ClampMs(ms);
        CalibratedRoutes.Add(route.ToString());
    }

    public bool IsCalibrated(AudioRoute route) => CalibratedRoutes.Contains(route.ToString());

    public static AppSettings Load(string path)
    {
        try
        {
            if (File.Exists(path))
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path)) ?? new AppSettings();
        }
        catch { /* corrupt settings — start fresh */ }

        return new AppSettings();
    }

    public void Save(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Serializes with default options, which are the same naming rules Load reads with.
        File.WriteAllText(path, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
