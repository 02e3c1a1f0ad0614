// Stand-in for Firebase Analytics and Crashlytics (services not rebuilt): nothing is sent or kept.
using System;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => new FirebaseAnalytics();

        public void LogEvent(string name, Android.OS.Bundle parameters)
        {
        }
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public void RecordException(Exception exception)
        {
        }
    }
}
