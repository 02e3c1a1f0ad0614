// Stand-in for Microsoft.AppCenter (not served here): nothing is sent; starts, events and errors are recorded.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    /// <summary>What the app handed to App Center, in order.</summary>
    public static class AppCenterStandIn
    {
        public static readonly List<(string AppSecret, Type[] Services)> Starts = new List<(string AppSecret, Type[] Services)>();

        public static readonly List<(string Name, IDictionary<string, string> Properties)> Events =
            new List<(string Name, IDictionary<string, string> Properties)>();

        public static readonly List<Exception> Errors = new List<Exception>();

        public static void Reset()
        {
            Starts.Clear();
            Events.Clear();
            Errors.Clear();
        }
    }

    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            AppCenterStandIn.Starts.Add((appSecret, services));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenterStandIn.Events.Add((name, properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            AppCenterStandIn.Errors.Add(exception);
        }
    }
}
