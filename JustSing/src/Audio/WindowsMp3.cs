/*
 * Encodes float stereo samples to an MP3 file: each sample becomes little-endian 16-bit PCM, and
 * the whole buffer goes to a LAME writer at its standard preset.
 */
using NAudio.Lame;
using NAudio.Wave;

namespace JustSing.Audio;

internal static class WindowsMp3
{
    public static void Encode(string path, float[] stereo, int sampleRate)
    {
        // The target folder is created first; the null-forgiving operator assumes the path has a
        // directory part.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var format = new WaveFormat(sampleRate, 16, 2);
        using var writer = new LameMP3FileWriter(path, format, LAMEPreset.STANDARD, null);
        var bytes = new byte[stereo.Length * 2];
        for (var i = 0; i < stereo.Length; i++)
        {
            var s = (short)Math.Round(Math.Clamp(stereo[i], -1f, 1f) * short.MaxValue);
            bytes[i * 2] = (byte)(s & 0xff);
            bytes[i * 2 + 1] = (byte)((s >> 8) & 0xff);
        }
        writer.Write(bytes, 0, bytes.Length);
    }
}
