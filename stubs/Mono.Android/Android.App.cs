// Stand-in for Android.App (Xamarin.Android is not served): activities, the application context, the manifest attribute.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public Activity()
        {
            AndroidStandIn.FilesFolder();
        }

        public Window Window { get; } = new Window();

        /// <summary>The intent the activity was started with (a launcher start has no extras).</summary>
        public Intent Intent { get; set; } = new Intent();

        internal bool IsPaused { get; private set; } = true;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            AndroidStandIn.FilesFolder();
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        internal void PerformPause()
        {
            if (!IsPaused)
            {
                IsPaused = true;
                OnPause();
            }
        }

        /// <summary>
        /// Pause and resume run only on a change of state, and only when this program calls these
        /// methods. On Android the system drives the lifecycle.
        /// </summary>
        internal void PerformResume()
        {
            if (IsPaused)
            {
                IsPaused = false;
                OnResume();
            }
        }
    }

    public static class Application
    {
        public static Context Context { get; } = new Context();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }
}
