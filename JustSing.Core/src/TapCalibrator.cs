namespace JustSing.Core;

public static class TapCalibrator
{
    /// Average of the last N taps — early taps are slower; the settled ones at the end are right.
    public const int LastTaps = 10;

    /// How many taps are needed before the average is meaningful.
    public const int MinTaps = 5;

    /// Cap on how many times the cue fires. Bluetooth headphones want ~20; wired needs ~10.
    public const int MaxClicks = 20;

    /// The tap is judged against the grid, not against the moment the cue fired — so a slow start
    /// on the first few taps can't drag the result. Returns the error in [-period/2, period/2].
    public static int OffsetFromTap(int tapMs, int bpm)
    {
        // Tempo is clamped first, so the period stays between 250 ms and 1500 ms and the guard
        // below never fires.
        var periodMs = 60000.0 / Tempo.ClampBpm(bpm);
        if (periodMs <= 0) return 0;
        // The nearest grid line wins: at 120 BPM the period is 500 ms, and a tap at 1130 ms snaps
        // to 1000 ms, giving +130.
        var gridMs = Math.Round(tapMs / periodMs) * periodMs;
        return (int)Math.Round(tapMs - gridMs);
    }

    /// Once enough taps are in, takes the average of the last ones.
    public static int? FinishAtCap(IReadOnlyList<int> tapOffsetsMs)
    {
        // Fewer than five taps gives null rather than a shaky average.
        if (tapOffsetsMs.Count < MinTaps) return null;

        var n = Math.Min(LastTaps, tapOffsetsMs.Count);
        // With 14 taps only the last 10 are averaged; the mean is rounded to whole ms.
        return (int)Math.Round(tapOffsetsMs.TakeLast(n).Average());
    }
}
