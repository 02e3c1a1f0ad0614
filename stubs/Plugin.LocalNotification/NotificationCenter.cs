// Stand-in for Plugin.LocalNotification (not served here): no system notification exists; shown and cancelled ones are recorded.
using System;
using System.Collections.Generic;

namespace Plugin.LocalNotification
{
    public class NotificationRequest
    {
        public int NotificationId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>Handed back to the app when the person taps the notification.</summary>
        public string ReturningData { get; set; }

        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationCenter
    {
        /// <summary>The extra of the activity's intent that holds a tapped notification's returning data.</summary>
        public const string ReturnRequest = "Plugin.LocalNotification.RETURN_REQUEST";

        public static NotificationCenter Current { get; } = new NotificationCenter();

        /// <summary>Schedules the notification (at once when NotifyTime is not set).</summary>
        public void Show(NotificationRequest notificationRequest)
        {
            lock (NotificationStandIn.Shown)
            {
                NotificationStandIn.Shown.Add(notificationRequest);
            }
        }

        public bool Cancel(params int[] notificationIdList)
        {
            lock (NotificationStandIn.Cancelled)
            {
                NotificationStandIn.Cancelled.AddRange(notificationIdList);
            }
            return true;
        }

        public bool CancelAll()
        {
            lock (NotificationStandIn.Cancelled)
            {
                NotificationStandIn.AllCancelled++;
            }
            return true;
        }
    }

    public static class NotificationStandIn
    {
        /// <summary>Notifications the app scheduled, in order.</summary>
        public static readonly List<NotificationRequest> Shown = new List<NotificationRequest>();

        /// <summary>Notification ids the app cancelled, in order.</summary>
        public static readonly List<int> Cancelled = new List<int>();

        /// <summary>How many times the app cancelled all its notifications.</summary>
        public static int AllCancelled;

        public static void Reset()
        {
            lock (Shown)
            {
                Shown.Clear();
            }
            lock (Cancelled)
            {
                Cancelled.Clear();
                AllCancelled = 0;
            }
        }
    }
}
