// Stand-in for Firebase Analytics and Crashlytics (services not rebuilt): events and crashes are recorded.
using System;
using System.Collections.Generic;

namespace Firebase
{
    public static class FirebaseStandIn
    {
        public static readonly List<string> Events = new List<string>();
        public static readonly List<Exception> Crashes = new List<Exception>();

        public static void Reset()
        {
            Events.Clear();
            Crashes.Clear();
        }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => new FirebaseAnalytics();

        public void LogEvent(string name, Android.OS.Bundle parameters) => FirebaseStandIn.Events.Add(name);
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public void RecordException(Exception exception) => FirebaseStandIn.Crashes.Add(exception);
    }
}
