namespace JustSing.Core;

public sealed class MixClip
{
    public float[] Samples { get; set; } = Array.Empty<float>();
    public float Volume { get; set; } = 1f;
    public int OffsetMs { get; set; }
    public bool IsMuted { get; set; }
    public bool IsSolo { get; set; }
}

public static class Mixer
{
    /// Soft-clips per sample (prevents harsh clipping from multiple simultaneous parts).
    public static float SoftClip(float x)
    {
        if (float.IsNaN(x) || float.IsInfinity(x)) return 0f;
        // Values inside [-0.9, 0.9] pass unchanged, so quiet mixes are bit-identical; beyond that
        // tanh bends the rest smoothly into the last tenth of full scale, so louder never comes
        // out quieter.
        const float knee = 0.9f;
        if (x > knee || x < -knee) return MathF.CopySign(knee + (1f - knee) * MathF.Tanh((MathF.Abs(x) - knee) / (1f - knee)), x);
        return x;
    }

    /// Mixes clips into an interleaved stereo buffer, same signal on both channels (clips are offset-shifted first).
    public static float[] Mix(IReadOnlyList<MixClip> clips, int sampleRate)
    {
        if (clips.Count == 0) return Array.Empty<float>();

        // Solo only counts for a clip that is also unmuted; a muted soloed clip does not silence
        // the rest.
        var anySoloed = clips.Any(c => c.IsSolo && !c.IsMuted);

        // The first pass only finds the longest shifted clip so the output can be allocated once.
        var length = 0;
        foreach (var c in clips)
        {
            if (c.IsMuted) continue;
            if (anySoloed && !c.IsSolo) continue;
            // A positive offset lengthens a clip and a negative one shortens it, so length depends
            // on offsets, not only raw sample counts.
            var shifted = OffsetMath.Apply(c.Samples, c.OffsetMs, sampleRate);
            if (shifted.Length > length) length = shifted.Length;
        }

        // All clips muted, all excluded by solo, or all trimmed away give an empty mix, not
        // silence.
        if (length == 0) return Array.Empty<float>();

        // The output is interleaved stereo, two floats per frame, so its length is twice the
        // longest clip.
        var mix = new float[length * 2];
        foreach (var c in clips)
        {
            if (c.IsMuted) continue;
            if (anySoloed && !c.IsSolo) continue;
            var shifted = OffsetMath.Apply(c.Samples, c.OffsetMs, sampleRate);
            var vol = c.Volume;
            for (var i = 0; i < shifted.Length; i++)
            {
                var v = shifted[i] * vol;
                mix[i * 2] += v;
                mix[i * 2 + 1] += v;
            }
        }

        // Clipping is applied once after summing, so parts can overshoot briefly and be summed
        // linearly before the curve.
        for (var i = 0; i < mix.Length; i++) mix[i] = SoftClip(mix[i]);
        return mix;
    }

    /// Duplicates a mono buffer into an interleaved stereo buffer (same value to both channels).
    public static float[] MonoToStereo(float[] mono)
    {
        var s = new float[mono.Length * 2];
        for (var i = 0; i < mono.Length; i++) { s[i * 2] = mono[i]; s[i * 2 + 1] = mono[i]; }
        return s;
    }

    /// Simple end-to-end concatenation.
    public static float[] Concat(float[] a, float[] b)
    {
        var o = new float[a.Length + b.Length];
        Array.Copy(a, o, a.Length);
        Array.Copy(b, 0, o, a.Length, b.Length);
        return o;
    }

    /// Adds 'over' on top of 'under' starting at sample 0, both mono. 'under' is extended if necessary.
    public static float[] Overlay(float[] under, float[] over, float overGain)
    {
        var length = Math.Max(under.Length, over.Length);
        var o = new float[length];
        if (under.Length > 0) Array.Copy(under, o, under.Length);
        // overlap always equals over.Length, because length is at least that long.
        var overlap = Math.Min(over.Length, length);
        for (var i = 0; i < overlap; i++)
            o[i] = SoftClip(o[i] + over[i] * overGain);
        return o;
    }
}
