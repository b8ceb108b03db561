/*
 * Contract for platform audio: choosing an input and output route, playing stereo samples with a
 * callback when playback ends, and overdubbing, which plays a cue while recording and reporting
 * peaks.
 */
using JustSing.Core;

namespace JustSing.Audio;

public interface IAudioIO : IDisposable
{
    AudioRoute DetectRoute(bool preferHeadsetMic);
    bool HeadphonesConnected { get; }

    void StartPlayback(float[] stereo, int sampleRate, Action onEnded);

    void StartOverdub(float[] cueStereo, int sampleRate, Action<float> onPeak);

    /// <summary>
    /// Returns the captured mono samples.
    /// </summary>
    float[] Stop();
    float InputPeak { get; }
    bool IsBusy { get; }
}
