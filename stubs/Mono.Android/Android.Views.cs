// Stand-in for Android.Views (Xamarin.Android is not served): the window flags, e.g. Secure, which blocks screenshots.
using System;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Secure = 0x2000
    }

    public class WindowManagerLayoutParams
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public class Window
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            SetFlags(0, flags);
        }
    }
}
