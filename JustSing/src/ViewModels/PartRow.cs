/*
 * Adapts one Part for a bound list row. Name and Volume read and write the Part directly. The mute
 * and solo label and colour properties are computed from the Part's flags on each read. The
 * waveform peaks are computed once, when the row is built. Only the Volume setter raises
 * PropertyChanged. Name, mute, solo and offset never notify, so the screen only shows their new
 * values when a new row is made.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JustSing.Core;

namespace JustSing.ViewModels;

/// <summary>
/// One row of the studio's part list. Edits go straight to the song's Part; the rows are rebuilt
/// after mute, solo, delete, offset and keep.
/// </summary>
public sealed class PartRow : INotifyPropertyChanged
{
    // Colours of Resources/Styles/Colors.xaml.
    private static readonly Color PanelBackground = Color.FromArgb("#1C1F2A");
    private static readonly Color PrimaryText = Color.FromArgb("#F4E7C8");
    private static readonly Color PageBackground = Color.FromArgb("#12141C");
    private static readonly Color Warn = Color.FromArgb("#F5A524");
    private static readonly Color Accent = Color.FromArgb("#7C6CFF");

    private readonly Part _part;

    public PartRow(Part part, float[] samples)
    {
        _part = part;
        // The peaks are fixed at construction, in 64 buckets, and are never recomputed for this
        // row.
        Peaks = WaveformPeaks.Compute(samples, 64);
    }

    public string Id => _part.Id;

    public string Name
    {
        get => _part.Name;
        set => _part.Name = value;
    }

    public string MuteLabel => _part.IsMuted ? "Muted" : "Mute";
    /// <summary>
    /// When the part is muted, the button takes the warning colour with page-coloured text;
    /// otherwise it takes the panel colour with primary text.
    /// </summary>
    public Color MuteBackground => _part.IsMuted ? Warn : PanelBackground;
    public Color MuteTextColor => _part.IsMuted ? PageBackground : PrimaryText;

    public string SoloLabel => _part.IsSolo ? "Soloed" : "Solo";
    public Color SoloBackground => _part.IsSolo ? Accent : PanelBackground;
    public Color SoloTextColor => _part.IsSolo ? Colors.White : PrimaryText;

    public float[] Peaks { get; }

    public double Volume
    {
        get => _part.Volume;
        // The slider supplies a double, which is stored as a float. VolumeLabel is raised too,
        // because it is derived from the same Part value.
        set { _part.Volume = (float)value; OnChanged(); OnChanged(nameof(VolumeLabel)); }
    }

    /// <summary>
    /// A volume of 0.5 becomes 50 and shows as "50%".
    /// </summary>
    public string VolumeLabel => $"{Math.Round(_part.Volume * 100)}%";

    public string OffsetLabel => $"{_part.OffsetMs} ms";

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the name, so the bare OnChanged() in the Volume setter reports
    /// "Volume".
    /// </summary>
    private void OnChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
