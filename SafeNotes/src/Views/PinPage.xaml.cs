/*
 * Shows PIN progress as a row of "*" labels in MyStack2. AddLabel animates a star in, RemoveLabel
 * slides the last one out under semaphoreSlim, and ClearLabels sends the stars off one by one
 * before emptying the row.
 */
using Microsoft.Extensions.DependencyInjection;
using SafeNotes.Helpers;
using SafeNotes.Interfaces;
using SafeNotes.Models;
using System;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using SafeNotes.ViewModels;
using SafeNotes.Controls;

namespace SafeNotes.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PinPage : BasePage
{
    /// <summary>
    /// Animation duration in milliseconds for adding and removing; ClearLabels shadows it with 100.
    /// </summary>
    private readonly uint speed = 300;

    public PinPage(IBaseViewModel context, bool changePassword = false) : base(context)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        Utils.SetNavigationBarColor();
    }


    internal void AddLabel()
    {
        var label = new Label { Text = "*" };
        label.Scale = 0;
        label.Opacity = 0;
        label.FontSize = App.ResizeValue(25);
        label.TextColor = (Color)Application.Current.Resources["OffWhite"];

        // These animations are not awaited, so they run together and the method returns at once;
        // the star starts ResizeValue(30) below its slot and rises to 0.
        label.FadeTo(1, speed, Easing.SinIn);
        label.ScaleTo(1, speed, Easing.SinIn);
        label.TranslationY = App.ResizeValue(30);
        label.TranslateTo(0, 0, speed, Easing.SinIn);
        this.MyStack2.Children.Add(label);
    }

    internal async void RemoveLabel()
    {
        // One removal at a time, as in RemoveLast, so two quick deletes take two stars.
        await semaphoreSlim.WaitAsync();
        try
        {
            // Leaves early on an empty row so the index-from-end below never fails; the finally
            // still releases the semaphore.
            if (MyStack2.Children.Count == 0)
                return;

            var l = (Label)MyStack2.Children[^1];
            await l.TranslateTo(0, App.ResizeValue(20), speed, Easing.SinOut);
            MyStack2.Children.Remove(l);
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    internal async void ClearLabels(bool animate = true)
    {
        if (animate)
        {
            // As uint, speed / 3 is 33 ms and speed / 2 is 50 ms.
            var speed = 100u;
            var move = App.ResizeValue(50);
            var opacity = Device.RuntimePlatform == Device.Android ? .2f : 0.0;

            // Each block takes the last star: with 4 stars every block removes one, down to 0;
            // with 3 the first is skipped; with 5 only the second block runs and Clear takes the
            // rest.
            if (MyStack2.Children.Count == 4)
            {
                var l = (Label)MyStack2.Children[^1];
                await l.TranslateTo(move, move, speed / 3, Easing.SinOut);
                await l.FadeTo(opacity, speed / 2, Easing.SinIn);
                MyStack2.Children.Remove(l);
            }
            if (MyStack2.Children.Count >= 3)
            {
                var l = (Label)MyStack2.Children[^1];
                await l.TranslateTo(2 * move, 2 * move, speed, Easing.SinOut);
                await l.FadeTo(opacity, speed / 2, Easing.SinIn);
                MyStack2.Children.Remove(l);
            }

            if (MyStack2.Children.Count == 2)
            {
                var l = (Label)MyStack2.Children[^1];
                // Not awaited, so the slide runs alongside the awaited fade.
                l.TranslateTo(3 * move, 3 * move, 2 * speed, Easing.SinOut);
                await l.FadeTo(opacity, 2 * speed, Easing.SinOut);
                MyStack2.Children.Remove(l);
            }

            if (MyStack2.Children.Count == 1)
            {
                var l = (Label)MyStack2.Children[^1];
                l.TranslateTo(-3 * move, -3 * move, 2 * speed, Easing.SinOut);
                await l.FadeTo(opacity, 2 * speed, Easing.SinOut);
                MyStack2.Children.Remove(l);
            }

            // Removes any stars the blocks above did not animate away.
            MyStack2.Children.Clear();
            return;
        }

        MyStack2.Children.Clear();
    }
}
