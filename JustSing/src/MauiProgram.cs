/*
 * Builds the MAUI app with App as its application type and two bundled fonts registered under
 * aliases. It registers the platform audio IO, app paths and studio view model as singletons, so
 * every resolver of one of these types gets the same instance.
 */
using JustSing.Audio;
using JustSing.Services;
using JustSing.ViewModels;

namespace JustSing;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>().ConfigureFonts(fonts =>
        {
            fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
        });
        builder.Services.AddSingleton<IAudioIO, PlatformAudioIO>();
        builder.Services.AddSingleton<AppPaths>();
        builder.Services.AddSingleton<StudioViewModel>();
        return builder.Build();
    }
}
