using System.Reflection;
using JustSing.Audio;
using JustSing.Core;
using JustSing.Services;
using JustSing.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JustSing.Tests;

/// <summary>
/// Plays the Windows host's part on plain net10.0: app data in a new temporary folder, and the
/// main thread and dispatcher running work inline.
/// </summary>
internal static class TestHost
{
    public const int Rate = AudioFormat.SampleRate;

    public static void NewAppData()
    {
        var dir = Path.Combine(Path.GetTempPath(), "justsing-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new TempFileSystem(dir)]);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new Func<bool>(() => true), new Action<Action>(a => a())]);
        DispatcherProvider.SetCurrent(new InlineDispatcher());
        // No window until a test opens one, so Shell.Current stays null.
        Application.Current = null;
    }

    /// <summary>The studio as MauiProgram joins it, over a fake audio device.</summary>
    public static (StudioViewModel Vm, FakeAudio Audio) NewStudio()
    {
        NewAppData();
        var audio = new FakeAudio();
        return (new StudioViewModel(audio, new AppPaths()), audio);
    }

    /// <summary>Stops a take as the Stop button does (after the count-in) and keeps it.</summary>
    public static async Task KeepTake(StudioViewModel vm, FakeAudio audio, float[] sung)
    {
        audio.Capture = Mixer.Concat(new float[OffsetMath.SamplesFor(CountIn.DurationMs(vm.Bpm), Rate)], sung);
        vm.Studio.State = StudioState.Recording;
        await vm.RecordOrStopAsync();
        vm.KeepCommand.Execute(null);
    }

    public static float[] Level(int samples, float value) => Enumerable.Repeat(value, samples).ToArray();

    /// <summary>Makes the view model the app's service, as the pages look it up.</summary>
    public static void Serve(StudioViewModel vm) => Serve(new ServiceCollection().AddSingleton(vm).BuildServiceProvider());

    public static void Serve(IServiceProvider services) => IPlatformApplication.Current = new TestPlatformApplication(services);

    /// <summary>Creates the App (from MauiProgram's services when given) and its window, as the platform does at start.</summary>
    public static Window OpenWindow(IServiceProvider? services = null)
    {
        var app = services?.GetRequiredService<IApplication>() ?? new App();
        return (Window)((IApplication)app).CreateWindow(null);
    }

    private sealed class TempFileSystem(string dir) : IFileSystem
    {
        public string CacheDirectory => dir;
        public string AppDataDirectory => dir;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
    }

    private sealed class InlineDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) { action(); return true; }
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        public IDispatcher GetForCurrentThread() => this;
    }

    private sealed class TestPlatformApplication(IServiceProvider services) : IPlatformApplication
    {
        public IServiceProvider Services => services;
        public IApplication Application => (IApplication)Microsoft.Maui.Controls.Application.Current!;
    }
}

/// <summary>Records what the studio hands the audio device and returns a capture made by the test.</summary>
internal sealed class FakeAudio : IAudioIO
{
    public Func<bool, AudioRoute> Detect { get; set; } = _ => AudioRoute.Wired;
    public float[] Capture { get; set; } = [];
    public float[]? Played { get; private set; }
    public Action? PlaybackEnded { get; private set; }
    public int Stops { get; private set; }

    public AudioRoute DetectRoute(bool preferHeadsetMic) => Detect(preferHeadsetMic);
    public bool HeadphonesConnected => Detect(false) != AudioRoute.Speaker;
    public void StartPlayback(float[] stereo, int sampleRate, Action onEnded) { Played = stereo; PlaybackEnded = onEnded; }
    public void StartOverdub(float[] cueStereo, int sampleRate, Action<float> onPeak) { }

    public float[] Stop()
    {
        Stops++;
        var captured = Capture;
        Capture = [];
        return captured;
    }

    public float InputPeak => 0f;
    public bool IsBusy => false;
    public void Dispose() { }
}
