/*
 * Times and synthesizes metronome clicks for the count-in and for longer click tracks, always
 * clamping tempo through Tempo.
 */
namespace JustSing.Core;

public static class CountIn
{
    public const int Clicks = 4;

    public const int DefaultBpm = Tempo.DefaultBpm;

    /// Four beats at the given tempo (≈2s at 120 BPM).
    public static int DurationMs(int bpm = DefaultBpm) =>
        (int)Math.Round(240_000.0 / Tempo.ClampBpm(bpm));

    /// <summary>
    /// Beats that cover the given minutes, but never fewer than four; 1.5 minutes at 120 BPM gives
    /// 180.
    /// </summary>
    public static int BeatsForMinutes(double minutes, int bpm) =>
        Math.Max(Clicks, (int)Math.Ceiling(minutes * Tempo.ClampBpm(bpm)));

    public static float[] Render(int sampleRate, int bpm = DefaultBpm, int beats = Clicks)
    {
        // At least one beat; at 120 BPM a beat is 500 ms, so four beats make 2000 ms, or 96000
        // samples at 48000 Hz.
        beats = Math.Max(1, beats);
        var beatMs = 60_000.0 / Tempo.ClampBpm(bpm);
        var totalMs = (int)Math.Round(beats * beatMs);
        var buffer = new float[OffsetMath.SamplesFor(totalMs, sampleRate)];

        for (var beat = 0; beat < beats; beat++)
        {
            var at = OffsetMath.SamplesFor((int)Math.Round(beat * beatMs), sampleRate);
            // Every fourth beat, starting with the first, is accented.
            RenderClick(buffer, at, sampleRate, accent: beat % 4 == 0);
        }

        return buffer;
    }

    public static void RenderClick(float[] dest, int at, int sampleRate, bool accent)
    {
        var amp = accent ? 0.9f : 0.55f;
        // Each click is a 6 ms triangle added onto what is already there; near the buffer end it
        // is shortened.
        var span = Math.Min(OffsetMath.SamplesFor(6, sampleRate), dest.Length - at);
        if (span <= 0 || at < 0) return;

        // The envelope rises linearly over the first half and falls over the rest.
        var rise = Math.Max(1, span / 2);
        for (var j = 0; j < span; j++)
        {
            var env = j < rise ? j / (float)rise : 1f - (j - rise) / (float)Math.Max(1, span - rise);
            dest[at + j] += amp * env;
        }
    }
}
