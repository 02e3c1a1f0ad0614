/*
 * Exposes a fired reminder to its popup. It splits the reminder's time into a date and a
 * time-of-day for the view to bind, and Close pops the top popup. The values are fixed at
 * construction.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using SafeNotes.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    /// <summary>
    /// Shows a reminder that has fired: its title, description, date and time.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class NotificationViewModel
    {
        public Notification Notification { get; }
        public DateTime SelectedDate { get; }
        public TimeSpan SelectedTime { get; }

        public Command CloseCommand { get; set; }

        public NotificationViewModel(Notification notification)
        {
            Notification = notification;
            // Without a time, the moment of construction is used. A time of 14:30:00 gives that
            // date at midnight and a TimeOfDay of 14:30:00.
            var time = notification.NotificationTime ?? DateTime.Now;
            SelectedDate = time.Date;
            SelectedTime = time.TimeOfDay;
            CloseCommand = new Command(async () => await Close());
        }

        async Task Close()
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
