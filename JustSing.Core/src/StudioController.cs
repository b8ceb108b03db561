/*
 * Owns the song being edited and the audio of each part, which is kept in a private dictionary
 * keyed by part id, apart from the song's serializable data. Takes are copied in on keep, replace
 * and attach, so callers can reuse their buffers. ToClips pairs each part's settings with its
 * samples for Mixer. A new part inherits an offset: the first part's comes from the measured
 * latency, and each later part's comes from the part before it.
 */
namespace JustSing.Core;

public enum StudioState { Idle, Recording, Reviewing, Playing }

public sealed class StudioController
{
    /// <summary>
    /// Part id → mono samples; a part with no entry reads as an empty buffer.
    /// </summary>
    private readonly Dictionary<string, float[]> _samples = new();

    public Song Song { get; set; } = new();
    public StudioState State { get; set; } = StudioState.Idle;

    public int LatencyMs { get; set; } = AudioRoutes.DefaultLatencyMs;
    public bool LatencyCalibrated { get; set; }
    public bool MetronomeDuringTake { get; set; }
    public int SampleRate { get; set; } = AudioFormat.SampleRate;
    public MixFlags MixFlags { get; } = new();

    /// <summary>
    /// Recording needs a free part slot and the Idle state.
    /// </summary>
    public bool CanRecord => Song.Parts.Count < AudioFormat.MaxParts && State == StudioState.Idle;

    public float[] LoadedSamples(string partId) =>
        _samples.TryGetValue(partId, out var s) ? s : Array.Empty<float>();

    public void NewSong(string name = "Song", int bpm = Tempo.DefaultBpm)
    {
        // A blank name becomes "Song"; BPM is clamped to 40…240.
        Song = new Song { Name = string.IsNullOrWhiteSpace(name) ? "Song" : name.Trim(), Bpm = Tempo.ClampBpm(bpm) };
        _samples.Clear();
        MixFlags.Reset();
        State = StudioState.Idle;
    }

    /// The first part starts against the measured latency; later parts start from the previous part's offset.
    private int OffsetForNewPart(int index)
    {
        // The first part is pulled earlier by the latency, clamped first: 140 ms gives -140, 500
        // gives -400.
        if (index == 0) return -OffsetMath.ClampMs(LatencyMs);
        return Song.Parts[index - 1].OffsetMs;
    }

    public Part KeepTake(float[] samples)
    {
        // Same check as CanRecord's slot test, enforced here with an exception.
        if (Song.Parts.Count >= AudioFormat.MaxParts)
            throw new InvalidOperationException($"That's the max — {AudioFormat.MaxParts} parts.");

        var index = Song.Parts.Count;
        var part = new Part
        {
            Name = $"Part {index + 1}",
            FileName = $"{Guid.NewGuid():N}.wav",
            OffsetMs = OffsetForNewPart(index)
        };
        // Copying keeps later writes to the caller's array out of the stored take.
        _samples[part.Id] = Copy(samples);
        Song.Parts.Add(part);
        State = StudioState.Idle;
        return part;
    }

    public void ReplaceTake(string partId, float[] samples)
    {
        var part = Find(partId);
        // Find throws for an unknown id before anything is stored.
        _samples[part.Id] = Copy(samples);
        State = StudioState.Idle;
    }

    public void DeletePart(string partId)
    {
        var part = Find(partId);
        Song.Parts.Remove(part);
        // Names of the other parts are not renumbered.
        _samples.Remove(partId);
    }

    /// <summary>
    /// Offsets clamp to -400…400, so nudging +50 from 380 stops at 400.
    /// </summary>
    public void SetOffset(string partId, int offsetMs) => Find(partId).OffsetMs = OffsetMath.ClampMs(offsetMs);

    public void Nudge(string partId, int deltaMs) => SetOffset(partId, Find(partId).OffsetMs + deltaMs);

    public void Rename(string partId, string name)
    {
        if (!string.IsNullOrWhiteSpace(name)) Find(partId).Name = name.Trim();
    }

    /// <summary>
    /// Cue and full mix are built the same way, from ToClips under the current mute and solo flags.
    /// </summary>
    public float[] BuildCueMix() => Mixer.Mix(ToClips(), SampleRate);

    public float[] BuildFullMix() => Mixer.Mix(ToClips(), SampleRate);

    public IReadOnlyList<MixClip> ToClips()
    {
        var clips = new List<MixClip>(Song.Parts.Count);
        foreach (var part in Song.Parts)
        {
            clips.Add(new MixClip
            {
                Samples = LoadedSamples(part.Id),
                Volume = part.Volume,
                OffsetMs = part.OffsetMs,
                IsMuted = part.IsMuted,
                IsSolo = part.IsSolo
            });
        }

        return clips;
    }

    public void AttachSamples(string partId, float[] samples) => _samples[partId] = Copy(samples);

    /// <summary>
    /// Returns the live dictionary, not a copy, so later edits show through it.
    /// </summary>
    public IReadOnlyDictionary<string, float[]> AllSamples() => _samples;

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id; the id-based edits above rely on this.
    /// </summary>
    private Part Find(string partId) =>
        Song.Parts.FirstOrDefault(p => p.Id == partId) ?? throw new KeyNotFoundException(partId);

    private static float[] Copy(float[] samples)
    {
        var copy = new float[samples.Length];
        Array.Copy(samples, copy, samples.Length);
        return copy;
    }
}
