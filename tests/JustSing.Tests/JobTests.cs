/*
 * Runs each user task end to end through StudioViewModel, its pages and the shell. It uses the
 * statically imported TestHost helpers NewStudio, KeepTake, Level, Serve, OpenWindow and Rate.
 * Most tests feed a fake capture or read back what was sent to playback on the audio object that
 * NewStudio returns. They then check view-model state, the files on disk under AppPaths, or both.
 * Tests that open a window first call Serve so pages resolve the same view model.
 */
using System.Reflection;
using System.Text.Json;
using JustSing.Core;
using JustSing.Pages;
using JustSing.Services;
using JustSing.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using static JustSing.Tests.TestHost;

namespace JustSing.Tests;

/// <summary>One test a job of JOBS.md, through the view model and pages as the app joins them.</summary>
public class JobTests
{
    /// <summary>
    /// The 2000 ms count-in at 120 BPM, as a sample count at Rate. The Record test adds this much
    /// silence in front of each capture.
    /// </summary>
    private static readonly int CountInSamples = OffsetMath.SamplesFor(CountIn.DurationMs(120), Rate);

    [Fact]
    public async Task Start_RestoresSettingsAndTheLastSong()
    {
        var (first, audio) = NewStudio();
        await KeepTake(first, audio, Level(9600, 0.25f));
        first.SongName = "Kept";
        first.Bpm = 90;
        await first.SaveSongAsync();
        // This latency is stored for one route and saved with Persist. The app built next must
        // read it back from disk.
        first.Settings.SetLatency(AudioRoute.BluetoothListenPhoneMic, 210);
        first.Persist();

        // Builds the app as it starts for real, so everything below must come from what the first
        // studio saved.
        var app = MauiProgram.CreateMauiApp();
        Serve(app.Services);
        var vm = app.Services.GetRequiredService<StudioViewModel>();
        Assert.Equal("Kept", vm.SongName);
        Assert.Equal(90, vm.Bpm);
        Assert.Equal(210, vm.Studio.LatencyMs);
        Assert.True(vm.Studio.LatencyCalibrated);
        var part = Assert.Single(vm.Parts);
        Assert.Equal(9600, vm.Studio.LoadedSamples(part.Id).Length);

        var shell = Assert.IsType<AppShell>(OpenWindow(app.Services).Page);
        // The shell's first content is the studio page, and it shares the view model registered in
        // the app's services.
        var studio = shell.CurrentItem.CurrentItem.CurrentItem.ContentTemplate.CreateContent();
        Assert.Same(vm, Assert.IsType<StudioPage>(studio).BindingContext);

        // An unreadable last song is reported, and left as it is on disk.
        var songFile = Path.Combine(vm.Settings.LastSongFolder!, "song.json");
        File.WriteAllText(songFile, "{ nope");
        var reopened = new StudioViewModel(audio, new AppPaths());
        Assert.StartsWith("Could not open the last song", reopened.Status);
        // Changing the tempo after the failed open still leaves the broken file untouched.
        reopened.Bpm = 100;
        Assert.Equal("{ nope", File.ReadAllText(songFile));
    }

    [Fact]
    public async Task Screens_AllOpenWithTheirStylesAndBindings()
    {
        var (vm, audio) = NewStudio();
        await KeepTake(vm, audio, Level(9600, 0.5f));
        Serve(vm);
        var shell = Assert.IsType<AppShell>(OpenWindow().Page);
        var studio = (StudioPage)shell.CurrentItem.CurrentItem.CurrentItem.ContentTemplate.CreateContent();

        // A part row, as the list's template makes it.
        var list = studio.GetVisualTreeDescendants().OfType<CollectionView>().Single();
        // The row is built from the list's own template, so the bindings under test are the real
        // ones.
        var row = (View)list.ItemTemplate.CreateContent();
        row.BindingContext = vm.Parts[0];
        var wave = row.GetVisualTreeDescendants().OfType<Controls.WaveformView>().Single();
        Assert.Equal(vm.Parts[0].Peaks, wave.Peaks);
        // A new part's volume is 1, which shows as "100%".
        Assert.Contains(row.GetVisualTreeDescendants().OfType<Label>(), l => l.Text == "100%");

        await shell.GoToAsync("SettingsPage");
        Assert.Same(vm, Assert.IsType<SettingsPage>(shell.CurrentPage).BindingContext);
        await shell.GoToAsync("..");
        await shell.GoToAsync("LoadSongPage");
        Assert.IsType<LoadSongPage>(shell.CurrentPage);
        await shell.GoToAsync("..");
        await vm.OpenTimingAsync(vm.Parts[0].Id);
        Assert.IsType<TimingPage>(shell.CurrentPage);
        await shell.GoToAsync("..");
        await vm.OpenTapDelayAsync();
        Assert.Same(vm, Assert.IsType<TapDelayPage>(shell.CurrentPage).BindingContext);
    }

    [Fact]
    public async Task Record_TrimsTheCountIn_ReviewsAndKeeps_DropsShortTakes_AndStopsAtTwelve()
    {
        var (vm, audio) = NewStudio();
        var sung = Level(24_000, 0.5f);
        // The capture is silence the length of the count-in followed by the sung part. Trimming
        // has to cut exactly that silence.
        audio.Capture = Mixer.Concat(new float[CountInSamples], sung);
        // With the state already Recording, RecordOrStopAsync acts as a stop and takes the
        // capture.
        vm.Studio.State = StudioState.Recording;
        await vm.RecordOrStopAsync();
        Assert.True(vm.IsReviewing);
        // Every peak is 0.5, so none of the silent count-in survived the trim.
        Assert.Equal(0.5f, Assert.Single(vm.PendingPeaks.Distinct()));

        vm.KeepCommand.Execute(null);
        var part = Assert.Single(vm.Studio.Song.Parts);
        Assert.Equal(sung, vm.Studio.LoadedSamples(part.Id));
        // The first part is pulled earlier by the route's delay (wired, not yet set: 140 ms).
        Assert.Equal(-140, part.OffsetMs);
        Assert.Equal("Record next", vm.RecordLabel);

        // Under a tenth of a second after the count-in is dropped without review.
        audio.Capture = new float[CountInSamples + Rate / 10 - 1];
        vm.Studio.State = StudioState.Recording;
        await vm.RecordOrStopAsync();
        Assert.False(vm.IsReviewing);
        Assert.Equal("That take was too short. Try again.", vm.Status);

        audio.Capture = Mixer.Concat(new float[CountInSamples], sung);
        vm.Studio.State = StudioState.Recording;
        await vm.RecordOrStopAsync();
        // Discarding a take under review adds no part.
        vm.DiscardCommand.Execute(null);
        Assert.Single(vm.Parts);

        // The cue: four count-in clicks, then the kept parts; the metronome is laid over it.
        var buildCue = typeof(StudioViewModel).GetMethod("BuildCue", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var lead = Mixer.MonoToStereo(CountIn.Render(Rate, 120, 4));
        var cue = (float[])buildCue.Invoke(vm, null)!;
        Assert.Equal(Mixer.Concat(lead, vm.Studio.BuildCueMix()), cue);
        vm.Studio.MetronomeDuringTake = true;
        var withClicks = (float[])buildCue.Invoke(vm, null)!;
        // With the metronome on, the cue is as long as 8 minutes of clicks at 120 BPM, which is
        // 960 beats. It is doubled for two channels.
        Assert.Equal(2 * CountIn.Render(Rate, 120, CountIn.BeatsForMinutes(8, 120)).Length, withClicks.Length);
        // Interleaved index 2 × Rate + 10 is frame Rate + 5, just after the click at 1 s. There
        // the laid-over metronome makes the signal louder than the plain cue.
        Assert.True(withClicks[2 * Rate + 10] > cue[2 * Rate + 10]);

        // The remaining eleven parts are kept through the controller directly, so ReloadParts is
        // needed before CanAddPart sees them.
        for (var i = 1; i < AudioFormat.MaxParts; i++) vm.Studio.KeepTake(sung);
        vm.ReloadParts();
        Assert.False(vm.CanAddPart);
        await vm.RecordOrStopAsync();
        Assert.Equal("That's the max — 12 parts.", vm.Status);
        Assert.False(vm.IsRecording);
    }

    [Fact]
    public async Task Play_SendsTheFullMixAndStops()
    {
        var (vm, audio) = NewStudio();
        await KeepTake(vm, audio, Level(9600, 0.2f));
        await KeepTake(vm, audio, Level(9600, 0.3f));

        vm.PlayCommand.Execute(null);
        Assert.True(vm.IsPlaying);
        var played = audio.Played!;
        // Both parts start 140 ms (6720 samples) early, summed on both channels.
        Assert.Equal(2 * (9600 - 6720), played.Length);
        // 0.2 + 0.3 = 0.5, which is below the soft-clip knee, so it is unchanged.
        Assert.All(played, s => Assert.Equal(0.5f, s, 5));

        await vm.PlayOrStopAsync();
        Assert.False(vm.IsPlaying);
        Assert.Equal("Ready.", vm.Status);

        await vm.PlayOrStopAsync();
        // Calling the playback-ended callback stands for playback running out by itself.
        audio.PlaybackEnded!();
        Assert.False(vm.IsPlaying);
    }

    [Fact]
    public async Task Share_WritesTheMixAsAnMp3OfItsLength()
    {
        var (vm, audio) = NewStudio();
        var sine = Enumerable.Range(0, 2 * Rate).Select(i => 0.4f * MathF.Sin(i * 2 * MathF.PI * 440 / Rate)).ToArray();
        await KeepTake(vm, audio, sine);
        // The slash is removed from the file name, giving "MySong.mp3".
        vm.SongName = "My/Song";

        await vm.ShareAsync();
        var mp3 = File.ReadAllBytes(Path.Combine(new AppPaths().Exports, "MySong.mp3"));
        var frames = Mp3Frames(mp3, out var rate);
        Assert.Equal(Rate, rate);
        var mixFrames = vm.Studio.BuildFullMix().Length / 2;
        // Each MPEG-1 Layer III frame holds 1152 samples per channel. The frame count must cover
        // the whole mix, with at most four frames to spare.
        Assert.InRange(frames * 1152, mixFrames, mixFrames + 4 * 1152);
    }

    /// <summary>Walks MPEG-1 Layer III frame headers; every byte of the file must be in a frame.</summary>
    private static int Mp3Frames(byte[] mp3, out int sampleRate)
    {
        int[] kbps = [0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320];
        int[] rates = [44100, 48000, 32000];
        int frames = 0, at = 0;
        sampleRate = 0;
        // 0xFF followed by 0xFA or 0xFB is an MPEG-1 Layer III frame sync, with or without CRC.
        // The loop stops at the first byte that does not start a frame.
        while (at + 4 <= mp3.Length && mp3[at] == 0xFF && (mp3[at + 1] & 0xFE) == 0xFA)
        {
            sampleRate = rates[(mp3[at + 2] >> 2) & 3];
            // The frame length is 144 × bitrate / sample rate, plus the padding bit. At 128 kbps
            // and 48 000 Hz that is 384 bytes, or 385 when padded.
            at += 144 * kbps[mp3[at + 2] >> 4] * 1000 / sampleRate + ((mp3[at + 2] >> 1) & 1);
            frames++;
        }
        // Stopping short of the end would mean bytes outside any frame, such as a tag or junk.
        Assert.Equal(mp3.Length, at);
        return frames;
    }

    [Fact]
    public async Task PartRow_RenameMuteSoloAndVolume_ReachTheMixAndTheSavedSong()
    {
        var (vm, audio) = NewStudio();
        await KeepTake(vm, audio, Level(9600, 0.2f));
        await KeepTake(vm, audio, Level(9600, 0.4f));
        vm.Parts[0].Name = "Lead";
        vm.Parts[1].Volume = 0.5;
        Assert.Equal("50%", vm.Parts[1].VolumeLabel);
        // Both parts took the wired route's default 140 ms delay.
        Assert.Equal("-140 ms", vm.Parts[1].OffsetLabel);

        vm.ToggleMute(vm.Parts[0].Id);
        Assert.Equal("Muted", vm.Parts[0].MuteLabel);
        Assert.NotEqual(vm.Parts[1].MuteBackground, vm.Parts[0].MuteBackground);
        await vm.PlayOrStopAsync();
        // With part 0 muted, only part 1 plays: 0.4 × 0.5 = 0.2.
        Assert.Equal(0.2f, audio.Played![0], 5);
        await vm.PlayOrStopAsync();

        vm.ToggleSolo(vm.Parts[0].Id);
        Assert.Equal("Soloed", vm.Parts[0].SoloLabel);
        Assert.Equal("Mute", vm.Parts[0].MuteLabel);
        // Soloing part 0 lifts its own mute and mutes part 1.
        Assert.Equal("Muted", vm.Parts[1].MuteLabel);
        await vm.PlayOrStopAsync();
        // Now only part 0 plays, at full volume: 0.2.
        Assert.Equal(0.2f, audio.Played![0], 5);
        await vm.PlayOrStopAsync();

        vm.SongName = "Rows";
        await vm.SaveSongAsync();
        using var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(new AppPaths().Songs, "Rows", "song.json")));
        var parts = json.RootElement.GetProperty("parts");
        Assert.Equal("Lead", parts[0].GetProperty("name").GetString());
        Assert.Equal(0.5, parts[1].GetProperty("volume").GetDouble());

        vm.DeletePart(vm.Parts[0].Id);
        // The remaining part keeps its name "Part 2" and is not renumbered.
        Assert.Equal("Part 2", Assert.Single(vm.Parts).Name);
    }

    [Fact]
    public async Task Timing_SlideNudgeAndPlayAll_FromTheTimingPage()
    {
        var (vm, audio) = NewStudio();
        await KeepTake(vm, audio, Level(24_000, 0.2f));
        Serve(vm);
        var shell = (Shell)OpenWindow().Page!;
        var id = vm.Parts[0].Id;
        await vm.OpenTimingAsync(id);
        var page = Assert.IsType<TimingPage>(shell.CurrentPage);

        // The slider value 120.4 is rounded to a whole 120 ms.
        page.FindByName<Slider>("OffsetSlider").Value = 120.4;
        Assert.Equal(120, vm.Studio.Song.Parts[0].OffsetMs);
        Assert.Equal("120 ms", vm.Parts[0].OffsetLabel);
        Button ByText(string text) => page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text);
        ((IButton)ByText("−10 ms")).Clicked();
        Assert.Equal(110, vm.Studio.Song.Parts[0].OffsetMs);
        page.FindByName<Slider>("OffsetSlider").Value = 400;
        ((IButton)ByText("+10 ms")).Clicked();
        // The slider is at the 400 limit, so +10 leaves it there.
        Assert.Equal(400, vm.Studio.Song.Parts[0].OffsetMs);
        vm.ApplyTiming(-900);
        Assert.Equal(-400, vm.Studio.Song.Parts[0].OffsetMs);

        ((IButton)ByText("Play all")).Clicked();
        Assert.True(vm.IsPlaying);
        // The −400 ms offset cuts 0.4 s of Rate samples from the 24 000, counted on two channels.
        Assert.Equal(2 * (24_000 - Rate * 400 / 1000), audio.Played!.Length);
    }

    [Fact]
    public async Task SaveNewAndLoad_KeepSongsUnderTheirTitles()
    {
        var (vm, audio) = NewStudio();
        var paths = new AppPaths();
        await KeepTake(vm, audio, Level(9600, 0.2f));
        vm.SongName = "First";
        await vm.SaveSongAsync();
        Assert.True(File.Exists(Path.Combine(paths.Songs, "First", "song.json")));
        Assert.Equal(Path.Combine(paths.Songs, "First"), vm.Settings.LastSongFolder);

        var other = new StudioController();
        other.Song.Name = "Another";
        other.KeepTake(Level(4800, 0.1f));
        other.KeepTake(Level(4800, 0.1f));
        SongStore.Save(other, Path.Combine(paths.Songs, "Another"));

        var saved = vm.ListSavedSongs();
        // "Another" sorts before "First".
        Assert.Equal("Another · 2 parts", saved[0].Name + " · " + saved[0].Detail);
        // A single part is written as "1 part", not "1 parts".
        Assert.Contains(saved, s => s.Folder == Path.Combine(paths.Songs, "First") && s.Detail == "1 part");
        vm.LoadFromFolder(saved[0].Folder);
        Assert.Equal("Another", vm.SongName);
        Assert.Equal(2, vm.Parts.Count);
        Assert.Equal(0.1f, vm.Parts[0].Peaks[0], 3);

        // With a window open, New and a save over another song wait for the answer.
        Serve(vm);
        OpenWindow();
        vm.NewSongCommand.Execute(null);
        vm.SongName = "First";
        // The save is left pending, and the assertions show neither action took effect while the
        // answer is awaited.
        _ = vm.SaveSongAsync();
        Assert.Equal(2, vm.Parts.Count);
        Assert.Equal(saved[0].Folder, vm.Settings.LastSongFolder);

        foreach (var row in vm.Parts.ToArray()) vm.DeletePart(row.Id);
        vm.Bpm = 100;
        // With every part deleted, New goes through here. It keeps the tempo and points
        // LastSongFolder at the "_session" folder.
        vm.NewSongCommand.Execute(null);
        Assert.Equal("Song", vm.SongName);
        Assert.Equal(100, vm.Bpm);
        Assert.Equal(Path.Combine(paths.Songs, "_session"), vm.Settings.LastSongFolder);
    }

    [Fact]
    public void Settings_TempoMicrophoneAndMetronome_AreKept()
    {
        var (vm, _) = NewStudio();
        Serve(vm);
        OpenWindow();
        var page = new SettingsPage();
        // 90.4 BPM is shown and saved as 90.
        page.GetVisualTreeDescendants().OfType<Slider>().Single().Value = 90.4;
        Assert.Equal("90 BPM", vm.BpmLabel);
        // Unticking the phone microphone moves to the headset-mic route and shows the warning
        // banner.
        page.GetVisualTreeDescendants().OfType<CheckBox>().Single().IsChecked = false;
        Assert.Equal(AudioRoutes.HeadsetMicWarning, vm.Banner);
        Assert.True(vm.HeadsetMicHintVisible);
        page.GetVisualTreeDescendants().OfType<Switch>().Single().IsToggled = true;
        Assert.True(vm.Studio.MetronomeDuringTake);

        // All three choices are read back from the settings file, not from memory.
        var stored = AppSettings.Load(new AppPaths().SettingsFile);
        Assert.Equal(90, stored.DefaultBpm);
        Assert.False(stored.UsePhoneMicrophone);
        Assert.Equal(AudioRoute.BluetoothHeadsetMic, stored.Route);
        Assert.True(stored.MetronomeDuringTake);
    }

    [Fact]
    public void SetDelay_AveragesTheTapsAndStoresThemForTheRoute()
    {
        var (vm, audio) = NewStudio();
        Serve(vm);
        OpenWindow();
        var page = new TapDelayPage();
        var tap = (IButton)page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "TAP");

        vm.BeginTapDelay();
        // Starting the test plays 20 clicks at 120 BPM on two channels.
        Assert.Equal(2 * CountIn.Render(Rate, 120, 20).Length, audio.Played!.Length);
        for (var i = 0; i < 3; i++) tap.Clicked();
        // Three taps are too few, so nothing is stored for the route.
        audio.PlaybackEnded!();
        Assert.Equal("Try again — tap with the clicks.", vm.TapStatus);
        Assert.False(vm.Settings.IsCalibrated(AudioRoute.Wired));

        vm.BeginTapDelay();
        // The twelve taps come about 120 ms after the start, so their averaged offset should land
        // near that. The range allows for timing jitter.
        Thread.Sleep(120);
        for (var i = 0; i < 12; i++) tap.Clicked();
        audio.PlaybackEnded!();
        Assert.True(vm.Settings.IsCalibrated(AudioRoute.Wired));
        Assert.InRange(vm.Settings.LatencyFor(AudioRoute.Wired), 115, 200);
        Assert.Equal(vm.Settings.LatencyFor(AudioRoute.Wired), vm.Studio.LatencyMs);
        // Only the wired route was calibrated, and the others keep the default.
        Assert.Equal(AudioRoutes.DefaultLatencyMs, vm.Settings.LatencyFor(AudioRoute.BluetoothListenPhoneMic));
    }

    [Fact]
    public void Route_FollowsTheDeviceAndTheMicrophoneChoice()
    {
        var (vm, audio) = NewStudio();
        audio.Detect = _ => AudioRoute.Speaker;
        vm.RefreshRoute();
        Assert.Equal("Speaker", vm.RouteLabel);
        // The speaker route has no stored value and falls back to 40.
        Assert.Equal(40, vm.Studio.LatencyMs);

        audio.Detect = preferHeadsetMic => preferHeadsetMic ? AudioRoute.BluetoothHeadsetMic : AudioRoute.BluetoothListenPhoneMic;
        vm.Settings.SetLatency(AudioRoute.BluetoothListenPhoneMic, 260);
        vm.RefreshRoute();
        Assert.Equal("Bluetooth headphones + phone mic", vm.RouteLabel);
        // The phone microphone is in use, so the listen-only Bluetooth route and its stored 260
        // apply.
        Assert.Equal(260, vm.Studio.LatencyMs);

        // Turning the phone microphone off re-detects the route straight away, and the latency
        // follows it.
        vm.UsePhoneMicrophone = false;
        Assert.Equal("Bluetooth headset microphone", vm.RouteLabel);
        Assert.Equal(AudioRoutes.DefaultLatencyMs, vm.Studio.LatencyMs);
    }
}
