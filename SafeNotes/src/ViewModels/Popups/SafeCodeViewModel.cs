/*
 * Backs a popup that resets the PIN when a numeric reset code is entered and lets the user copy
 * the stored unique id to the clipboard. Each command wraps one private async method. A valid code
 * makes Save write the default PIN to settings, replace the stored unique id with a new GUID and
 * close every open popup.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    [Preserve(AllMembers = true)]
    public class SafeCodeViewModel
    {

        #region Properties
        /// <summary>
        /// Entered reset code; Save checks it and never changes it.
        /// </summary>
        public string SafeCode { get; set; }
        public string UniqueId { get; set; }
        #endregion

        #region Commands
        public Xamarin.Forms.Command CloseCommand { get; set; }
        public Xamarin.Forms.Command SaveCommand { get; set; }
        public Xamarin.Forms.Command TapOnCopyCommand { get; set; }
        #endregion


        public SafeCodeViewModel()
        {
            CloseCommand = new Xamarin.Forms.Command(async () => await Close());
            SaveCommand = new Xamarin.Forms.Command(async () => await Save());
            TapOnCopyCommand = new Xamarin.Forms.Command(async () => await Copy());
            // Read once here, so this property keeps the old id after Save replaces the setting,
            // while Copy always reads the setting.
            UniqueId = SafeNotes.Helpers.Settings.UniqueID;
        }

        async Task Copy()
        {
            await Xamarin.Essentials.Clipboard.SetTextAsync(SafeNotes.Helpers.Settings.UniqueID);
            await UserDialogs.Instance.AlertAsync(SafeNotes.Resources.AppResources.Code_copied);
        }

        async Task Save()
        {
            // The empty check comes first, so the validator never receives null or empty text.
            if (!string.IsNullOrEmpty(SafeCode) && SafeNotes.Helpers.Utils.ValidateNumericResetCode(SafeCode))
            {
                SafeNotes.Helpers.Settings.Password = MyController.DefaultPin;
                // After a successful reset, a later Copy returns this new GUID instead of the id
                // shown when the popup opened.
                Helpers.Settings.UniqueID = Guid.NewGuid().ToString();

                await UserDialogs.Instance.AlertAsync(SafeNotes.Resources.AppResources.Secret_code_correct__The_Pin_has_been_restored);
                // PopAllAsync closes every popup on the stack, not just this one.
                await PopupNavigation.Instance.PopAllAsync();
            }
            else
                await UserDialogs.Instance.AlertAsync(SafeNotes.Resources.AppResources.Wrong_secret_code);
        }

        async Task Close()
        {
            // Close pops only the top popup and changes no settings.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
