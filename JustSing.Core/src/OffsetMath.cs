namespace JustSing.Core;

public static class OffsetMath
{
    /// <summary>
    /// Keeps every offset inside -400…+400 ms.
    /// </summary>
    public static int ClampMs(int ms) => Math.Clamp(ms, AudioFormat.MinOffsetMs, AudioFormat.MaxOffsetMs);

    /// Positive = start LATER on the timeline (audio written that many ms later).
    /// Negative = start at once but skip the head.
    public static int SamplesFor(int offsetMs, int sampleRate)
    {
        if (sampleRate <= 0) return 0;
        // Rounds to the nearest sample: 10 ms at 48000 Hz is 480 samples; a non-positive rate
        // gives 0, which Apply treats as no shift.
        return (int)Math.Round(offsetMs / 1000.0 * sampleRate);
    }

    /// Applies an offset to a mono buffer: positive offsets pad the front with silence,
    /// negative offsets skip the first samples.
    public static float[] Apply(float[] samples, int offsetMs, int sampleRate)
    {
        if (samples.Length == 0) return Array.Empty<float>();

        var n = SamplesFor(offsetMs, sampleRate);
        if (n == 0)
        {
            // Even with no shift the result is a fresh array, so callers never alias the input.
            var copy = new float[samples.Length];
            Array.Copy(samples, copy, samples.Length);
            return copy;
        }

        if (n > 0)
        {
            // +100 ms at 48000 Hz adds 4800 silent samples in front.
            var padded = new float[samples.Length + n];
            Array.Copy(samples, 0, padded, n, samples.Length);
            return padded;
        }

        // negative: skip the head (entire clip could vanish)
        var skip = Math.Min(-n, samples.Length);
        var keep = samples.Length - skip;
        // A negative offset at least as long as the clip leaves an empty result.
        if (keep <= 0) return Array.Empty<float>();

        var trimmed = new float[keep];
        Array.Copy(samples, skip, trimmed, 0, keep);
        return trimmed;
    }
}
