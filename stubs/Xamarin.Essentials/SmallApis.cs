// Stand-in for small Xamarin.Essentials device APIs (off a device the package throws): clipboard in memory, browser and haptics recorded, main thread inline.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        public static bool HasText => !string.IsNullOrEmpty(DeviceStandIn.ClipboardText);

        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(DeviceStandIn.ClipboardText);
        }

        public static Task SetTextAsync(string text)
        {
            DeviceStandIn.ClipboardText = text;
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            DeviceStandIn.OpenedUris.Add(uri);
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        // There is no UI thread off a device: the action runs at once.
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }
    }

    public enum HapticFeedbackType
    {
        Click = 0,
        LongPress = 1
    }

    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click)
        {
            DeviceStandIn.Haptics.Add(type);
        }
    }

    public static class Platform
    {
        // Called from an Android MainActivity; the host already follows its activities.
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }

        public static Android.App.Activity CurrentActivity => Android.AndroidStandIn.CurrentActivity;
    }
}
