/*
 * Backs a popup that creates, replaces or deletes a scheduled local reminder linked to a note or a
 * note item. The constructor fills the title, description, date and time from an existing
 * Notification, or from the note item's text for a new reminder, and then wires up three commands.
 * Save joins the chosen date and time and rejects any moment that is not after now. It then
 * removes any earlier reminder from storage and from the system, stores and schedules a new one
 * under Settings.LatestNotificationId, and advances that counter. Delete asks for confirmation,
 * removes the stored record and the scheduled notification, resets the fields and closes the
 * popup.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.LocalNotification;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    [Preserve(AllMembers = true)]
    public class ReminderViewModel : BaseViewModel
    {
        #region -- Private fields --

        private Notification _noteNotification;
        private string _title = "Safe Notes";
        private string _description;
        private DateTime _selectedDate = DateTime.Today;
        /// <summary>
        /// The default is one minute from now, so a user who keeps the suggested time still passes
        /// the future-time check in Save.
        /// </summary>
        private TimeSpan _selectedTime = DateTime.Now.AddMinutes(1).TimeOfDay;
        private Command _closeCommand;
        private Command _saveCommand;
        private Command _deleteCurrentNotificationCommand;

        #endregion


        #region -- Public properties --

        public Notification NoteNotification
        {
            get => _noteNotification;
            set
            {
                if (Equals(_noteNotification, value))
                {
                    return;
                }
                _noteNotification = value;
                // CanBeDeleted is derived from this field, so its change is raised here too; the
                // command's CanExecute is refreshed separately through ChangeCanExecute.
                OnPropertyChanged(nameof(CanBeDeleted));
                OnPropertyChanged();
            }
        }

        public Note Note { get; }

        public NoteItem NoteItem { get; }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                {
                    return;
                }
                _title = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }
                _description = value;
                OnPropertyChanged();
            }
        }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                if (DateTime.Equals(_selectedDate, value))
                {
                    return;
                }
                _selectedDate = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set
            {
                if (TimeSpan.Equals(_selectedTime, value))
                {
                    return;
                }
                _selectedTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only while an existing reminder is being edited; it gates the delete command.
        /// </summary>
        public bool CanBeDeleted => NoteNotification != null;

        public Command CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value))
                {
                    return;
                }
                _closeCommand = value;
                OnPropertyChanged();
            }
        }

        public Command SaveCommand
        {
            get => _saveCommand;
            set
            {
                if (Equals(_saveCommand, value))
                {
                    return;
                }
                _saveCommand = value;
                OnPropertyChanged();
            }
        }

        public Command DeleteCurrentNotificationCommand
        {
            get => _deleteCurrentNotificationCommand;
            set
            {
                if (Equals(_deleteCurrentNotificationCommand, value))
                {
                    return;
                }
                _deleteCurrentNotificationCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion


        #region -- Constructor --

        /// <summary>
        /// A null noteNotification means a new reminder is being created; a non-null noteItem makes
        /// the reminder belong to that item rather than to the note.
        /// </summary>
        public ReminderViewModel(Notification noteNotification, Note note, NoteItem noteItem = null)
        {
            NoteNotification = noteNotification;

            if (NoteNotification != null)
            {
                Title = NoteNotification.NotificationTitle;
                Description = NoteNotification.NotificationDescription;
                // NotificationTime is nullable, so a missing value falls back to the same defaults
                // the fields start with: today, and one minute from now.
                SelectedDate = NoteNotification.NotificationTime ?? DateTime.Today;
                SelectedTime = (NoteNotification.NotificationTime ?? DateTime.Now.AddMinutes(1)).TimeOfDay;
            }
            else
            {
                // Only a new reminder takes its description from the item's text; an existing
                // reminder keeps its stored description.
                if (noteItem != null)
                {
                    Description = noteItem.Text;
                }
            }

            Note = note;

            NoteItem = noteItem;

            CloseCommand = new Command(async () => await Close());
            SaveCommand = new Command(async () => await Save());
            // The second lambda is re-evaluated when ChangeCanExecute is called, so the command is
            // enabled only while a reminder exists.
            DeleteCurrentNotificationCommand = new Command(async () => await DeleteCurrentNotification(), () => CanBeDeleted);
        }

        #endregion


        #region -- Private helpers --

        private async Task DeleteCurrentNotification()
        {
            var okDelete = await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_delete_the_current_notification_);

            if (!okDelete)
            {
                return;
            }

            // Nothing is removed unless the user confirms; the record is deleted from storage,
            // then the scheduled notification is cancelled by its id.
            SqlHelper.Delete(NoteNotification);
            NotificationCenter.Current.Cancel(NoteNotification.NotificationId);
            NoteNotification = null;

            // The fields go back to the defaults a new reminder starts with before the popup
            // closes.
            Title = "Safe Notes";
            Description = null;
            SelectedDate = DateTime.Today;
            SelectedTime = (DateTime.Now.AddMinutes(1)).TimeOfDay;

            DeleteCurrentNotificationCommand.ChangeCanExecute();

            await PopupNavigation.Instance.PopAsync();
        }

        private async Task Save()
        {
            // Seconds are dropped, so a date of 10 May with a picked time of 14:35:47 gives 10 May
            // 14:35:00.
            var time = SelectedDate.Date.Add(new TimeSpan(SelectedTime.Hours, SelectedTime.Minutes, 0));

            // A time equal to now also counts as past, so the reminder must be strictly later than
            // the current clock.
            if (time <= DateTime.Now)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.The_reminder_cannot_happen_in_the_past_);
                return;
            }

            // Editing replaces rather than updates: the old record and its scheduled notification
            // are removed, and a new reminder is created with a new id.
            if (NoteNotification != null)
            {
                SqlHelper.Delete(NoteNotification);
                NotificationCenter.Current.Cancel(NoteNotification.NotificationId);
            }

            // NoteId is set only when there is no NoteItem and Note has an Id; a reminder for an
            // item stores only NoteItemId.
            var notification = new Notification()
            {
                NotificationId = Settings.LatestNotificationId,
                NotificationTitle = Title,
                NotificationDescription = Description,
                NoteId = NoteItem != null || Note?.Id == null ? null : Note.Id,
                NoteItemId = NoteItem?.Id,
                NotificationTime = time
            };

            SqlHelper.Save(notification, true);

            // The system shows it at that time; a tap hands the reminder back to the app
            // (App(payload) → MyController.TmpNotification).
            NotificationCenter.Current.Show(new NotificationRequest
            {
                NotificationId = notification.NotificationId,
                Title = Title,
                Description = Description,
                ReturningData = JsonConvert.SerializeObject(notification),
                NotifyTime = time
            });

            // The counter advances only after the current value has been used for both the record
            // and the schedule; an early return for a past time leaves it unchanged.
            Settings.LatestNotificationId++;

            await PopupNavigation.Instance.PopAsync();
        }

        private async Task Close()
        {
            // Closes without storing anything, so edits to the fields are not saved.
            await PopupNavigation.Instance.PopAsync();
        }

        #endregion
    }
}
