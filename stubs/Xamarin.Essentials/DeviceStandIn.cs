// Stand-in for Xamarin.Essentials' device side (off a device the package throws): what the person answers, what the app sends out.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class DeviceStandIn
    {
        public static readonly DisplayInfo PhoneDisplay = new DisplayInfo(1080, 1980, 2.625, DisplayOrientation.Portrait);

        public static DisplayInfo Display { get; set; } = PhoneDisplay;

        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;

        // Null: the version of the running Xamarin.Forms Application's assembly.
        public static string AppVersion { get; set; }

        // What the system remembers per permission type (absent = Unknown).
        public static Dictionary<Type, PermissionStatus> PermissionStatuses { get; } = new Dictionary<Type, PermissionStatus>();

        // The person's answers to permission prompts, in order.
        public static Queue<PermissionStatus> PermissionAnswers { get; } = new Queue<PermissionStatus>();

        // The permission types prompted for, e.g. "Camera".
        public static List<string> PermissionRequests { get; } = new List<string>();

        // The files the person picks, in order: full paths; null = the person cancelled.
        public static Queue<string> FilePicks { get; } = new Queue<string>();

        public static List<Utterance> Spoken { get; } = new List<Utterance>();

        // How long the voice takes per word.
        public static TimeSpan SpeechWordTime { get; set; } = TimeSpan.FromMilliseconds(50);

        public static List<ShareRequestBase> Shares { get; } = new List<ShareRequestBase>();

        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public static List<EmailMessage> Emails { get; } = new List<EmailMessage>();

        // How many times the app sent the person to its settings screen.
        public static int SettingsShown { get; set; }

        public static List<HapticFeedbackType> Haptics { get; } = new List<HapticFeedbackType>();

        public static string ClipboardText { get; set; }

        public static void Reset()
        {
            Display = PhoneDisplay;
            NetworkAccess = NetworkAccess.Internet;
            AppVersion = null;
            PermissionStatuses.Clear();
            PermissionAnswers.Clear();
            PermissionRequests.Clear();
            FilePicks.Clear();
            Spoken.Clear();
            SpeechWordTime = TimeSpan.FromMilliseconds(50);
            Shares.Clear();
            OpenedUris.Clear();
            Emails.Clear();
            SettingsShown = 0;
            Haptics.Clear();
            ClipboardText = null;
            VersionTracking.Forget();
        }

        public class Utterance
        {
            internal Utterance(string text, Locale locale)
            {
                Text = text;
                Locale = locale;
            }

            public string Text { get; }

            public Locale Locale { get; }

            public bool Cancelled { get; internal set; }
        }
    }
}
