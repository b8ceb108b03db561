/*
 * Draws an array of peak levels as vertical bars centred on the middle of the drawn area. Setting
 * Peaks through the bindable property invalidates the view. The nested drawable then reads the
 * current array back from the view on each draw.
 */
namespace JustSing.Controls;

/// <summary>
/// Draws a part's waveform as one bar per peak, mirrored around the middle.
/// </summary>
public sealed class WaveformView : GraphicsView
{
    public static readonly BindableProperty PeaksProperty = BindableProperty.Create(
        nameof(Peaks), typeof(float[]), typeof(WaveformView), Array.Empty<float>(),
        propertyChanged: (view, _, _) => ((WaveformView)view).Invalidate());

    public WaveformView()
    {
        Drawable = new PeaksDrawable(this);
    }

    public float[] Peaks
    {
        get => (float[])GetValue(PeaksProperty);
        set => SetValue(PeaksProperty, value);
    }

    private sealed class PeaksDrawable(WaveformView view) : IDrawable
    {
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            var peaks = view.Peaks ?? [];
            if (peaks.Length == 0) return;
            // Bars in the Accent colour of Resources/Styles/Colors.xaml.
            canvas.FillColor = Color.FromArgb("#7C6CFF");
            // The width is shared evenly across the peaks: 64 peaks over 320 units gives 5 per
            // bar.
            var barWidth = dirtyRect.Width / peaks.Length;
            var middle = dirtyRect.Center.Y;
            for (var i = 0; i < peaks.Length; i++)
            {
                // A peak of 0.5 in a 100-high area gives half = 25, so the bar runs 50 high from
                // middle − 25. Values outside 0..1 are clamped first.
                var half = Math.Clamp(peaks[i], 0f, 1f) * dirtyRect.Height / 2;
                // Each bar is one unit narrower than its slot, which leaves a gap. Width and
                // height are at least 1, so a zero peak still shows a thin line.
                canvas.FillRectangle(dirtyRect.X + i * barWidth, middle - half, Math.Max(1, barWidth - 1), Math.Max(1, half * 2));
            }
        }
    }
}
