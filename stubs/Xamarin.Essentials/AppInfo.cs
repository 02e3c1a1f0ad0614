// Stand-in for Xamarin.Essentials.AppInfo and VersionTracking (off a device the package throws): versions seen are kept in Preferences.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                var assembly = Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
                return DeviceStandIn.AppVersion ?? assembly?.GetName().Version?.ToString(3) ?? "1.0.0";
            }
        }

        // Opens the app's page in the system settings.
        public static void ShowSettingsUI()
        {
            // Nothing opens in this stub, unlike Xamarin.Essentials, which shows the app's
            // settings page; only the counter grows.
            DeviceStandIn.SettingsShown++;
        }
    }

    // Each Track() is one launch of the app; it is tracked again when the data folder changes or after DeviceStandIn.Reset().
    public static class VersionTracking
    {
        private const string VersionsKey = "VersionTracking.Versions";
        private static string _trackedFolder;
        private static bool _isFirstLaunchEver;
        private static bool _isFirstLaunchForCurrentVersion;

        public static bool IsFirstLaunchEver
        {
            get
            {
                EnsureTracked();
                return _isFirstLaunchEver;
            }
        }

        public static bool IsFirstLaunchForCurrentVersion
        {
            get
            {
                EnsureTracked();
                return _isFirstLaunchForCurrentVersion;
            }
        }

        public static string CurrentVersion => AppInfo.VersionString;

        /// <summary>
        /// Only version strings are kept here, unlike Xamarin.Essentials, which also tracks build
        /// numbers and previous versions.
        /// </summary>
        public static void Track()
        {
            var versions = (Preferences.Get(VersionsKey, null) ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var current = CurrentVersion;
            _isFirstLaunchEver = versions.Length == 0;
            _isFirstLaunchForCurrentVersion = !versions.Contains(current);
            if (_isFirstLaunchForCurrentVersion)
            {
                Preferences.Set(VersionsKey, string.Join("|", versions.Concat(new[] { current })));
            }
            _trackedFolder = Android.AndroidStandIn.DataFolder;
        }

        internal static void Forget()
        {
            _trackedFolder = null;
        }

        private static void EnsureTracked()
        {
            if (_trackedFolder != Android.AndroidStandIn.DataFolder)
            {
                Track();
            }
        }
    }
}
