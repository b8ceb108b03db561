/*
 * Converts float samples in the range -1 to 1 into 16-bit PCM, and back, and measures a block's
 * peak as a fraction of full scale.
 */
namespace JustSing.Audio;

internal static class PcmConvert
{
    public static short[] StereoFloatToInt16(float[] stereo)
    {
        var dst = new short[stereo.Length];
        for (var i = 0; i < stereo.Length; i++)
        {
            var v = Math.Clamp(stereo[i], -1f, 1f);
            // Scales by 32767, so 1.0 becomes 32767 and -1.0 becomes -32767, while the reverse
            // conversion divides by 32768.
            dst[i] = (short)Math.Round(v * short.MaxValue);
        }
        return dst;
    }

    public static void ShortsToFloat(short[] src, int count, List<float> dest)
    {
        for (var i = 0; i < count; i++)
            dest.Add(src[i] / 32768f);
    }

    public static float Peak(short[] src, int count)
    {
        var peak = 0;
        for (var i = 0; i < count; i++)
        {
            // Widening to int first matters: Math.Abs on short.MinValue as a short throws, while
            // as an int it gives 32768, a peak of 1.0.
            var a = Math.Abs((int)src[i]);
            if (a > peak) peak = a;
        }
        return peak / 32768f;
    }
}
