/*
 * Represents a note with change-notifying properties that a data-bound UI can track, mixing
 * persisted columns with view-only state. Every setter returns early when the new value equals the
 * stored one, so PropertyChanged fires only on a real change. NoteId, Text, IsCompleted and Order
 * carry no [Ignore] attribute, while selection, edit mode and notification state are marked
 * [Ignore]. Turning IsInEditMode on snapshots the current Text into originalText.
 */
using System;
using SQLite;

namespace SafeNotes.Models
{
    [Preserve(AllMembers = true)]
    public class NoteItem : BaseModel
    {
        string noteId, text;
        bool isCompleted, isSelected, isInEditMode, isNotificationExpired;
        int order;
        Notification noteItemNotification;


        public string NoteId
        {
            get => noteId;
            set
            {
                // Ordinal comparison means a change in letter case alone, such as "a" to "A",
                // still counts as a change and raises the event.
                if (string.Equals(noteId, value, StringComparison.Ordinal))
                    return;

                noteId = value;
                OnPropertyChanged(nameof(NoteId));
            }
        }

        public string Text
        {
            get => text;
            set
            {
                if (string.Equals(text, value, StringComparison.Ordinal))
                    return;

                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool IsCompleted
        {
            get => isCompleted;
            set
            {
                if (isCompleted == value)
                    return;

                isCompleted = value;
                OnPropertyChanged(nameof(IsCompleted));
            }
        }

        public int Order
        {
            get => order;
            set
            {
                if (order == value)
                    return;

                order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        /// <summary>
        /// [Ignore] tells the SQLite mapping to skip this property, so selection, edit mode and
        /// notification state are lost when a note is reloaded.
        /// </summary>
        [Ignore]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        [Ignore]
        public bool IsInEditMode
        {
            get => isInEditMode;
            set
            {
                if (isInEditMode == value)
                    return;

                isInEditMode = value;
                // The snapshot runs before the event is raised, so IsInEditMode handlers already
                // see originalText holding the text from when editing began.
                OnIsInEditModeChanged();
                OnPropertyChanged(nameof(IsInEditMode));
            }
        }

        [Ignore]
        public Notification NoteItemNotification
        {
            get => noteItemNotification;
            set
            {
                // Object.Equals treats two nulls as equal, so setting null over null raises no
                // event.
                if (Object.Equals(noteItemNotification, value))
                    return;

                noteItemNotification = value;
                OnPropertyChanged(nameof(NoteItemNotification));
            }
        }

        [Ignore]
        public bool IsNotificationExpired
        {
            get => isNotificationExpired;
            set
            {
                if (isNotificationExpired == value)
                    return;

                isNotificationExpired = value;
                OnPropertyChanged(nameof(IsNotificationExpired));
            }
        }

        //When the detail mode of an item is swapped on/off
        public void OnIsInEditModeChanged()
        {
            // Only entering edit mode takes a snapshot; leaving it keeps the last snapshot, which
            // is then available for comparison or restore.
            if (IsInEditMode)
            {
                originalText = Text;
            }
        }

        /// <summary>
        /// A plain field, so changes to it raise no PropertyChanged.
        /// </summary>
        public string originalText; //Assigned in OnIsInEditModeChanged() method
    }
}
