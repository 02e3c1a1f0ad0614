/*
 * Drives the PIN keypad in three modes chosen at construction: plain sign-in, authorizing an
 * action for the page that pushed it, and changing the PIN. Key presses build _typedPin up to four
 * digits and mirror each one on the PinPage. OK runs Confirm, which either compares the entry with
 * Settings.Password or steps through the two-entry new-PIN flow. Every successful path, whether by
 * PIN, auto-login or fingerprint, ends in SignedIn, which closes the keypad in the way that
 * matches how it was shown.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using SafeNotes.Resources;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using SafeNotes.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// The PIN keypad: signs in, authorizes an action for the page that asked, or sets a new PIN
    /// (typed twice).
    /// </summary>
    [Preserve(AllMembers = true)]
    public class PinViewModel : BaseViewModel
    {
        /// <summary>
        /// True when the keypad was pushed to authorize an action instead of signing in.
        /// </summary>
        private readonly bool _authorizeAction;
        /// <summary>
        /// Digits typed so far, from zero to four.
        /// </summary>
        private string _typedPin = "";
        /// <summary>
        /// First entry of a new PIN; it is null until that entry is accepted and again after a
        /// mismatch.
        /// </summary>
        private string _newPin;
        /// <summary>
        /// Ensures the automatic fingerprint prompt happens once per view model.
        /// </summary>
        private bool _askedFingerprint;

        private string _infoText;
        public string InfoText
        {
            get => _infoText;
            set
            {
                if (_infoText == value) return;
                _infoText = value;
                OnPropertyChanged();
            }
        }

        private bool _isLandScape;
        public bool IsLandScape
        {
            get => _isLandScape;
            set
            {
                if (_isLandScape == value) return;
                _isLandScape = value;
                OnPropertyChanged();
            }
        }

        public bool ChangePassWord { get; }
        public bool IsCancelVisible { get; }
        public bool IsTitleVisible { get; }
        public bool IsFingerprintVisible { get; }
        public string AppVersion => AppInfo.VersionString;

        public Command ButtonPressedCommand { get; }
        public Command CancelActionCommand { get; }
        public Command UseFingerprintCommand { get; }
        public Command ForgotPasswordCommand { get; }

        /// <summary>
        /// The page's row of stars; the page animates them itself.
        /// </summary>
        public PinViewModel(StackLayout pinStack) : this(false, false)
        {
        }

        public PinViewModel(bool authorizeAction, bool changePassword, bool canCancel = false, string infoText = null)
        {
            _authorizeAction = authorizeAction;
            ChangePassWord = changePassword;
            // Cancel appears whenever the keypad was pushed for a task, and the title appears only
            // on the plain sign-in.
            IsCancelVisible = authorizeAction || changePassword || canCancel;
            IsTitleVisible = !IsCancelVisible;
            // Fingerprint is hidden when setting a new PIN, so the new PIN is always typed.
            IsFingerprintVisible = Settings.EnableFingerprint && !changePassword;
            InfoText = infoText ?? (changePassword ? AppResources.Insert_the_new_PIN : AppResources.Insert_your_PIN);

            ButtonPressedCommand = new Command<string>(async key => await ButtonPressed(key));
            CancelActionCommand = new Command(async () => await Navigation.PopAsync());
            UseFingerprintCommand = new Command(async () => await UseFingerprint());
            ForgotPasswordCommand = new Command(async () => await PopupNavigation.Instance.PushAsync(new MyPopupPage(new ForgotPasswordView(new ForgotPasswordViewModel()))));
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            // The fingerprint is asked for by itself only once, when the page first shows.
            if (IsFingerprintVisible && Settings.AskFingerprintOnAppStart && !_askedFingerprint)
            {
                _askedFingerprint = true;
                await UseFingerprint();
            }
        }

        public override void SizeChanged(double width, double height)
        {
            // A square size counts as portrait: 400 × 400 gives false.
            IsLandScape = width > height;
        }

        private async Task ButtonPressed(string key)
        {
            var page = Page as PinPage;
            if (key == "C")
            {
                // C on an empty entry does nothing, so the dots and the string stay in step.
                if (_typedPin.Length == 0) return;
                _typedPin = _typedPin.Substring(0, _typedPin.Length - 1);
                page?.RemoveLast();
            }
            else if (key == "OK")
            {
                await Confirm();
            }
            else if (_typedPin.Length < 4)
            {
                _typedPin += key;
                page?.AddLabel();
                // With auto-login and a stored "1234", typing the fourth digit signs in without
                // OK. This never happens while changing the PIN.
                if (Settings.AutoLoginOnCorrectPin && !ChangePassWord && _typedPin == Settings.Password)
                {
                    // The entry is cleared before leaving, so the digits are not kept.
                    _typedPin = "";
                    await SignedIn();
                }
            }
        }

        private async Task Confirm()
        {
            // The entry is copied and then cleared, so the keypad is empty whatever the outcome.
            var typed = _typedPin;
            ClearTyped();
            if (ChangePassWord)
            {
                if (_newPin == null)
                {
                    // A new PIN needs its four digits; with fewer the new PIN is asked again.
                    if (typed.Length < 4)
                        return;
                    _newPin = typed;
                    InfoText = AppResources.Confirm_the_new_PIN;
                }
                else if (_newPin == typed)
                {
                    // Stored only after both entries agree.
                    Settings.Password = typed;
                    UserDialogs.Instance.Toast(AppResources.PIN_changed);
                    await Navigation.PopAsync();
                }
                else
                {
                    // A mismatch restarts from the first entry.
                    _newPin = null;
                    InfoText = AppResources.Insert_the_new_PIN;
                    await UserDialogs.Instance.AlertAsync(AppResources.The_PINs_do_not_match);
                }
            }
            else if (typed == Settings.Password)
                await SignedIn();
            else
                UserDialogs.Instance.Toast(AppResources.Wrong_PIN);
        }

        private void ClearTyped()
        {
            _typedPin = "";
            (Page as PinPage)?.ClearAll(true);
        }

        private async Task UseFingerprint()
        {
            // Without a usable sensor this returns quietly and leaves the keypad.
            if (!await CrossFingerprint.Current.IsAvailableAsync())
                return;
            var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(AppResources.Fingerprint, AppResources.Insert_your_PIN));
            // A failed or cancelled scan leaves the keypad for the PIN.
            if (result.Authenticated)
                await SignedIn();
        }

        /// <summary>
        /// An authorization goes back to the page that asked; the PIN asked again on resume closes
        /// itself; a sign-in opens the main page.
        /// </summary>
        private async Task SignedIn()
        {
            if (_authorizeAction)
            {
                MyController.IsActionAuthorized = true;
                await Navigation.PopAsync();
            }
            else if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack[Navigation.ModalStack.Count - 1] == Page)
                await Navigation.PopModalAsync();
            else
                Application.Current.MainPage = new NavigationPage(new MainMDPage());
        }
    }
}
