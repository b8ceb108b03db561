namespace JustSing.Core;

public sealed class Part
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "Part";
    /// Timeline shift in ms, -400…+400. Rendering pads the front (positive) or skips the head (negative).
    public int OffsetMs { get; set; }
    public float Volume { get; set; } = 1f;
    public bool IsMuted { get; set; }
    public bool IsSolo { get; set; }
    /// <summary>
    /// Empty until a file name is assigned; SongStore.Save fills it from the Id when blank.
    /// </summary>
    public string FileName { get; set; } = "";
}
