// Stand-in for Plugin.LocalNotification (not served here): no system notification exists; cancellations are recorded.
using System.Collections.Generic;

namespace Plugin.LocalNotification
{
    public class NotificationCenter
    {
        public static NotificationCenter Current { get; } = new NotificationCenter();

        public bool Cancel(params int[] notificationIdList)
        {
            lock (NotificationStandIn.Cancelled)
            {
                NotificationStandIn.Cancelled.AddRange(notificationIdList);
            }
            return true;
        }
    }

    public static class NotificationStandIn
    {
        /// <summary>Notification ids the app cancelled, in order.</summary>
        public static readonly List<int> Cancelled = new List<int>();

        public static void Reset()
        {
            lock (Cancelled)
            {
                Cancelled.Clear();
            }
        }
    }
}
