/*
 * Lets the user set the timing offset of the song part named by the view model's TimingTargetId,
 * with a slider or with 10 ms steps. Each change goes through ApplyTiming and updates the label.
 * The view model comes from the app's service provider and may be null, in which case the handlers
 * do nothing. _suppress is set while code moves the slider, so OnSlide skips that change rather
 * than applying it twice.
 */
using JustSing.Core;
using JustSing.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace JustSing.Pages;

public partial class TimingPage : ContentPage
{
    private StudioViewModel? _vm;
    private bool _suppress;

    public TimingPage()
    {
        InitializeComponent();
        _vm = IPlatformApplication.Current?.Services.GetService<StudioViewModel>();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var part = _vm?.Studio.Song.Parts.FirstOrDefault(p => p.Id == _vm.TimingTargetId);
        if (part == null) return;

        PartName.Text = part.Name;
        _suppress = true;
        OffsetSlider.Value = part.OffsetMs;
        _suppress = false;
        OffsetLabel.Text = $"{part.OffsetMs} ms";
    }

    private void OnSlide(object? sender, ValueChangedEventArgs e)
    {
        if (_suppress || _vm == null) return;
        // Rounds the slider's double to whole milliseconds, so 123.6 becomes 124.
        var ms = (int)Math.Round(e.NewValue);
        _vm.ApplyTiming(ms);
        OffsetLabel.Text = $"{ms} ms";
    }

    private void OnMinus(object? sender, EventArgs e) => Nudge(-10);
    private void OnPlus(object? sender, EventArgs e) => Nudge(10);

    private void Nudge(int delta)
    {
        if (_vm == null) return;
        var part = _vm.Studio.Song.Parts.FirstOrDefault(p => p.Id == _vm.TimingTargetId);
        if (part == null) return;
        // Clamping keeps a step at either end of the range within bounds before the value reaches
        // the slider and the view model.
        var ms = OffsetMath.ClampMs(part.OffsetMs + delta);
        _suppress = true;
        OffsetSlider.Value = ms;
        _suppress = false;
        _vm.ApplyTiming(ms);
        OffsetLabel.Text = $"{ms} ms";
    }

    private async void OnPlay(object? sender, EventArgs e)
    {
        if (_vm != null) await _vm.PlayOrStopAsync();
    }

    private async void OnDone(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }
}
