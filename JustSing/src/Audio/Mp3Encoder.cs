namespace JustSing.Audio;

/// <summary>MP3 encoding (Windows: LAME via NAudio package).</summary>
public static class Mp3Encoder
{
    /// <summary>
    /// Expects interleaved stereo floats, left then right, nominally in -1..1.
    /// </summary>
    public static void EncodeStereoToFile(string path, float[] stereo, int sampleRate)
    {
        WindowsMp3.Encode(path, stereo, sampleRate);
    }
}
