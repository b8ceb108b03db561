namespace JustSing.Core;

public static class TakeMath
{
    /// Trims the leading count-in silence from a captured take mono frame.
    public static float[] TrimCountIn(float[] recorded, int sampleRate, int countInMs)
    {
        var skip = OffsetMath.SamplesFor(countInMs, sampleRate);
        // With nothing to skip, a copy is still returned so the caller never shares the recorded
        // buffer.
        if (skip <= 0) return OffsetMath.Apply(recorded, 0, sampleRate);
        // A take no longer than the count-in yields an empty array.
        if (skip >= recorded.Length) return Array.Empty<float>();

        var trimmed = new float[recorded.Length - skip];
        Array.Copy(recorded, skip, trimmed, 0, trimmed.Length);
        return trimmed;
    }
}
