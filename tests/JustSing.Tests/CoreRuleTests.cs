/*
 * Checks the rules of the pure core classes directly, without any UI: mixing and soft clipping,
 * mute/solo bookkeeping, offset clamping and the part cap, count-in rendering and trimming, tap
 * and click latency, WAV reading and writing, song storage, settings and waveform peaks. Each test
 * builds its inputs by hand and compares against values worked out in advance. Tests that touch
 * disk get their own new temp folder.
 */
using System.Text;
using JustSing.Core;

namespace JustSing.Tests;

/// <summary>The rules of JustSing.Core that the jobs rest on.</summary>
public class CoreRuleTests
{
    /// <summary>
    /// At 1000 samples per second, one sample is one millisecond, so offsets in ms map one-to-one
    /// onto sample counts.
    /// </summary>
    private const int Rate = 1000;

    private static string TempDir() => Directory.CreateTempSubdirectory("justsing-core-").FullName;

    [Fact]
    public void Mixer_AppliesMuteSoloVolumeAndOffsets_ThenSoftClips()
    {
        MixClip Clip(float v, int offsetMs = 0, bool mute = false, bool solo = false) =>
            new() { Samples = [v, v, v, v], Volume = 0.5f, OffsetMs = offsetMs, IsMuted = mute, IsSolo = solo };

        // +2 ms pads two samples in front; -1 ms skips the first; the mix is as long as the longest.
        var mix = Mixer.Mix([Clip(0.4f, 2), Clip(0.2f, -1), Clip(0.8f, mute: true)], Rate);
        // Each clip is scaled by volume 0.5, and the muted one drops out. The +2 clip gives
        // [0,0,0.2,0.2,0.2,0.2] and the −1 clip gives [0.1,0.1,0.1]. Their sum,
        // [0.1,0.1,0.3,0.2,0.2,0.2], comes out interleaved as two equal channels, 12 values in
        // all.
        Assert.Equal([0.1f, 0.1f, 0.1f, 0.1f, 0.3f, 0.3f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f], mix);

        // Only the soloed clip is heard: 0.8 × 0.5 = 0.4.
        Assert.Equal(0.4f, Mixer.Mix([Clip(0.8f, solo: true), Clip(0.6f)], Rate)[0]);
        // A muted soloed clip does not silence the others.
        Assert.Equal(0.3f, Mixer.Mix([Clip(0.8f, mute: true, solo: true), Clip(0.6f)], Rate)[0]);
        // If every clip is muted, or an offset skips a clip's whole length, the mix is empty
        // rather than silent.
        Assert.Empty(Mixer.Mix([Clip(0.8f, mute: true)], Rate));
        Assert.Empty(Mixer.Mix([Clip(0.8f, -10)], Rate));

        // 3 × 0.5 = 1.5 goes through SoftClip, just as a direct call would.
        Assert.Equal(Mixer.SoftClip(1.5f), Mixer.Mix([Clip(3f)], Rate)[0]);
        // Past the knee the curve keeps rising toward full scale: just over one is no quieter than one.
        Assert.Equal(0.9f, Mixer.SoftClip(0.9f));
        Assert.True(Mixer.SoftClip(1.01f) > Mixer.SoftClip(1f) && Mixer.SoftClip(1f) > 0.9f);
        Assert.InRange(Mixer.SoftClip(5f), Mixer.SoftClip(1.01f), 1f);
        Assert.Equal(-Mixer.SoftClip(1.01f), Mixer.SoftClip(-1.01f));
        // NaN comes out as silence, not NaN.
        Assert.Equal(0f, Mixer.SoftClip(float.NaN));
        // The second array is scaled by 2 to give [0,0.5,0.8]. It is added onto [0.5], and the
        // result is as long as the longer input.
        Assert.Equal([0.5f, 0.5f, 0.8f], Mixer.Overlay([0.5f], [0f, 0.25f, 0.4f], 2f));
    }

    [Fact]
    public void MixFlags_SoloIsExclusive_AndUnsoloRestoresTheMutesBeforeIt()
    {
        var parts = Enumerable.Range(0, 3).Select(i => new Part { Id = $"p{i}" }).ToList();
        var flags = new MixFlags();
        flags.ToggleMute(parts, "p2");
        flags.ToggleSolo(parts, "p0");
        // Soloing p0 mutes p1 and p2. p2 was already muted by hand.
        Assert.Equal([false, true, true], parts.Select(p => p.IsMuted));
        Assert.Equal([true, false, false], parts.Select(p => p.IsSolo));

        flags.ToggleSolo(parts, "p0");
        // Ending the solo puts back the mutes from before it, so only p2 stays muted.
        Assert.Equal([false, false, true], parts.Select(p => p.IsMuted));
        Assert.DoesNotContain(parts, p => p.IsSolo);

        // Muting the soloed part restores the others first.
        flags.ToggleSolo(parts, "p1");
        flags.ToggleMute(parts, "p1");
        // p1 was soloed, then muted. p0 is unmuted again, p2 keeps its earlier mute, and p1 ends
        // up muted.
        Assert.Equal([false, true, true], parts.Select(p => p.IsMuted));
        Assert.DoesNotContain(parts, p => p.IsSolo);

        // Unmuting another part during a solo ends the solo and keeps the forced mutes.
        flags.ToggleSolo(parts, "p0");
        flags.ToggleMute(parts, "p1");
        Assert.Equal([false, false, true], parts.Select(p => p.IsMuted));
        Assert.DoesNotContain(parts, p => p.IsSolo);

        // An unknown part id throws instead of being ignored.
        Assert.Throws<InvalidOperationException>(() => flags.ToggleSolo(parts, "nope"));
    }

    [Fact]
    public void Offsets_AreClamped_NewPartsFollowTheLastOne_AndTwelvePartsIsTheCap()
    {
        // A positive offset pads zeros in front, and a negative one drops samples. −5 drops more
        // than the two there are and leaves nothing.
        Assert.Equal([0f, 0f, 1f, 2f], OffsetMath.Apply([1f, 2f], 2, Rate));
        Assert.Equal([2f], OffsetMath.Apply([1f, 2f], -1, Rate));
        Assert.Empty(OffsetMath.Apply([1f, 2f], -5, Rate));
        // 10 ms at 48 000 Hz is 480 samples.
        Assert.Equal(480, OffsetMath.SamplesFor(10, 48_000));

        var studio = new StudioController { LatencyMs = 900 };
        var first = studio.KeepTake([1f]);
        // A latency of 900 is held to 400, so the first take is pulled 400 ms earlier.
        Assert.Equal(-400, first.OffsetMs);
        studio.Nudge(first.Id, 30);
        // The first part moves to −370, and the new take copies that offset.
        Assert.Equal(-370, studio.KeepTake([1f]).OffsetMs);
        studio.Nudge(first.Id, -90);
        // −370 − 90 = −460, which is held at the −400 limit.
        Assert.Equal(-400, first.OffsetMs);
        studio.SetOffset(first.Id, 1000);
        // The same ±400 limit applies to a direct set.
        Assert.Equal(400, first.OffsetMs);
        studio.Rename(first.Id, "  Lead ");
        studio.Rename(first.Id, " ");
        // The name is trimmed, and a name that is only blanks leaves the old one in place.
        Assert.Equal("Lead", first.Name);
        Assert.Throws<KeyNotFoundException>(() => studio.ReplaceTake("nope", [1f]));

        while (studio.Song.Parts.Count < AudioFormat.MaxParts) studio.KeepTake([1f]);
        // At the part cap, recording is refused and KeepTake throws. Deleting a part frees a slot.
        Assert.False(studio.CanRecord);
        Assert.Throws<InvalidOperationException>(() => studio.KeepTake([1f]));
        studio.DeletePart(first.Id);
        Assert.True(studio.CanRecord);
        // A deleted part's samples read back as empty, not as an error.
        Assert.Empty(studio.LoadedSamples(first.Id));
    }

    [Fact]
    public void CountIn_ClicksOnTheBeat_AndTheTakeLosesExactlyTheCountIn()
    {
        Assert.Equal(2000, CountIn.DurationMs(120));
        // At 10 BPM, four beats would take 24 000 ms, yet the count-in comes out at 6000.
        Assert.Equal(6000, CountIn.DurationMs(10));
        // 1.5 minutes at 100 BPM is 150 beats. Zero minutes still gives 4.
        Assert.Equal(150, CountIn.BeatsForMinutes(1.5, 100));
        Assert.Equal(4, CountIn.BeatsForMinutes(0, 100));

        var clicks = CountIn.Render(48_000, 120, 4);
        // Four beats at 120 BPM are 2 s, which is 96 000 samples at 48 kHz.
        Assert.Equal(96_000, clicks.Length);
        // Accented first beat, then a softer click every 500 ms, silence between.
        Assert.Equal(0.9f, clicks.Take(288).Max(), 2);
        Assert.Equal(0.55f, clicks.Skip(24_000).Take(288).Max(), 2);
        // Samples 300 to 23 299 are all silent, so each click ends within its first 300 samples.
        Assert.Equal(0f, clicks.Skip(300).Take(23_000).Max());

        float[] take = [0, 0, 1, 2, 3];
        // 2 ms at Rate is two samples, which are cut from the front.
        Assert.Equal([1f, 2f, 3f], TakeMath.TrimCountIn(take, Rate, 2));
        Assert.Empty(TakeMath.TrimCountIn(take, Rate, 5));
        // Trimming nothing still returns a new array, not the input.
        Assert.NotSame(take, TakeMath.TrimCountIn(take, Rate, 0));
    }

    [Fact]
    public void TapCalibrator_JudgesTapsAgainstTheGrid_AndAveragesTheLastTen()
    {
        // The beat is 500 ms at 120 BPM. A tap at 1130 is 130 ms after the beat at 1000.
        Assert.Equal(130, TapCalibrator.OffsetFromTap(1130, 120));
        // A tap at 1400 is nearer the beat at 1500, so it counts as 100 ms early.
        Assert.Equal(-100, TapCalibrator.OffsetFromTap(1400, 120));
        Assert.Equal(10, TapCalibrator.OffsetFromTap(1510, 10));
        // Four taps give no result, and five give their average.
        Assert.Null(TapCalibrator.FinishAtCap([100, 100, 100, 100]));
        Assert.Equal(100, TapCalibrator.FinishAtCap([100, 100, 100, 100, 100]));
        // Only the last ten taps count: five 10s and five 30s average to 20. The four 300s are
        // ignored.
        Assert.Equal(20, TapCalibrator.FinishAtCap([300, 300, 300, 300, 10, 10, 10, 10, 10, 30, 30, 30, 30, 30]));
    }

    [Fact]
    public void ClickLatency_MeasuresFromTheExpectedClick()
    {
        var samples = new float[48_000];
        // A 300-sample burst at 0.8 starts at 12 000, which is 250 ms.
        for (var i = 12_000; i < 12_300; i++) samples[i] = 0.8f;
        // Expected at 200 ms (9600); the click's 2 ms window fills enough 48 ms later.
        Assert.Equal(48, ClickLatency.MeasureDelayMs(samples, 48_000, 200, 100));
        // With 40 in place of 100, the same click, about 48 ms late, gives null.
        Assert.Null(ClickLatency.MeasureDelayMs(samples, 48_000, 200, 40));
        Assert.Null(ClickLatency.MeasureDelayMs([], 48_000, 0, 100));
    }

    [Fact]
    public void WavFile_RoundTripsMono_AndReadsOtherLayoutsAsMono()
    {
        var dir = TempDir();
        var mono = Path.Combine(dir, "a", "mono.wav");
        // The "a" subfolder does not exist yet, so the write has to create it. The 2 is stored
        // clipped to full scale.
        WavFile.WriteMono16(mono, [0.5f, -0.25f, 2f], 22_050);
        var back = WavFile.ReadMono16(mono, out var rate);
        Assert.Equal(22_050, rate);
        Assert.Equal([0.5f, -0.25f, 1f], back.Select(v => MathF.Round(v, 3)));
        Assert.Equal(1f, WavFile.Peak(back), 3);

        var stereo = Path.Combine(dir, "stereo.wav");
        WavFile.WriteStereo16(stereo, [0.5f, 0.25f, -0.5f, 0f, 1f], 44_100);
        // The stereo frames average to (0.5+0.25)/2 = 0.375 and (−0.5+0)/2 = −0.25. The lone
        // trailing 1 does not make a frame and is dropped.
        Assert.Equal([0.375f, -0.25f], WavFile.ReadMono16(stereo, out _).Select(v => MathF.Round(v, 3)));

        // An 8-bit file with an odd-sized chunk, and its pad byte, before fmt.
        var odd = Path.Combine(dir, "odd.wav");
        using (var w = new BinaryWriter(File.Create(odd)))
        {
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(0); w.Write(Encoding.ASCII.GetBytes("WAVE"));
            // The LIST chunk declares 3 bytes but is followed by 4, one of them the pad byte. The
            // reader has to skip it to find fmt. The RIFF size is left at 0.
            w.Write(Encoding.ASCII.GetBytes("LIST")); w.Write(3); w.Write(0);
            w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(2); w.Write(new byte[] { 128, 192 });
        }
        // 8-bit samples are unsigned around 128: 128 gives 0, and (192 − 128) / 128 gives 0.5.
        Assert.Equal([0f, 0.5f], WavFile.ReadMono16(odd, out rate));
        Assert.Equal(8000, rate);

        File.WriteAllText(Path.Combine(dir, "text.wav"), "not audio at all");
        Assert.Throws<InvalidDataException>(() => WavFile.ReadMono16(Path.Combine(dir, "text.wav"), out _));
    }

    [Fact]
    public void SongStore_SavesListsAndLoads_SkippingWhatIsBroken()
    {
        var root = TempDir();
        var studio = new StudioController { SampleRate = 22_050 };
        studio.NewSong("  Duet ", 500);
        var kept = studio.KeepTake([0.5f, -0.5f]);
        var missing = studio.KeepTake([0.25f]);
        studio.Song.Parts.Add(new Part { Name = "Blank" });
        kept.Volume = 0.5f;
        SongStore.Save(studio, Path.Combine(root, "Duet"));
        // The second part's WAV is removed after saving. "broken" has unreadable JSON, and "empty"
        // has no song file.
        File.Delete(Path.Combine(root, "Duet", "audio", missing.FileName));
        Directory.CreateDirectory(Path.Combine(root, "broken"));
        File.WriteAllText(Path.Combine(root, "broken", "song.json"), "{ nope");
        Directory.CreateDirectory(Path.Combine(root, "empty"));
        SongStore.Save(new StudioController { Song = new Song { Name = "alpha" } }, Path.Combine(root, "a"));

        // Only the readable songs are listed, with "alpha" before "Duet".
        Assert.Equal(["alpha", "Duet"], SongStore.List(root).Select(s => s.Name));
        // The count includes the part whose audio is gone and the blank part.
        Assert.Equal("3 parts", SongStore.List(root)[1].Detail);
        Assert.Empty(SongStore.List(Path.Combine(root, "none")));

        var loaded = SongStore.Load(Path.Combine(root, "Duet"));
        Assert.Equal("Duet", loaded.Song.Name);
        // The tempo was given as 500 and comes back as 240.
        Assert.Equal(240, loaded.Song.Bpm);
        // The song records the rate its WAVs were written at.
        Assert.Equal(22_050, loaded.SampleRate);
        Assert.Equal(0.5f, loaded.Song.Parts[0].Volume);
        Assert.Equal([0.5f, -0.5f], loaded.LoadedSamples(kept.Id).Select(v => MathF.Round(v, 3)));
        Assert.Empty(loaded.LoadedSamples(missing.Id));
        // The blank part had no file name and was given one from its id.
        Assert.Equal(loaded.Song.Parts[2].Id + ".wav", loaded.Song.Parts[2].FileName);
        Assert.Equal("Untitled", SongFolder.Sanitize(" / "));
    }

    [Fact]
    public void AppSettings_KeepLatencyPerRoute_ClampedAndWithFallbacks()
    {
        var file = Path.Combine(TempDir(), "settings.json");
        var settings = new AppSettings();
        settings.SetLatency(AudioRoute.Wired, 900);
        settings.Save(file);

        var loaded = AppSettings.Load(file);
        // 900 is stored as 400, and the route counts as calibrated.
        Assert.Equal(400, loaded.LatencyFor(AudioRoute.Wired));
        Assert.True(loaded.IsCalibrated(AudioRoute.Wired));
        Assert.Equal(AudioRoutes.DefaultLatencyMs, loaded.LatencyFor(AudioRoute.BluetoothHeadsetMic));
        // The speaker route falls back to 40, not to the shared default.
        Assert.Equal(40, loaded.LatencyFor(AudioRoute.Speaker));
        loaded.LatencyByRoute["Speaker"] = -1000;
        // Values edited into the dictionary are clamped on the way out too.
        Assert.Equal(-400, loaded.LatencyFor(AudioRoute.Speaker));

        File.WriteAllText(file, "{ corrupt");
        // A corrupt settings file loads as empty settings rather than throwing.
        Assert.Empty(AppSettings.Load(file).LatencyByRoute);
        Assert.False(AudioRoutes.HeadphonesRequiredForOverdub(AudioRoute.Speaker));
        Assert.True(AudioRoutes.HeadphonesRequiredForOverdub(AudioRoute.BluetoothListenPhoneMic));
    }

    [Fact]
    public void WaveformPeaks_CoverEverySampleInEvenBuckets()
    {
        // Peaks are the largest absolute values per bucket. The first bucket's 1 and −2 give 2,
        // and the last sample's 5 reaches the last bucket.
        Assert.Equal([2f, 4f, 5f], WaveformPeaks.Compute([1, -2, 3, -4, 0, 0, 5], 3));
        // Zero buckets give an empty result.
        Assert.Empty(WaveformPeaks.Compute([1], 0));
    }
}
