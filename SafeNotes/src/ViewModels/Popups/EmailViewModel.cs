/*
 * Binds an editable recovery e-mail address to the popup. It starts from Settings.Email, and only
 * Save writes it back, trimmed, with null stored as an empty string. Both commands then pop the
 * top popup.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    /// <summary>
    /// The recovery e-mail popup: Save stores the address the PIN is sent to.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class EmailViewModel
    {
        public string Email { get; set; }

        public Command CloseCommand { get; set; }
        public Command SaveCommand { get; set; }

        public EmailViewModel()
        {
            Email = SafeNotes.Helpers.Settings.Email;
            CloseCommand = new Command(async () => await Close());
            SaveCommand = new Command(async () =>
            {
                // Close leaves the stored address unchanged, whatever was typed.
                SafeNotes.Helpers.Settings.Email = Email?.Trim() ?? "";
                await Close();
            });
        }

        async Task Close()
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
