/*
 * Reduces a buffer to a fixed number of peak magnitudes for drawing, splitting the samples into
 * near-equal buckets with a fractional step.
 */
namespace JustSing.Core;

public static class WaveformPeaks
{
    /// Peak magnitude per bucket.
    public static float[] Compute(float[] samples, int buckets)
    {
        if (buckets <= 0 || samples.Length == 0) return Array.Empty<float>();

        var peaks = new float[buckets];
        // With 10 samples and 4 buckets the step is 2.5, so the buckets span 0–2, 2–5, 5–7 and
        // 7–10.
        var step = (double)samples.Length / buckets;
        for (var b = 0; b < buckets; b++)
        {
            var start = (int)Math.Floor(b * step);
            var end = (int)Math.Floor((b + 1) * step);
            // The last bucket always runs to the end; with more buckets than samples, some buckets
            // are empty and report 0.
            if (b == buckets - 1) end = samples.Length;
            float peak = 0;
            for (var i = start; i < end; i++)
            {
                var v = MathF.Abs(samples[i]);
                if (v > peak) peak = v;
            }
            peaks[b] = peak;
        }

        return peaks;
    }
}
