/*
 * Runs a tap-delay session on the shared StudioViewModel, taken from the app's services: the
 * session starts when the page appears, each tap is forwarded to it, and it is cancelled when the
 * page disappears or Cancel is pressed.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;
using JustSing.ViewModels;

namespace JustSing.Pages;

public partial class TapDelayPage : ContentPage
{
    public TapDelayPage()
    {
        InitializeComponent();
        // GetService can return null, so every handler checks the binding context's type and does
        // nothing when no view model is bound.
        BindingContext = IPlatformApplication.Current?.Services.GetService<StudioViewModel>();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is StudioViewModel vm) vm.BeginTapDelay();
    }

    protected override void OnDisappearing()
    {
        if (BindingContext is StudioViewModel vm) vm.CancelTapDelay();
        base.OnDisappearing();
    }

    private void OnTap(object? sender, EventArgs e)
    {
        if (BindingContext is StudioViewModel vm) vm.RegisterTap();
    }

    private async void OnCancel(object? sender, EventArgs e)
    {
        if (BindingContext is StudioViewModel vm) vm.CancelTapDelay();
        // ".." navigates back to the previous page.
        await Shell.Current.GoToAsync("..");
    }
}
