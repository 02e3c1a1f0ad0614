// Stand-in for the Android system (Xamarin.Android is not served): the data folder and the activity lifecycle a test drives.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android
{
    public static class AndroidStandIn
    {
        public const string DataFolderVariable = "SAFENOTES_DATA";

        // Read on every access, so a test can switch folders between tests.
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "safenotes-data") : folder;
            }
        }

        public static Activity CurrentActivity { get; private set; }

        // The system starts an activity: OnCreate, then OnResume. A previous activity is paused first.
        // A tapped notification starts it with an intent that carries the notification's data.
        public static T Launch<T>(Bundle savedInstanceState = null, Intent intent = null) where T : Activity, new()
        {
            Minimize();
            var activity = new T();
            if (intent != null)
            {
                activity.Intent = intent;
            }
            CurrentActivity = activity;
            activity.PerformCreate(savedInstanceState);
            activity.PerformResume();
            return activity;
        }

        // The person leaves the app (home button, another app in front).
        public static void Minimize()
        {
            CurrentActivity?.PerformPause();
        }

        // The person comes back to the app.
        public static void Restore()
        {
            CurrentActivity?.PerformResume();
        }

        // The app closes its activity (Application.Quit).
        public static void Finish()
        {
            Minimize();
            CurrentActivity = null;
        }

        // On Android SpecialFolder.Personal is the files dir; on Linux .NET reads it from XDG_DOCUMENTS_DIR.
        internal static string FilesFolder()
        {
            var files = Directory.CreateDirectory(Path.Combine(DataFolder, "files")).FullName;
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            return files;
        }
    }
}
