namespace JustSing.Core;

public enum AudioRoute
{
    /// <summary>Phone speaker — no echo headphones; cue and voice both from the phone.</summary>
    Speaker,

    /// <summary>Wired headphones. Lowest latency; safest for mic open all take.</summary>
    Wired,

    /// <summary>Bluetooth headphones, but capture from the PHONE mic. Good during playback; still calibrate.</summary>
    BluetoothListenPhoneMic,

    /// <summary>Bluetooth headset microphone — call-quality audio on many headsets. Avoid for overdubbing.</summary>
    BluetoothHeadsetMic
}

public static class AudioRoutes
{
    /// <summary>Conservative default until the song is aligned by ear. Bluetooth headphones need more.</summary>
    public const int DefaultLatencyMs = 140;

    /// <summary>
    /// The speaker route gets 40 ms; every headphone route shares DefaultLatencyMs until
    /// calibrated.
    /// </summary>
    public static int FallbackLatencyMs(AudioRoute route) => route switch
    {
        AudioRoute.Speaker => 40,
        _ => DefaultLatencyMs
    };

    /// <summary>
    /// Every route except the speaker counts as headphones, including both Bluetooth routes.
    /// </summary>
    public static bool HeadphonesRequiredForOverdub(AudioRoute route) => route != AudioRoute.Speaker;

    /// <summary>
    /// Unknown values fall through to "Speaker", matching the Speaker member.
    /// </summary>
    public static string Describe(AudioRoute route) => route switch
    {
        AudioRoute.Wired => "Wired headphones",
        AudioRoute.BluetoothListenPhoneMic => "Bluetooth headphones + phone mic",
        AudioRoute.BluetoothHeadsetMic => "Bluetooth headset microphone",
        _ => "Speaker"
    };

    public static string HeadsetMicWarning =>
        "A Bluetooth headset mic usually switches to phone-call quality. Playback in the ear may go mono and thin. " +
        "Prefer Bluetooth headphones with the phone microphone.";
}
