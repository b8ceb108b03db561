/*
 * View model for the studio page: it keeps the song in StudioController and does capture and
 * playback through IAudioIO. Tapping Record starts an overdub against a cue. Tapping it again runs
 * FinishRecording, which trims the count-in and holds the take as pending until Keep, Redo or
 * Discard. Edits to the song go through Persist, which saves the song to CurrentSongFolder and
 * then the settings file. _studio.State drives IsRecording and IsPlaying, and RaiseTransport must
 * follow each state change so the bindings and command enablement update. A tap-delay run measures
 * output latency and stores it per audio route.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using JustSing.Audio;
using JustSing.Core;
using JustSing.Services;

namespace JustSing.ViewModels;

public sealed class StudioViewModel : INotifyPropertyChanged
{
    private readonly IAudioIO _audio;
    private readonly AppPaths _paths;
    private readonly StudioController _studio = new();
    private AppSettings _settings;
    /// <summary>
    /// Holds the trimmed take that waits for Keep, Redo or Discard, and is null when nothing is
    /// under review.
    /// </summary>
    private float[]? _pending;
    /// <summary>
    /// When set, Keep replaces this part's take instead of adding a part, and recording may go
    /// ahead even at the part cap.
    /// </summary>
    private string? _replacePartId;
    private string _status = "Tap Record and sing.";
    private float _inputPeak;
    private bool _isReviewing;
    /// <summary>
    /// Set when an overdub starts and cleared by FinishRecording or by a failed start. While it is
    /// set, RecordCommand stays enabled only so the take can be stopped.
    /// </summary>
    private bool _busy;
    private string _banner = "";

    public ObservableCollection<PartRow> Parts { get; } = [];

    public StudioViewModel(IAudioIO audio, AppPaths paths)
    {
        _audio = audio;
        _paths = paths;
        _settings = AppSettings.Load(paths.SettingsFile);
        _studio.LatencyMs = _settings.LatencyFor(_settings.Route);
        // Counts as calibrated if the saved route or any route has a calibrated latency.
        _studio.LatencyCalibrated = _settings.IsCalibrated(_settings.Route) || _settings.CalibratedRoutes.Count > 0;
        _studio.MetronomeDuringTake = _settings.MetronomeDuringTake;

        // Reopens the last song only if its folder still holds a song.json. Otherwise the session
        // folder chosen by AppPaths stays current.
        if (!string.IsNullOrWhiteSpace(_settings.LastSongFolder)
            && File.Exists(Path.Combine(_settings.LastSongFolder, "song.json")))
            _paths.CurrentSongFolder = _settings.LastSongFolder;

        // Record stays enabled during a take because the same button stops it.
        RecordCommand = new Command(async () => await RecordOrStopAsync(), () => !_busy || IsRecording);
        PlayCommand = new Command(async () => await PlayOrStopAsync(), () => HasParts && !IsRecording);
        ShareCommand = new Command(async () => await ShareAsync(), () => HasParts && !IsRecording);
        KeepCommand = new Command(KeepPending);
        RedoCommand = new Command(async () => await RedoAsync());
        DiscardCommand = new Command(DiscardPending);
        NewSongCommand = new Command(async () => await NewSongAsync());
        SaveCommand = new Command(async () => await SaveSongAsync());
        LoadCommand = new Command(async () => await Shell.Current.GoToAsync("LoadSongPage"));
        SettingsCommand = new Command(async () => await Shell.Current.GoToAsync("SettingsPage"));

        // Loaded once the commands exist, since loading refreshes their CanExecute.
        TryLoadCurrent();
    }

    public StudioController Studio => _studio;
    public AppSettings Settings => _settings;
    public IAudioIO Audio => _audio;

    public ICommand RecordCommand { get; }
    public ICommand PlayCommand { get; }
    public ICommand ShareCommand { get; }
    public ICommand KeepCommand { get; }
    public ICommand RedoCommand { get; }
    public ICommand DiscardCommand { get; }
    public ICommand NewSongCommand { get; }
    public ICommand SaveCommand { get; }
    public ICommand LoadCommand { get; }
    public ICommand SettingsCommand { get; }

    /// <summary>
    /// Each rename writes the song and settings to disk at once through Persist.
    /// </summary>
    public string SongName { get => _studio.Song.Name; set { _studio.Song.Name = value; Persist(); OnChanged(); } }

    public int Bpm
    {
        // Clamping on read as well means a loaded song with an out-of-range tempo still shows a
        // valid value.
        get => Tempo.ClampBpm(_studio.Song.Bpm);
        set
        {
            _studio.Song.Bpm = Tempo.ClampBpm(value);
            // The chosen tempo also becomes the default that NewSongAsync uses.
            _settings.DefaultBpm = _studio.Song.Bpm;
            Persist();
            OnChanged();
            OnChanged(nameof(BpmLabel));
        }
    }

    public string BpmLabel => $"{Bpm} BPM";

    public double BpmValue
    {
        get => Bpm;
        // Slider values are rounded to a whole BPM, so 119.6 becomes 120 before the setter clamps
        // it.
        set => Bpm = (int)Math.Round(value);
    }

    /// <summary>ON = device microphone (acoustic), OFF = headset mic.</summary>
    public bool UsePhoneMicrophone
    {
        get => _settings.UsePhoneMicrophone;
        set
        {
            _settings.UsePhoneMicrophone = value;
            _settings.Route = value ? AudioRoute.BluetoothListenPhoneMic : AudioRoute.BluetoothHeadsetMic;
            Persist();
            RefreshRoute();
            // The headset mic shows its warning banner and the phone mic clears it.
            Banner = value ? "" : AudioRoutes.HeadsetMicWarning;
            OnChanged();
            OnChanged(nameof(HeadsetMicHintVisible));
        }
    }

    public bool HeadsetMicHintVisible => !UsePhoneMicrophone;

    public string Status { get => _status; set { _status = value; OnChanged(); } }
    public string Banner { get => _banner; set { _banner = value; OnChanged(); OnChanged(nameof(HasBanner)); } }
    public bool HasBanner => !string.IsNullOrWhiteSpace(_banner);

    public bool IsReviewing { get => _isReviewing; set { _isReviewing = value; OnChanged(); } }
    public bool HasParts => Parts.Count > 0;
    public bool CanAddPart => Parts.Count < AudioFormat.MaxParts;
    public bool IsRecording => _studio.State == StudioState.Recording;
    public bool IsPlaying => _studio.State == StudioState.Playing;
    public string RecordLabel => IsRecording ? "Stop" : (Parts.Count == 0 ? "Record" : "Record next");
    public string PlayLabel => IsPlaying ? "Stop" : "Play";
    public string PositionLabel => $"{Parts.Count} / {AudioFormat.MaxParts} parts";

    public float InputPeak { get => _inputPeak; set { _inputPeak = value; OnChanged(); OnChanged(nameof(MeterWidth)); } }
    /// <summary>
    /// The peak is clamped to 0..1 and scaled to 220 units: 0.5 gives 110, and 1.4 caps at 220.
    /// </summary>
    public double MeterWidth => Math.Clamp(_inputPeak, 0f, 1f) * 220f;

    public string RouteLabel => AudioRoutes.Describe(CurrentRoute);
    /// <summary>
    /// The audio layer is queried on every read, so the value follows devices as they connect or
    /// disconnect.
    /// </summary>
    public AudioRoute CurrentRoute => _audio.DetectRoute(!UsePhoneMicrophone);

    public float[] PendingPeaks => _pending is not null ? WaveformPeaks.Compute(_pending, 64) : [];

    public event PropertyChangedEventHandler? PropertyChanged;

    public void RefreshRoute()
    {
        // Latency follows the route detected now rather than the saved one.
        _studio.LatencyMs = _settings.LatencyFor(CurrentRoute);
        OnChanged(nameof(RouteLabel));
        OnChanged(nameof(CurrentRoute));
    }

    public async Task RecordOrStopAsync()
    {
        if (IsRecording) { FinishRecording(); return; }
        if (IsPlaying) StopPlayback();
        // Once the part cap is reached, recording is refused unless it replaces an existing part.
        if (!_studio.CanRecord && _replacePartId is null) { Status = "That's the max — 12 parts."; return; }

        var allowed = await Permissions.RequestAsync<Permissions.Microphone>() == PermissionStatus.Granted;
        if (!allowed) { Status = "Microphone permission is required."; return; }

        // Extra layers need headphones so the other parts don't reach the mic.
        RefreshRoute();
        var recordRoute = CurrentRoute;
        // Only the first part may be recorded through the speaker.
        if (Parts.Count > 0 && recordRoute == AudioRoute.Speaker)
        {
            Banner = "Plug in or connect headphones so the other parts don’t get recorded by the mic.";
            Status = "Headphones needed to add another part.";
            return;
        }

        Banner = recordRoute == AudioRoute.BluetoothHeadsetMic ? AudioRoutes.HeadsetMicWarning : "";

        try
        {
            DeviceDisplay.KeepScreenOn = true;
            // BuildCue runs inside the try, so a failure there is reported through Status like a
            // failed start.
            var cue = BuildCue();
            _busy = true;
            _studio.State = StudioState.Recording;
            RaiseTransport();
            Status = Parts.Count == 0 ? "Sing. Tap Stop when you’re done." : "Sing along. Tap Stop when you’re done.";
            // Peak callbacks are moved to the main thread because InputPeak raises PropertyChanged
            // for the bound meter.
            _audio.StartOverdub(cue, AudioFormat.SampleRate, peak =>
                MainThread.BeginInvokeOnMainThread(() => InputPeak = peak));
        }
        catch (Exception ex)
        {
            _studio.State = StudioState.Idle;
            Status = "Could not start recording: " + ex.Message;
            DeviceDisplay.KeepScreenOn = false;
            _busy = false;
            RaiseTransport();
        }
    }

    public async Task PlayOrStopAsync()
    {
        if (IsPlaying || IsRecording) { StopPlayback(); return; }
        if (!HasParts) return;
        try
        {
            var mix = _studio.BuildFullMix();
            // An empty mix returns before the state changes, so the transport stays idle.
            if (mix.Length == 0) { Status = "Nothing to play yet."; return; }
            _studio.State = StudioState.Playing;
            RaiseTransport();
            Status = "Playing all parts.";
            // start playback and return immediately so the stop button stays responsive
            _audio.StartPlayback(mix, AudioFormat.SampleRate, () =>
                MainThread.BeginInvokeOnMainThread(() => { _studio.State = StudioState.Idle; Status = "Ready."; RaiseTransport(); }));
        }
        catch (Exception ex) { Status = "Playback failed: " + ex.Message; _studio.State = StudioState.Idle; RaiseTransport(); }
        // The method stays awaitable for the command, but nothing is awaited.
        await Task.CompletedTask;
    }

    public async Task ShareAsync()
    {
        if (!HasParts) return;
        try
        {
            Status = "Mixing…";
            var mix = _studio.BuildFullMix();
            // Characters that file names can't hold are removed from the song name. A name made
            // only of such characters or of whitespace falls back to JustSing.
            var safe = new string(SongName.Where(ch => !Path.GetInvalidFileNameChars().Contains(ch)).ToArray());
            if (string.IsNullOrWhiteSpace(safe)) safe = "JustSing";
            var path = Path.Combine(_paths.Exports, safe + ".mp3");

            // Encoding runs off the UI thread so the status can show while it works.
            await Task.Run(() => Mp3Encoder.EncodeStereoToFile(path, mix, AudioFormat.SampleRate));

            var shareFile = path;
            // A file under 64 bytes counts as a failed export. A .wav at the same path is tried
            // next, and if that is also missing or tiny, the error ends up in Status.
            if (!File.Exists(shareFile) || new FileInfo(shareFile).Length < 64)
            {
                shareFile = Path.ChangeExtension(path, ".wav");
                if (!File.Exists(shareFile) || new FileInfo(shareFile).Length < 64)
                    throw new InvalidOperationException("Export produced an empty file.");
            }

            await Share.Default.RequestAsync(new ShareFileRequest { Title = SongName, File = new ShareFile(shareFile) });
            Status = "Shared.";
        }
        catch (Exception ex) { Status = "Share failed: " + ex.Message; }
    }

    public async Task OpenTapDelayAsync()
    {
        await Shell.Current.GoToAsync("TapDelayPage");
    }

    /// <summary>
    /// Mute and solo flags are stored with the song, so each toggle rebuilds the rows and saves.
    /// </summary>
    public void ToggleMute(string id) { _studio.MixFlags.ToggleMute(_studio.Song.Parts, id); ReloadParts(); Persist(); }
    public void ToggleSolo(string id) { _studio.MixFlags.ToggleSolo(_studio.Song.Parts, id); ReloadParts(); Persist(); }

    public IReadOnlyList<SavedSong> ListSavedSongs() => SongStore.List(_paths.Songs);

    public void LoadFromFolder(string folder)
    {
        // If SongStore.Load throws, the error reaches the caller and no state has been changed
        // yet.
        var loaded = SongStore.Load(folder);
        _studio.Song = loaded.Song;
        // Samples are attached by part id after the song is swapped in, so the controller holds
        // audio for each loaded part.
        foreach (var p in loaded.Song.Parts) _studio.AttachSamples(p.Id, loaded.LoadedSamples(p.Id));
        _paths.CurrentSongFolder = folder;
        _settings.LastSongFolder = folder;
        ReloadParts();
        Persist();
        Status = "Loaded " + SongName + ".";
    }

    public async Task SaveSongAsync()
    {
        var dest = _paths.FolderForTitle(SongName);
        // Full paths are compared case-insensitively, so saving under the current song's own title
        // never asks to replace itself.
        var same = string.Equals(Path.GetFullPath(dest), Path.GetFullPath(_paths.CurrentSongFolder), StringComparison.OrdinalIgnoreCase);
        // The prompt appears only when a different folder already holds a song.json. An existing
        // folder without one is written into without asking.
        if (Directory.Exists(dest) && !same && File.Exists(Path.Combine(dest, "song.json")))
        {
            var replace = await Shell.Current.DisplayAlertAsync(
                "Replace saved song?",
                "A saved song named “" + SongFolder.Sanitize(SongName) + "” already exists. Replace it?",
                "Replace", "Cancel");
            if (!replace) return;
        }

        // Because CurrentSongFolder changes first, Persist then writes the whole song into the new
        // folder.
        _paths.CurrentSongFolder = dest;
        _settings.LastSongFolder = dest;
        Status = Persist() ? "Saved “" + SongName + "”." : "Could not save “" + SongName + "”.";
    }

    public void DeletePart(string id)
    {
        _studio.DeletePart(id);
        ReloadParts();
        Persist();
        Status = "Part deleted.";
    }

    public async Task OpenTimingAsync(string id)
    {
        // ApplyTiming later reads this id, so it must be set before the timing page opens.
        TimingTargetId = id;
        await Shell.Current.GoToAsync("TimingPage");
    }

    public string? TimingTargetId { get; set; }

    public void ApplyTiming(int offsetMs)
    {
        // Does nothing unless OpenTimingAsync has chosen a part.
        if (TimingTargetId is null) return;
        _studio.SetOffset(TimingTargetId, offsetMs);
        ReloadParts();
        Persist();
    }

    public void ReloadParts()
    {
        // The rows are rebuilt from the song each time rather than updated in place.
        Parts.Clear();
        foreach (var p in _studio.Song.Parts)
            Parts.Add(new PartRow(p, _studio.LoadedSamples(p.Id)));
        OnChanged(nameof(HasParts));
        OnChanged(nameof(CanAddPart));
        OnChanged(nameof(PositionLabel));
        OnChanged(nameof(SongName));
        RaiseTransport();
    }

    public bool Persist()
    {
        // Song save errors are swallowed so UI changes never fail, and reported through the result
        // for Save; settings save errors still propagate.
        var saved = true;
        // Any song save exception is caught and shows up only in the return value.
        try { SongStore.Save(_studio, _paths.CurrentSongFolder); } catch { saved = false; }
        _settings.LastSongFolder = _paths.CurrentSongFolder;
        // Settings are written even when the song save failed.
        _settings.Save(_paths.SettingsFile);
        // Re-announcing Bpm here refreshes the tempo display after a load or a new song, because
        // those replace the song without going through the Bpm setter.
        OnChanged(nameof(Bpm));
        OnChanged(nameof(BpmLabel));
        return saved;
    }

    // --- Tap delay (20 clicks) ---

    private readonly List<int> _tapOffsets = [];
    /// <summary>
    /// Started just before the click preview is requested, and each tap is timed against it.
    /// </summary>
    private Stopwatch? _tapClock;
    /// <summary>
    /// Cleared on finish or cancel, so late taps and a late preview-end callback are ignored.
    /// </summary>
    private bool _tapActive;

    public string TapStatus { get; private set; } =
        "Twenty clicks. Start tapping whenever you're ready — we'll use your last ten taps.";

    public void BeginTapDelay()
    {
        _tapOffsets.Clear();
        _tapActive = true;
        // Stops any current playback or take before the preview starts.
        _audio.Stop();
        var preview = Mixer.MonoToStereo(CountIn.Render(AudioFormat.SampleRate, Bpm, TapCalibrator.MaxClicks));
        _tapClock = Stopwatch.StartNew();
        TapStatus = "Twenty clicks. Start tapping whenever you're ready — we'll use your last ten taps.";
        OnChanged(nameof(TapStatus));
        // When the preview ends, FinishTapDelayAtCap runs on the main thread to work out the delay
        // from the collected taps.
        _audio.StartPlayback(preview, AudioFormat.SampleRate, () =>
            MainThread.BeginInvokeOnMainThread(FinishTapDelayAtCap));
    }

    public void RegisterTap()
    {
        if (!_tapActive || _tapClock is null) return;
        // The elapsed time and the tempo go to TapCalibrator, which turns each tap into one
        // offset.
        var offset = TapCalibrator.OffsetFromTap((int)_tapClock.ElapsedMilliseconds, Bpm);
        _tapOffsets.Add(offset);
        // The prompt changes once the tap count reaches TapCalibrator.LastTaps.
        TapStatus = _tapOffsets.Count < TapCalibrator.LastTaps
            ? $"Taps: {_tapOffsets.Count}. Keep going until the clicks stop."
            : $"Taps: {_tapOffsets.Count}. Keep tapping with the beat.";
        OnChanged(nameof(TapStatus));
    }

    public void CancelTapDelay()
    {
        _tapActive = false;
        _audio.Stop();
        _tapClock = null;
        _tapOffsets.Clear();
    }

    private void FinishTapDelayAtCap()
    {
        if (!_tapActive) return;
        var delay = TapCalibrator.FinishAtCap(_tapOffsets);
        // A null result means the taps couldn't be used, so the run ends without changing the
        // stored latency.
        if (delay is null)
        {
            _tapActive = false;
            _tapClock = null;
            TapStatus = "Try again — tap with the clicks.";
            OnChanged(nameof(TapStatus));
            Status = TapStatus;
            return;
        }

        CompleteTapDelay(delay.Value);
    }

    private void CompleteTapDelay(int delayMs)
    {
        // This guard stops a second completion from saving twice or navigating back twice.
        if (!_tapActive) return;
        _tapActive = false;
        _audio.Stop();
        _tapClock = null;

        // The stored delay is never negative: a clamped -30 becomes 0.
        var finalMs = Math.Max(0, OffsetMath.ClampMs(delayMs));
        // The delay is stored for the route in use now, so other routes keep their own values.
        _settings.SetLatency(CurrentRoute, finalMs);
        _studio.LatencyMs = finalMs;
        _studio.LatencyCalibrated = true;
        Persist();

        TapStatus = $"Delay set to {finalMs} ms. New parts will use this until you change one.";
        Status = TapStatus;
        OnChanged(nameof(TapStatus));

        // Return to Studio
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try { await Shell.Current.GoToAsync(".."); } catch { }
        });
    }

    private float[] BuildCue()
    {
        // 4-beat click lead-in, then the cue mix if any parts exist
        var lead = Mixer.MonoToStereo(CountIn.Render(AudioFormat.SampleRate, Bpm, CountIn.Clicks));
        // With no parts, the lead-in is followed by a silent buffer of SampleRate × 2 floats
        // (88,200 at 44,100 Hz), so the first take still has a cue to play against.
        var cue = Parts.Count == 0
            ? new float[AudioFormat.SampleRate * 2]
            : _studio.BuildCueMix();
        var mix = Mixer.Concat(lead, cue);
        if (_studio.MetronomeDuringTake)
        {
            // Eight minutes of clicks at the song tempo are overlaid at 0.35 gain from the start
            // of the lead-in.
            var beats = CountIn.BeatsForMinutes(8, Bpm);
            var clicks = Mixer.MonoToStereo(CountIn.Render(AudioFormat.SampleRate, Bpm, beats));
            mix = Mixer.Overlay(mix, clicks, 0.35f);
        }
        return mix;
    }

    private void FinishRecording()
    {
        var raw = _audio.Stop();
        DeviceDisplay.KeepScreenOn = false;
        _busy = false;

        // The count-in length at the current tempo is cut from the front, so the kept take starts
        // where the cue mix starts.
        var trimmed = TakeMath.TrimCountIn(raw, AudioFormat.SampleRate, CountIn.DurationMs(Bpm));
        // A trimmed take shorter than a tenth of SampleRate samples is rejected; at 44,100 Hz that
        // means fewer than 4,410 samples.
        if (trimmed.Length < AudioFormat.SampleRate / 10)
        {
            _studio.State = StudioState.Idle;
            Status = "That take was too short. Try again.";
            RaiseTransport();
            return;
        }

        _pending = trimmed;
        _studio.State = StudioState.Reviewing;
        IsReviewing = true;
        Status = "Keep it, or redo.";
        OnChanged(nameof(PendingPeaks));
        RaiseTransport();
    }

    private void KeepPending()
    {
        if (_pending is null) return;
        // A pending replacement overwrites that part's take and then clears the target, so the
        // next Keep adds a new part again.
        if (_replacePartId is not null)
        {
            _studio.ReplaceTake(_replacePartId, _pending);
            _replacePartId = null;
        }
        else
        {
            _studio.KeepTake(_pending);
        }
        _pending = null;
        IsReviewing = false;
        _studio.State = StudioState.Idle;
        ReloadParts();
        Persist();
        Status = "Kept. Record the next part when you’re ready.";
        RaiseTransport();
    }

    private async Task RedoAsync()
    {
        // The pending take is dropped first so the new take starts from Idle.
        DiscardPending();
        await RecordOrStopAsync();
    }

    private void DiscardPending()
    {
        _pending = null;
        IsReviewing = false;
        _studio.State = StudioState.Idle;
        Status = "Discarded.";
        RaiseTransport();
    }

    private void StopPlayback()
    {
        _audio.Stop();
        DeviceDisplay.KeepScreenOn = false;
        _studio.State = StudioState.Idle;
        Status = "Ready.";
        RaiseTransport();
    }

    private async Task NewSongAsync()
    {
        // Confirmation is asked only when there are parts to lose.
        if (HasParts)
        {
            var ok = await Shell.Current.DisplayAlertAsync("New song", "Start over? This song will be replaced.", "Start over", "Cancel");
            if (!ok) return;
        }
        _audio.Stop();
        _studio.NewSong("Song", _settings.DefaultBpm);
        // A new song always goes back to the shared session folder.
        _paths.CurrentSongFolder = Path.Combine(_paths.Songs, "_session");
        _settings.LastSongFolder = _paths.CurrentSongFolder;
        ReloadParts();
        Persist();
        Status = "Tap Record and sing.";
    }

    private void TryLoadCurrent()
    {
        try
        {
            // With no song.json, the studio keeps the fresh song it was built with.
            if (!File.Exists(Path.Combine(_paths.CurrentSongFolder, "song.json"))) return;
            var loaded = SongStore.Load(_paths.CurrentSongFolder);
            _studio.Song = loaded.Song;
            foreach (var p in loaded.Song.Parts) _studio.AttachSamples(p.Id, loaded.LoadedSamples(p.Id));
            ReloadParts();
        }
        catch (Exception ex)
        {
            // The unreadable song is left on disk: the studio moves to a scratch folder of its own,
            // so Persist can't write over it.
            _paths.CurrentSongFolder = Path.Combine(_paths.Songs, "_session-" + _studio.Song.Id);
            Status = "Could not open the last song: " + ex.Message;
        }
    }

    /// <summary>
    /// Call after any change to _studio.State or Parts. It re-raises each transport binding and
    /// re-queries CanExecute for the three commands whose enablement depends on them.
    /// </summary>
    private void RaiseTransport()
    {
        OnChanged(nameof(IsRecording));
        OnChanged(nameof(IsPlaying));
        OnChanged(nameof(RecordLabel));
        OnChanged(nameof(PlayLabel));
        OnChanged(nameof(HasParts));
        ((Command)RecordCommand).ChangeCanExecute();
        ((Command)PlayCommand).ChangeCanExecute();
        ((Command)ShareCommand).ChangeCanExecute();
    }

    /// <summary>
    /// CallerMemberName lets property setters call this with no argument.
    /// </summary>
    private void OnChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
