namespace JustSing.Core;

/// <summary>On-disk meaning: Offset shifts the whole part vs the cue (like unplugging and retaking).</summary>
public sealed class Song
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "Song";
    /// <summary>
    /// The rate is stored per song so files saved at another rate load with their own.
    /// </summary>
    public int SampleRate { get; set; } = AudioFormat.SampleRate;
    public int Bpm { get; set; } = Tempo.DefaultBpm;
    public List<Part> Parts { get; set; } = new();
}
