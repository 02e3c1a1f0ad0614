/*
 * Adds a colour animation to any visual element on top of Xamarin.Forms' Animate, which feeds an
 * eased progress value into an interpolation function and passes each colour to the caller's
 * callback. The returned task completes when the animation ends.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SafeNotes.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Animates from one colour to another, handing each step's colour to the callback.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            // Each channel is interpolated linearly. At t = 0.5 from black (0,0,0,1) to white
            // (1,1,1,1), every RGB channel is 0.5 and alpha stays 1.
            Color Transform(double t) => Color.FromRgba(
                fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));

            var taskCompletionSource = new TaskCompletionSource<bool>();
            // Steps come every 16 ms over length milliseconds, with linear easing when none is
            // given. The finished callback's boolean, which is true when the animation was
            // cancelled, becomes the task's result.
            self.Animate(nameof(ColorTo), Transform, callback, 16, length, easing ?? Easing.Linear, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }
    }
}
