/*
 * Lets shared code allow or block screenshots of the current activity's window, registered with
 * DependencyService. When no activity is current, both branches do nothing because every call on
 * the window is null-conditional.
 */
using Android.Views;
using SafeNotes.Droid.Implementations;
using SafeNotes.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Security))]
namespace SafeNotes.Droid.Implementations
{
    /// <summary>
    /// Screenshots are blocked by the window's secure flag.
    /// </summary>
    public class Security : ISecurity
    {
        public void SetScreenshotsCapability(bool allow)
        {
            var window = Platform.CurrentActivity?.Window;
            // Passing Secure as both value and mask turns on only that bit, so the window's other
            // flags keep their state.
            if (allow)
                window?.ClearFlags(WindowManagerFlags.Secure);
            else
                window?.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
        }
    }
}
