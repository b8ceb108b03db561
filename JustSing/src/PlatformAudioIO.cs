/*
 * Plays an interleaved stereo float cue and, for overdubs, records 16-bit mono microphone input at
 * the same sample rate while the cue plays. Both start methods call Stop first, load the cue into
 * _playback and create a 4-second buffered provider. PumpPlayback fills that provider before Play
 * and then from a background loop every 15 ms until _busy clears or a newer output replaces this
 * one. Stop tears down both devices and hands back the captured samples as floats, emptying the
 * capture list. Headphone and route detection work only from keywords in the default output
 * device's names.
 */
using JustSing.Audio;
using JustSing.Core;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace JustSing;

/// <summary>
/// Windows audio IO via NAudio: plays a stereo cue and records the microphone alongside it.
/// </summary>
public sealed class PlatformAudioIO : IAudioIO
{
    private WaveOutEvent? _out;
    private WaveInEvent? _in;
    private BufferedWaveProvider? _playBuffer;
    private readonly List<float> _capture = new();

    /// <summary>
    /// Any exception while querying devices counts as no headphones.
    /// </summary>
    public bool HeadphonesConnected
    {
        get
        {
            try
            {
                using var enumerator = new MMDeviceEnumerator();
                var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                var name = (device.FriendlyName + " " + device.DeviceFriendlyName).ToLowerInvariant();
                return name.Contains("headphone") || name.Contains("headset") ||
                       name.Contains("earphone") || name.Contains("bluetooth") ||
                       name.Contains("airpod") || name.Contains("hands-free");
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Without headphones the route is Speaker; a Bluetooth-like name picks between the two
    /// Bluetooth routes by preferHeadsetMic. Any other headphones, or a failed lookup, give Wired.
    /// For example, a device whose only keyword is "earphone" yields Wired.
    /// </summary>
    public AudioRoute DetectRoute(bool preferHeadsetMic)
    {
        if (!HeadphonesConnected) return AudioRoute.Speaker;
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            var name = (device.FriendlyName + " " + device.DeviceFriendlyName).ToLowerInvariant();
            if (name.Contains("bluetooth") || name.Contains("hands-free") ||
                name.Contains("airpod") || name.Contains("headset"))
            {
                return preferHeadsetMic ? AudioRoute.BluetoothHeadsetMic : AudioRoute.BluetoothListenPhoneMic;
            }
        }
        catch
        {
        }
        return AudioRoute.Wired;
    }

    /// <summary>
    /// Set from every recorded buffer during an overdub and reset to 0 by Stop.
    /// </summary>
    public float InputPeak { get; private set; }

    public void StartPlayback(float[] stereo, int sampleRate, Action? onEnded)
    {
        Stop();
        _playback = stereo;
        _playbackCursor = 0;
        _onEnded = onEnded;
        _busy = true;

        // The provider holds 16-bit stereo at the cue's rate. At 44100 Hz its 4 seconds come to
        // 44100 * 2 channels * 2 bytes * 4 = 705600 bytes.
        _playBuffer = new BufferedWaveProvider(new WaveFormat(sampleRate, 16, 2))
        {
            DiscardOnBufferOverflow = true,
            BufferDuration = TimeSpan.FromSeconds(4)
        };
        // Prefills the buffer so output has data as soon as Play starts.
        PumpPlayback();

        var output = _out = new WaveOutEvent { DesiredLatency = 80 };
        // This handler also fires when Stop halts output, so onEnded runs on a manual stop as
        // well; a stop that arrives once another session's output has started is ignored.
        _out.PlaybackStopped += (_, _) => { if (_out != null && _out != output) return; _busy = false; _onEnded?.Invoke(); };
        _out.Init(_playBuffer);
        _out.Play();

        // NAudio wave providers are pull-based; pump PCM on a background thread so the UI stays responsive.
        _ = Task.Run(() => PlayPumpLoop(output));
    }

    private float[] _playback = Array.Empty<float>();
    private int _playbackCursor;
    private Action? _onEnded;
    private Action<float>? _onPeak;
    /// <summary>
    /// Written by Stop and read by the pump loop on another thread; volatile so the loop sees the
    /// change.
    /// </summary>
    private volatile bool _busy;
    public bool IsBusy => _busy;

    /// <summary>
    /// Refills every 15 ms. At 44100 Hz that is about 661 frames (1323 samples) played between
    /// passes, far under the buffer's capacity.
    /// </summary>
    private void PlayPumpLoop(WaveOutEvent output)
    {
        // Each loop pumps for its own output only, so a restart never leaves two loops running.
        while (_busy && _out == output)
        {
            PumpPlayback();
            Thread.Sleep(15);
        }
    }

    /// <summary>
    /// There is no end callback or PlaybackStopped handler here. While _in is set, PumpPlayback
    /// never stops output, so the session runs until Stop.
    /// </summary>
    public void StartOverdub(float[] cueStereo, int sampleRate, Action<float>? onPeak)
    {
        Stop();
        _onPeak = onPeak;
        // Cleared under the same lock the recording callback and Stop use.
        lock (_capture) _capture.Clear();
        _playback = cueStereo;
        _playbackCursor = 0;
        _busy = true;

        // The microphone is started before the cue output, in 20 ms buffers.
        _in = new WaveInEvent { WaveFormat = new WaveFormat(sampleRate, 16, 1), BufferMilliseconds = 20 };
        _in.DataAvailable += (_, e) =>
        {
            // Two bytes per 16-bit sample: 20 ms at 48000 Hz gives 1920 bytes, so n = 960.
            var n = e.BytesRecorded / 2;
            var pcm = new short[n];
            Buffer.BlockCopy(e.Buffer, 0, pcm, 0, n * 2);
            // Locked against Stop, which copies and clears the capture on another thread.
            lock (_capture) PcmConvert.ShortsToFloat(pcm, n, _capture);
            InputPeak = PcmConvert.Peak(pcm, n);
            _onPeak?.Invoke(InputPeak);
        };
        _in.StartRecording();

        _playBuffer = new BufferedWaveProvider(new WaveFormat(sampleRate, 16, 2))
        {
            DiscardOnBufferOverflow = true,
            BufferDuration = TimeSpan.FromSeconds(4)
        };
        PumpPlayback();
        var output = _out = new WaveOutEvent { DesiredLatency = 70 };
        _out.Init(_playBuffer);
        _out.Play();
        _ = Task.Run(() => PlayPumpLoop(output));
    }

    /// <summary>
    /// Can be called with nothing running: the null-conditional calls skip absent devices, and an
    /// empty array comes back. Errors from stopping are swallowed, so disposal and the capture
    /// hand-off still happen.
    /// </summary>
    public float[] Stop()
    {
        // Cleared first so the pump loop exits on its next check.
        _busy = false;
        try { _in?.StopRecording(); } catch { }
        _in?.Dispose();
        _in = null;
        try { _out?.Stop(); } catch { }
        _out?.Dispose();
        _out = null;
        _playBuffer = null;
        float[] captured;
        // Copy and clear share one lock, so no callback can append between them.
        lock (_capture) { captured = _capture.ToArray(); _capture.Clear(); }
        InputPeak = 0f;
        return captured;
    }

    private void PumpPlayback()
    {
        // Read once, since Stop may clear the field while the pump thread is in here.
        var buffer = _playBuffer;
        if (buffer == null) return;
        // Waits until at least 4096 bytes are free, so tiny top-ups are skipped.
        var free = buffer.BufferLength - buffer.BufferedBytes;
        if (free < 4096) return;
        var remaining = _playback.Length - _playbackCursor;
        // Here frames counts floats. Each float becomes one 2-byte short, so free / 2 floats fill
        // the free bytes exactly and never overflow. For example, free = 10000 gives 5000 floats,
        // which is 2500 stereo frames.
        var frames = Math.Min(free / 2, remaining);
        if (frames <= 0)
        {
            // The cue is used up. Output is stopped only with no recorder running and the buffer
            // drained, which raises PlaybackStopped and so onEnded.
            if (buffer.BufferedBytes == 0 && _in == null)
            {
                try { _out?.Stop(); } catch { }
            }
            return;
        }

        var chunk = new float[frames];
        Array.Copy(_playback, _playbackCursor, chunk, 0, frames);
        _playbackCursor += frames;
        var pcm = PcmConvert.StereoFloatToInt16(chunk);
        var bytes = new byte[pcm.Length * 2];
        Buffer.BlockCopy(pcm, 0, bytes, 0, bytes.Length);
        buffer.AddSamples(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Disposing discards the captured samples that Stop returns.
    /// </summary>
    public void Dispose() => Stop();
}
