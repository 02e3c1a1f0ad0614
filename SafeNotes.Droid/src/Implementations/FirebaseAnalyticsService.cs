/*
 * Forwards named analytics events and caught exceptions from shared code to Firebase on Android.
 * The assembly attribute registers the class with Xamarin.Forms' DependencyService, so shared code
 * reaches it through IFirebaseAnalyticsService.
 */
using System;
using Android.App;
using Firebase.Analytics;
using Firebase.Crashlytics;
using SafeNotes.Droid.Implementations;
using SafeNotes.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FirebaseAnalyticsService))]
namespace SafeNotes.Droid.Implementations
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        public void LogEvent(string eventId)
        {
            // The event is logged with no parameter bundle, so only its name is recorded.
            FirebaseAnalytics.GetInstance(Application.Context).LogEvent(eventId, null);
        }

        public void LogCrash(Exception exception)
        {
            FirebaseCrashlytics.Instance.RecordException(exception);
        }
    }
}
