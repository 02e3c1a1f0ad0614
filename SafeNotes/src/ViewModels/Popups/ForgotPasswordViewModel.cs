/*
 * Backs the forgot-PIN popup with four recovery routes and a close action. Two routes push a
 * safe-word popup or a code popup. A third asks EmailHelper to send a forgot-password e-mail. The
 * last wipes all data and restores the default PIN after a confirmation. The class keeps no state:
 * each command just runs a private async method, and the e-mail and reset routes close the popup
 * only when they succeed.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using SafeNotes.Resources;
using SafeNotes.Views;
using SafeNotes.Views.Popups;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    [Preserve(AllMembers = true)]
    public class ForgotPasswordViewModel
    {
        public Xamarin.Forms.Command CloseCommand { get; set; }
        public Xamarin.Forms.Command SendEmailCommand { get; set; }
        public Xamarin.Forms.Command ResetPinCommand { get; set; }
        public Xamarin.Forms.Command InsertSafeWordCommand { get; set; }
        public Xamarin.Forms.Command InsertCodeCommand { get; set; }

        public ForgotPasswordViewModel()
        {
            CloseCommand = new Xamarin.Forms.Command(async () => await Close());
            SendEmailCommand = new Xamarin.Forms.Command(async () => await SendEmail());
            ResetPinCommand = new Xamarin.Forms.Command(async () => await ResetPin());
            InsertSafeWordCommand = new Xamarin.Forms.Command(async () => await InsertSafeWord());
            InsertCodeCommand = new Xamarin.Forms.Command(async () => await InsertCode());
        }

        private async Task InsertSafeWord()
        {
            // Pushed on top of this popup, which stays open underneath.
            var popup = new MyPopupPage(new SafeWordView(new SafeWordViewModel(true)));
            await PopupNavigation.Instance.PushAsync(popup);
        }
        private async Task InsertCode()
        {
            var popup = new MyPopupPage(new SafeCodeView(new SafeCodeViewModel()));
            await PopupNavigation.Instance.PushAsync(popup);
        }

        private async Task ResetPin()
        {
            // The reset destroys every stored note, so nothing runs unless the user confirms.
            if (await UserDialogs.Instance.ConfirmAsync(AppResources.Are_you_sure_you_want_to_continue_, AppResources.Attention, AppResources.Yes, AppResources.No))
            {
                // The database is set up again right after the wipe, so the app is left with empty
                // storage it can still use.
                SqlHelper.RemoveAllData();
                SqlHelper.InitializeDb();
                // The same DefaultPin value is shown to the user in the alert that follows.
                Settings.Password = MyController.DefaultPin;
                await UserDialogs.Instance.AlertAsync(string.Format(AppResources.The_PIN_has_been_restored_and_the_data_removed__The_default_PIN_is__0__, MyController.DefaultPin));
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        private async Task SendEmail()
        {
            // With no configured e-mail, a null or empty address, the user is told and no send is
            // attempted.
            if (string.IsNullOrEmpty(Settings.Email))
            {
                await UserDialogs.Instance.AlertAsync(AppResources.You_haven_t_configured_any_e_mail_so_you_cannot_restore_your_password_);
                return;
            }
            // Show and hide use the same "SendEmail" key around the awaited send.
            DialogUtils.ShowLoading("SendEmail");
            var sent = await EmailHelper.SendForgotPassword();
            DialogUtils.HideLoading("SendEmail");
            // The popup closes only after a successful send; on failure it stays open so another
            // route can be tried.
            if (sent)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.An_e_mail_has_been_sent_to_the_e_mail_you_configured_in_the_app_);
                await PopupNavigation.Instance.PopAsync(true);
            }
            else
                await UserDialogs.Instance.AlertAsync(AppResources.Impossible_to_send_the_e_mail_right_now__Try_later_);
        }

        private async Task Close()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

    }
}
