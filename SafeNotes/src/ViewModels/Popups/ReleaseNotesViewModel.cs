/*
 * Backs the release notes popup: on construction it picks the platform's release notes text from
 * MyController and exposes a close command that pops the top popup.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    [Preserve(AllMembers = true)]
    public class ReleaseNotesViewModel : BaseViewModel
    {
        private string releaseNote;
        private Command closeCommand;

        public string ReleaseNote
        {
            set
            {
                // Ordinal comparison, so only an exact text change raises PropertyChanged.
                if (string.Equals(releaseNote, value, System.StringComparison.Ordinal)) return;
                releaseNote = value;
                OnPropertyChanged();
            }
            get => releaseNote;
        }

        public Command CloseCommand
        {
            set
            {
                if (Equals(closeCommand, value)) return;
                closeCommand = value;
                OnPropertyChanged();
            }
            get => closeCommand;
        }

        public ReleaseNotesViewModel()
        {
            CloseCommand = new Command(async () => await Close());

            // Android gets its own notes; every other runtime platform shows the iOS notes.
            ReleaseNote = Device.RuntimePlatform == Device.Android
                ? MyController.ReleaseNotesAndroid
                : MyController.ReleaseNotesIOS;
        }

        private async Task Close()
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
