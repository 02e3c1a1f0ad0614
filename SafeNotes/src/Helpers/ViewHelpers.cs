/*
 * Extension helpers for view geometry: one finds a view's position on the page by summing offsets
 * up its parent chain, and the other converts a Xamarin.Forms rectangle to a System.Drawing
 * integer rectangle.
 */
using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    public static class ViewHelpers
    {
        /// <summary>
        /// The view's bounds on the page: its own bounds moved by every parent's position.
        /// </summary>
        public static Rectangle GetAbsoluteBounds(this VisualElement element)
        {
            var x = element.X;
            var y = element.Y;
            // The walk stops at the first parent that is not a VisualElement, because the cast
            // then yields null.
            for (var parent = element.Parent as VisualElement; parent != null; parent = parent.Parent as VisualElement)
            {
                x += parent.X;
                y += parent.Y;
            }
            return new Rectangle(x, y, element.Width, element.Height);
        }

        public static System.Drawing.Rectangle ToSystemRectangle(this Rectangle rect)
        {
            // Each cast drops the fraction, so 10.7 becomes 10.
            return new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }
    }
}
