// Stand-in for Xamarin.Forms.Forms.Init on Android (Xamarin.Android is not served): installs headless platform services.
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static bool _initialized;

        // Safe to call many times in one process: services are installed once, the data folder is re-read each time.
        public static void Init(Context activity, Bundle bundle)
        {
            // Creates the files dir and points SpecialFolder.Personal at it, as on Android.
            _ = global::Android.App.Application.Context.FilesDir;
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            Device.SetFlags(Array.Empty<string>());
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HeadlessResources>();
        }
    }
}
