/*
 * Removes indicator labels from the MyStack2 layout, either the last one with a fade, drop and
 * shrink animation or all of them. A static one-slot semaphore serializes both operations, so a
 * removal started during another one's animation waits until that one finishes.
 */
using SafeNotes.Helpers;
using SafeNotes.ViewModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    public partial class PinPage : BasePage
    {
        /// <summary>
        /// Static, so every PinPage instance shares this one lock.
        /// </summary>
        static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        public PinPage()
        {
            InitializeComponent();
            // The view model gets the same layout these methods remove labels from.
            BindingContext = new PinViewModel(MyStack2);            
        }

        /// <summary>
        /// Async void, so callers cannot await it and only the semaphore orders calls.
        /// </summary>
        public async void RemoveLast()
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                if (MyStack2.Children.Count > 0)
                {
                    // The cast throws if the last child is not a Label, and the finally block
                    // still releases the lock.
                    var label = (Label)MyStack2.Children[MyStack2.Children.Count - 1];
                    await Task.WhenAll(new List<Task>
                    {
                        label.FadeTo(0, speed, Easing.SinIn),
                        label.TranslateTo(0, App.ResizeValue(30), speed, Easing.SinIn),
                        label.ScaleTo(0, speed, Easing.SinIn)
                    });
                    // The label is removed only after all three animations complete.
                    MyStack2.Children.RemoveAt(MyStack2.Children.Count - 1);
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        public async void ClearAll(bool animate)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                if (animate)
                {
                    // ToList takes a snapshot, so removing children inside the loop does not
                    // change the collection being enumerated.
                    foreach (var view in MyStack2.Children.ToList())
                    {
                        if (view is Label label)
                        {
                            // Labels animate one after another, so five labels take about 250 ms,
                            // and non-Label children stay in place.
                            await Task.WhenAll(new List<Task>
                            {
                                label.FadeTo(0, 50, Easing.SinIn),
                                label.ScaleTo(0, 50, Easing.SinIn)
                            });
                            MyStack2.Children.Remove(label);
                        }
                    }
                }
                else
                {
                    // This path removes every child, Label or not.
                    MyStack2.Children.Clear();
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
    }
}
