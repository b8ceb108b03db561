/*
 * Reads and writes PCM WAV files. The writers emit a 44-byte header of RIFF, a 16-byte fmt chunk
 * and a data chunk, then samples clamped to -1…1 and scaled by 32767 into 16-bit little-endian
 * integers. The reader walks the chunks until it reaches data, then averages all channels into one
 * float buffer, decoding 16-bit samples or else unsigned 8-bit. Peak returns the largest magnitude
 * in a buffer.
 */
using System.Text;

namespace JustSing.Core;

public static class WavFile
{
    public static void WriteMono16(string path, float[] samples, int sampleRate)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var fs = File.Create(path);
        WriteMono16(fs, samples, sampleRate);
    }

    public static void WriteMono16(Stream stream, float[] samples, int sampleRate)
    {
        var dataSize = samples.Length * 2;
        // leaveOpen keeps the caller's stream usable after this writer is disposed.
        using var w = new BinaryWriter(stream, Encoding.ASCII, leaveOpen: true);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size is the file length minus 8: 4 for WAVE, 24 for fmt, 8 for the data header,
        // plus the data.
        w.Write(36 + dataSize);
        w.Write(Encoding.ASCII.GetBytes("WAVE"));
        w.Write(Encoding.ASCII.GetBytes("fmt "));
        // fmt fields: chunk size 16, format 1 (PCM), 1 channel, rate, byte rate of rate×2, block
        // align 2, 16 bits.
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(sampleRate);
        w.Write(sampleRate * 2);
        w.Write((short)2);
        w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(dataSize);
        foreach (var t in samples)
        {
            var c = Math.Clamp(t, -1f, 1f);
            // 0.5 × 32767 = 16383.5, which Math.Round takes to the even 16384.
            w.Write((short)Math.Round(c * short.MaxValue));
        }

        w.Flush();
    }

    public static void WriteStereo16(string path, float[] interleaved, int sampleRate)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var fs = File.Create(path);

        // An odd trailing value in the interleaved buffer is dropped.
        var frames = interleaved.Length / 2;
        var dataSize = frames * 4;
        using var w = new BinaryWriter(fs, Encoding.ASCII, leaveOpen: true);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(36 + dataSize);
        w.Write(Encoding.ASCII.GetBytes("WAVE"));
        w.Write(Encoding.ASCII.GetBytes("fmt "));
        w.Write(16);
        w.Write((short)1);
        w.Write((short)2);
        w.Write(sampleRate);
        // Stereo uses 4 bytes per frame, so the byte rate is rate×4 and the block align is 4.
        w.Write(sampleRate * 4);
        w.Write((short)4);
        w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(dataSize);
        for (var i = 0; i < frames * 2; i++)
        {
            var c = Math.Clamp(interleaved[i], -1f, 1f);
            w.Write((short)Math.Round(c * short.MaxValue));
        }
    }

    public static float[] ReadMono16(string path, out int sampleRate)
    {
        using var fs = File.OpenRead(path);
        using var r = new BinaryReader(fs);

        // Checks the RIFF and WAVE tags and skips the size field between them.
        if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new InvalidDataException("Not a WAV file.");
        r.ReadInt32();
        if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "WAVE") throw new InvalidDataException("Not a WAV file.");

        // These defaults apply when no fmt chunk comes before data.
        sampleRate = AudioFormat.SampleRate;
        short channels = 1;
        short bits = 16;
        byte[]? data = null;

        // Stops once fewer than 8 bytes remain for a chunk header.
        while (fs.Position < fs.Length - 8)
        {
            var id = Encoding.ASCII.GetString(r.ReadBytes(4));
            var size = r.ReadInt32();
            if (id == "fmt ")
            {
                r.ReadInt16();
                channels = r.ReadInt16();
                sampleRate = r.ReadInt32();
                r.ReadInt32();
                r.ReadInt16();
                bits = r.ReadInt16();
                // Extended fmt chunks carry extra bytes past the 16 read here; those are skipped,
                // with the pad byte that follows an odd-sized chunk.
                if (size > 16) r.ReadBytes(size - 16 + (size & 1));
            }
            else if (id == "data")
            {
                // Reading stops at the first data chunk; ReadBytes returns fewer bytes if the file
                // ends early.
                data = r.ReadBytes(size);
                break;
            }
            else
            {
                // Chunks are padded to an even size; the pad byte is not counted in size.
                r.ReadBytes(size + (size & 1));
            }
        }

        if (data is null) return Array.Empty<float>();

        // For 16-bit this is 2 bytes per sample; for 8-bit it is 1.
        var bytesPerSample = Math.Max(1, bits / 8);
        // Bytes that don't fill a whole frame are ignored, so 1001 bytes of 16-bit stereo give 250
        // frames.
        var frames = data.Length / (bytesPerSample * Math.Max(1, (int)channels));
        var mono = new float[frames];
        for (var f = 0; f < frames; f++)
        {
            float sum = 0;
            for (var ch = 0; ch < channels; ch++)
            {
                var at = (f * channels + ch) * bytesPerSample;
                // 8-bit samples are unsigned around 128; shifting by 8 scales them to 16-bit, so
                // 255 becomes 32512.
                var s = bits == 16 ? BitConverter.ToInt16(data, at) : (short)((data[at] - 128) << 8);
                sum += s / 32768f;
            }

            // Channels are averaged, so an equal left and right gives that same value.
            mono[f] = sum / channels;
        }

        return mono;
    }

    /// <summary>
    /// Returns 0 for an empty buffer.
    /// </summary>
    public static float Peak(float[] samples)
    {
        float p = 0;
        foreach (var s in samples)
        {
            var a = MathF.Abs(s);
            if (a > p) p = a;
        }

        return p;
    }
}
