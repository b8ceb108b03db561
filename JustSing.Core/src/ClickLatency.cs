/*
 * Measures how late a recorded click arrived by scanning forward from its expected time for the
 * first point where a short running average of absolute sample values reaches 0.15. The result is
 * in ms after the expected time, and it is null if nothing qualifies within the search span.
 */
namespace JustSing.Core;

public static class ClickLatency
{
    /// Measure when the click actually arrived relative to when we expected it.
    public static int? MeasureDelayMs(float[] samples, int sampleRate, int expectedClickAtMs, int maxSearchMs)
    {
        if (samples.Length == 0 || sampleRate <= 0) return null;

        // Both ends are clamped into the buffer; an empty span gives null.
        var from = Math.Max(0, OffsetMath.SamplesFor(expectedClickAtMs, sampleRate));
        var to = Math.Min(samples.Length, from + OffsetMath.SamplesFor(maxSearchMs, sampleRate));
        if (to <= from) return null;

        // At 48000 Hz the window is 96 samples; near the end of the span the average uses fewer.
        var window = Math.Max(1, sampleRate / 500); // 2 ms smoothing
        for (var i = from; i < to; i++)
        {
            float sum = 0;
            var count = Math.Min(window, to - i);
            for (var k = 0; k < count; k++) sum += MathF.Abs(samples[i + k]);
            sum /= count;
            if (sum >= 0.15f)
                return (int)Math.Round((i - from) * 1000.0 / sampleRate);
        }

        return null;
    }
}
