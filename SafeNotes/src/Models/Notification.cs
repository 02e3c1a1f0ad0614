/*
 * Holds a reminder that is linked to a note and to an item in that note, and that is mapped to
 * storage through SQLite-net. Each setter returns early when the value is unchanged. Otherwise it
 * stores the value and raises a change notification through BaseModel, so bound views refresh only
 * on real changes.
 */
using System;
using SQLite;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    #region Notification

    /// <summary>
    /// Preserve keeps every member when the linker trims the app, because SQLite mapping and data
    /// binding reach these properties by reflection.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class Notification : BaseModel
    {
        #region Properties

        string noteId;
        public string NoteId
        {
            get
            {
                return noteId;
            }
            set
            {
                // The early return stops repeated assignments from raising notifications, which
                // could otherwise trigger redundant binding updates.
                if (noteId == value)
                    return;

                noteId = value;
                OnPropertyChanged(nameof(NoteId));
            }
        }

        string noteItemId;
        public string NoteItemId
        {
            get
            {
                return noteItemId;
            }
            set
            {
                if (noteItemId == value)
                    return;

                noteItemId = value;
                OnPropertyChanged(nameof(NoteItemId));
            }
        }

        /// <summary>
        /// A numeric identifier kept apart from the string note ids.
        /// </summary>
        int notificationId;
        public int NotificationId
        {
            get
            {
                return notificationId;
            }
            set
            {
                if (notificationId == value)
                    return;

                notificationId = value;
                OnPropertyChanged(nameof(NotificationId));
            }
        }

        string notificationTitle;
        public string NotificationTitle
        {
            get
            {
                return notificationTitle;
            }
            set
            {
                if (notificationTitle == value)
                    return;

                notificationTitle = value;
                OnPropertyChanged(nameof(NotificationTitle));
            }
        }

        string notificationDescription;
        public string NotificationDescription
        {
            get
            {
                return notificationDescription;
            }
            set
            {
                if (notificationDescription == value)
                    return;

                notificationDescription = value;
                OnPropertyChanged(nameof(NotificationDescription));
            }
        }

        string notificationData;
        public string NotificationData
        {
            get
            {
                return notificationData;
            }
            set
            {
                if (notificationData == value)
                    return;

                notificationData = value;
                OnPropertyChanged(nameof(NotificationData));
            }
        }

        /// <summary>
        /// Null means no time has been set.
        /// </summary>
        DateTime? notificationTime;
        public DateTime? NotificationTime
        {
            get
            {
                return notificationTime;
            }
            set
            {
                // Comparing nullable values treats null as equal to null, so clearing a time that
                // is already empty raises no notification.
                if (notificationTime == value)
                    return;

                notificationTime = value;
                OnPropertyChanged(nameof(NotificationTime));
            }
        }

        /// <summary>
        /// A plain int, so this model itself does not check its values.
        /// </summary>
        int notificationRepeatType;
        public int NotificationRepeatType
        {
            get
            {
                return notificationRepeatType;
            }
            set
            {
                if (notificationRepeatType == value)
                    return;

                notificationRepeatType = value;
                OnPropertyChanged(nameof(NotificationRepeatType));
            }
        }

        /// <summary>
        /// Defaults to TimeSpan.Zero until it is set.
        /// </summary>
        TimeSpan notificationRepeatInterval;
        public TimeSpan NotificationRepeatInterval
        {
            get
            {
                return notificationRepeatInterval;
            }
            set
            {
                // TimeSpan compares by value, so assigning an equal interval raises no
                // notification.
                if (notificationRepeatInterval == value)
                    return;

                notificationRepeatInterval = value;
                OnPropertyChanged(nameof(NotificationRepeatInterval));
            }
        }
        #endregion
    }

    #endregion
}
