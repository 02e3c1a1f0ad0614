using System;

namespace SafeNotes.Interfaces
{
    /// <summary>
    /// Platform analytics: events and caught crashes.
    /// </summary>
    public interface IFirebaseAnalyticsService
    {
        void LogEvent(string eventId);
        void LogCrash(Exception exception);
    }
}
