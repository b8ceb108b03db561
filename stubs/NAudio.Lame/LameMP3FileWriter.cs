// Stand-in for the NAudio.Lame package on the plain net10.0 build: only what JustSing's WindowsMp3
// calls. It encodes for real through LAME's C library (Debian's libmp3lame0, libmp3lame.so.0).
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame;

/// <summary>LAME's preset_mode values (lame.h).</summary>
public enum LAMEPreset
{
    STANDARD = 1001
}

/// <summary>Encodes 16-bit PCM into an MP3 file.</summary>
public sealed class LameMP3FileWriter : IDisposable
{
    /// <summary>
    /// Unlike NAudio.Lame's writer, which derives from Stream, this class is only IDisposable.
    /// </summary>
    private readonly FileStream _file;
    private readonly int _channels;
    private IntPtr _lame;

    /// <summary>
    /// The id3Tag argument is ignored and no ID3 tag is written. NAudio.Lame writes the tag it is
    /// given.
    /// </summary>
    public LameMP3FileWriter(string path, WaveFormat format, LAMEPreset preset, object? id3Tag)
    {
        if (format.BitsPerSample != 16) throw new ArgumentException("Only 16-bit PCM is supported.", nameof(format));
        _lame = Native.lame_init();
        if (_lame == IntPtr.Zero) throw new InvalidOperationException("LAME could not be started.");
        _channels = format.Channels;
        Native.lame_set_in_samplerate(_lame, format.SampleRate);
        Native.lame_set_num_channels(_lame, _channels);
        Native.lame_set_preset(_lame, (int)preset);
        if (Native.lame_init_params(_lame) < 0)
        {
            Native.lame_close(_lame);
            throw new ArgumentException("LAME refused the wave format.", nameof(format));
        }
        _file = File.Create(path);
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        var pcm = MemoryMarshal.Cast<byte, short>(buffer.AsSpan(offset, count - count % 2)).ToArray();
        var frames = pcm.Length / _channels;
        var mp3 = new byte[frames * 5 / 4 + 7200];
        var n = _channels == 1
            ? Native.lame_encode_buffer(_lame, pcm, pcm, frames, mp3, mp3.Length)
            : Native.lame_encode_buffer_interleaved(_lame, pcm, frames, mp3, mp3.Length);
        if (n < 0) throw new InvalidOperationException($"LAME encode failed ({n}).");
        _file.Write(mp3, 0, n);
    }

    public void Dispose()
    {
        if (_lame == IntPtr.Zero) return;
        var mp3 = new byte[7200];
        var n = Native.lame_encode_flush(_lame, mp3, mp3.Length);
        if (n > 0) _file.Write(mp3, 0, n);
        // The first frame was kept free for the VBR (Xing/LAME) tag, written now that the length is known.
        var tag = (int)Native.lame_get_lametag_frame(_lame, mp3, (UIntPtr)mp3.Length);
        if (tag > 0 && tag <= mp3.Length)
        {
            _file.Position = 0;
            _file.Write(mp3, 0, tag);
        }
        Native.lame_close(_lame);
        _lame = IntPtr.Zero;
        _file.Dispose();
    }

    private static class Native
    {
        private const string Lib = "libmp3lame.so.0";

        [DllImport(Lib)] public static extern IntPtr lame_init();
        [DllImport(Lib)] public static extern int lame_set_in_samplerate(IntPtr gfp, int rate);
        [DllImport(Lib)] public static extern int lame_set_num_channels(IntPtr gfp, int channels);
        [DllImport(Lib)] public static extern int lame_set_preset(IntPtr gfp, int preset);
        [DllImport(Lib)] public static extern int lame_init_params(IntPtr gfp);
        [DllImport(Lib)] public static extern int lame_encode_buffer(IntPtr gfp, short[] left, short[] right, int samples, byte[] mp3, int size);
        [DllImport(Lib)] public static extern int lame_encode_buffer_interleaved(IntPtr gfp, short[] pcm, int samples, byte[] mp3, int size);
        [DllImport(Lib)] public static extern int lame_encode_flush(IntPtr gfp, byte[] mp3, int size);
        [DllImport(Lib)] public static extern UIntPtr lame_get_lametag_frame(IntPtr gfp, byte[] buffer, UIntPtr size);
        [DllImport(Lib)] public static extern int lame_close(IntPtr gfp);
    }
}
