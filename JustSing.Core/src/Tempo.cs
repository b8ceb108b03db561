/*
 * Tempo bounds in beats per minute, with a clamp into 40…240, so 300 becomes 240.
 */
namespace JustSing.Core;

public static class Tempo
{
    public const int MinBpm = 40;
    public const int MaxBpm = 240;
    public const int DefaultBpm = 120;

    public static int ClampBpm(int bpm) => Math.Clamp(bpm, MinBpm, MaxBpm);
}
