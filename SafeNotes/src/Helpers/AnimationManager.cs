/*
 * Animates Xamarin.Forms elements by shifting them with their Translation offsets. Entrance
 * methods first set an offset that puts the element away from its layout position and then animate
 * the translation back to zero. Exit methods leave the current offset in place and animate towards
 * an offset that takes the element out of view. The translation calls are not awaited, except in
 * AnimateToUp, so the caller cannot tell when these animations finish.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    #region AnimationManager
    public static class AnimationManager
    {
        #region Constant Fields
        /// <summary>
        /// Default animation length in milliseconds, used by every method.
        /// </summary>
        public const uint AnimationSpeed = 600;
        #endregion

        #region Public Methods
        public static void AnimateToBottom(VisualElement element, uint speed = AnimationSpeed, Easing easing = null)
        {
            // An element that has not been laid out reports a width of -1, so its X, Y and Height
            // would not yet be usable for the offsets below.
            if (element.Bounds.Width >= 0)
            {
                // The element starts lifted by its own Y plus its Height. For example, with Y=100
                // and Height=50 the offset is -150, which puts its bottom edge at the parent's
                // top. It then slides down into place.
                element.TranslationY = -element.Y - element.Height;
                element.TranslateTo(0, 0, length: speed, easing: easing ?? Easing.SinOut);
            }
        }

        /// <summary>
        /// This is the only method that returns the animation Task, so callers can await the slide
        /// before going on.
        /// </summary>
        public static async Task AnimateToUp(VisualElement element, uint speed = AnimationSpeed, Easing easing = null)
        {
            if (element.Bounds.Width >= 0)
            {
                // The element starts pushed down by Y plus Height and then slides up to its layout
                // position.
                element.TranslationY = element.Y + element.Height;
                await element.TranslateTo(0, 0, length: speed, easing: easing ?? Easing.SinOut);
            }
        }

        /// <summary>
        /// The translation and the rotation run at the same time. The element slides back from (dX,
        /// dY), while its rotation goes from 0 to dR degrees with the default easing. It therefore
        /// ends turned by dR rather than back at zero.
        /// </summary>
        public static void TranslateAndRotate(VisualElement element,
                                              double dX = 0,
                                              double dY = 0,
                                              double dR = 0,
                                              uint speed = AnimationSpeed,
                                              Easing easing = null)
        {
            if (element.Bounds.Width >= 0)
            {
                element.TranslationX = dX;
                element.TranslationY = dY;
                element.Rotation = 0;

                element.TranslateTo(0, 0, length: speed, easing: easing ?? Easing.SinOut);
                element.RotateTo(dR, speed);
            }
        }

        /// <summary>
        /// Like TranslateAndRotate but without the rotation: the element returns from (dX, dY) to
        /// its layout position.
        /// </summary>
        public static void Translate(VisualElement element,
                                     double dX = 0,
                                     double dY = 0,
                                     uint speed = AnimationSpeed,
                                     Easing easing = null)
        {
            if (element.Bounds.Width >= 0)
            {
                element.TranslationX = dX;
                element.TranslationY = dY;

                element.TranslateTo(0, 0, length: speed, easing: easing ?? Easing.SinOut);
            }
        }

        /// <summary>
        /// The end offset of parent Height-Y puts the element's top edge at its parent's bottom,
        /// moving it fully below its parent.
        /// </summary>
        public static void ExitAnimateToBottom(VisualElement element, uint speed = AnimationSpeed, Easing easing = null)
        {
            // The parent must be a VisualElement. Otherwise the cast throws, and a null parent
            // fails when its Height is read.
            if (element.Bounds.Width >= 0)
                element.TranslateTo(0, ((VisualElement)element.Parent).Height - element.Y, length: speed, easing: easing ?? Easing.SinIn);
        }

        /// <summary>
        /// The end offset moves the bottom edge to the parent's top. SinIn makes the motion speed
        /// up as it leaves.
        /// </summary>
        public static void ExitAnimateToUp(VisualElement element, uint speed = AnimationSpeed, Easing easing = null)
        {
            if (element.Bounds.Width >= 0)
                element.TranslateTo(0, -(element.Y + element.Height), length: speed, easing: easing ?? Easing.SinIn);
        }

        public static void AnimateToLeft(VisualElement element, uint speed = AnimationSpeed, Easing easing = null)
        {
            if (element.Bounds.Width >= 0)
            {
                // The element starts shifted right by its X plus its Width and slides left into
                // place.
                element.TranslationX = element.X + element.Width;
                element.TranslateTo(0, 0, length: speed, easing: easing ?? Easing.SinOut);
            }
        }

        public static void AnimateToRight(VisualElement element, uint speed = AnimationSpeed, Easing easing = null)
        {
            if (element.Bounds.Width >= 0)
            {
                // The element starts one width to the left of its position and slides right into
                // place.
                element.TranslationX = -element.Width;
                element.TranslateTo(0, 0, length: speed, easing: easing ?? Easing.SinOut);
            }
        }

        /// <summary>
        /// The element moves right by the main page's width minus its X. Unlike the other exits,
        /// this one defaults to SinOut.
        /// </summary>
        public static void ExitAnimateToLeft(VisualElement element, uint speed = AnimationSpeed, Easing easing = null)
        {
            if (element.Bounds.Width >= 0)
                element.TranslateTo(Application.Current.MainPage.Width - element.X, 0, length: speed, easing: easing ?? Easing.SinOut);
        }
        #endregion
    }
    #endregion
}
