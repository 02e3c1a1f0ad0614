/*
 * Backs a popup with two modes, chosen when it is built: storing the secret word, or using it to
 * restore the PIN. In store mode the entry starts with the saved word, and Save writes back
 * whatever is entered. In restore mode a case-insensitive match resets the password to the default
 * PIN and closes all popups. The public IsSaved and PinRestored fields record which outcome
 * happened for code holding the instance.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    [Preserve(AllMembers = true)]
    public class SafeWordViewModel
    {
        /// <summary>
        /// True selects restore mode; false selects store mode.
        /// </summary>
        public bool RestorePinWithSafeWord { get; set; }

        #region Properties 
        public string SafeWord { get; set; }
        #endregion


        #region Commands
        public Xamarin.Forms.Command CloseCommand { get; set; }
        public Xamarin.Forms.Command SaveCommand { get; set; }
        #endregion

        /// <summary>
        /// Both flags start false, and only Save sets them; Close leaves them false.
        /// </summary>
        public bool IsSaved;
        public bool PinRestored;

        public SafeWordViewModel(bool restorePinWithSafeWord)
        {
            RestorePinWithSafeWord = restorePinWithSafeWord;
            CloseCommand = new Xamarin.Forms.Command(async () => await Close());
            SaveCommand = new Xamarin.Forms.Command(async () => await Save());

            // In restore mode the entry starts empty, so the saved word is not shown.
            if (!restorePinWithSafeWord)
                SafeWord = SafeNotes.Helpers.Settings.SafeWord;
        }

        async Task Save()
        {            
            if (!RestorePinWithSafeWord)
            {
                IsSaved = true;
                // Nothing checks this entry, so an empty or null one replaces the saved word.
                SafeNotes.Helpers.Settings.SafeWord = SafeWord;
                await PopupNavigation.Instance.PopAsync();
            }
            else if (!string.IsNullOrEmpty(SafeWord) && SafeWord.ToLower() == SafeNotes.Helpers.Settings.SafeWord.ToLower())
            {
                this.PinRestored = true;
                SafeNotes.Helpers.Settings.Password = MyController.DefaultPin;
                await UserDialogs.Instance.AlertAsync(SafeNotes.Resources.AppResources.Secret_word_correct__The_Pin_has_been_restored);
                // Closes the whole popup stack once the PIN is reset.
                await PopupNavigation.Instance.PopAllAsync();
            }
            else
                await UserDialogs.Instance.AlertAsync(SafeNotes.Resources.AppResources.Wrong_secret_word);
        }

        async Task Close()
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
