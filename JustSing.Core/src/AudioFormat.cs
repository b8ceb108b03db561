/*
 * Audio constants shared across the core: sample rate, part cap, and the offset range in ms.
 */
namespace JustSing.Core;

public static class AudioFormat
{
    public const int SampleRate = 48_000;
    public const int MaxParts = 12;
    public const int MinOffsetMs = -400;
    public const int MaxOffsetMs = 400;
}
