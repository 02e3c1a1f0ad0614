/*
 * Tests the PIN page: checking and changing the PIN, fingerprint sign-in at start, the PIN asked
 * again after minimizing, and recovery of a forgotten PIN by email, safe word, secret code or
 * reset. Keys are pressed as strings such as digits, "C" and "OK" through
 * PinViewModel.ButtonPressedCommand, and popups are read from the top of PopupStandIn.Stack.
 * Several tests call AppHost.Start twice: the first call returns the data folder, Settings are
 * changed on it, and the second call starts again on that folder so the change is in force at
 * start.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Acr.UserDialogs;
using Android;
using MailService;
using Plugin.Fingerprint;
using Rg.Plugins.Popup;
using SafeNotes.Helpers;
using SafeNotes.Resources;
using SafeNotes.ViewModels;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using Xamarin.Forms;
using Xunit;

namespace SafeNotes.Tests
{
    public class PinTests
    {
        /// <summary>
        /// Starts a fresh app with help hidden and returns the view model of the PIN page, the
        /// first page shown.
        /// </summary>
        private static PinViewModel StartAtPin()
        {
            AppHost.Start(showHelp: false);
            return AppHost.ViewModel<PinViewModel>();
        }

        private static void Press(PinViewModel pin, params string[] keys)
        {
            foreach (var key in keys)
                pin.ButtonPressedCommand.Execute(key);
        }

        private static NotesViewModel SignIn()
        {
            // In a fresh app the four zero keys sign in without OK.
            Press(StartAtPin(), "0", "0", "0", "0");
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            return AppHost.ViewModel<NotesViewModel>();
        }

        /// <summary>
        /// Casts the binding context of the topmost popup; throws when the stack is empty or the
        /// popup holds another view model type.
        /// </summary>
        private static T Popup<T>() => (T)PopupStandIn.Stack.Last().Content.BindingContext;

        [Fact]
        public void AWrongPinIsToldAndClearedAndTheRightOneOpensTheMainPage()
        {
            var data = AppHost.Start(showHelp: false);
            // Auto login is turned off on the first start and read at the second start on the same
            // data, so the right PIN alone no longer signs in.
            Settings.AutoLoginOnCorrectPin = false;
            AppHost.Start(data);
            var pin = AppHost.ViewModel<PinViewModel>();
            Press(pin, "0", "0", "0", "0");
            Assert.IsType<PinPage>(AppHost.CurrentPage);
            // C clears the entry, then 1 and OK submit a wrong PIN, told by a "Wrong PIN" toast.
            Press(pin, "C", "1", "OK");
            Assert.Contains(DialogStandIn.Shown, d => d.Kind == DialogKind.Toast && d.Message == "Wrong PIN");
            Assert.IsType<PinPage>(AppHost.CurrentPage);

            // The wrong entry was cleared, so the four zeros and OK make up the whole PIN.
            Press(pin, "0", "0", "0", "0", "OK");
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }

        [Fact]
        public void ChangingThePinAsksItTwiceAndRefusesAMismatch()
        {
            SignIn();
            // The notes page's notice of the default PIN opens Change PIN.
            var notice = ((StackLayout)((ContentPage)AppHost.CurrentPage).Content).Children.OfType<Label>().Single(l => l.IsVisible && l.Text == AppResources.You_are_still_using_the_default_PIN__Tap_here_to_change_it_);
            ((TapGestureRecognizer)notice.GestureRecognizers.Single()).SendTapped(notice);
            AppHost.WaitFor(() => AppHost.CurrentPage is PinPage);
            var pin = AppHost.ViewModel<PinViewModel>();
            // ChangePassWord marks this PIN page as changing the PIN, not signing in.
            Assert.True(pin.ChangePassWord);
            // After a two-digit entry and OK the page asks for the new PIN.
            Press(pin, "4", "2", "OK");
            Assert.Equal(AppResources.Insert_the_new_PIN, pin.InfoText);

            // A new PIN and a different repeat are refused with a mismatch message, and the stored
            // PIN stays MyController.DefaultPin.
            Press(pin, "1", "2", "3", "4", "OK", "4", "3", "2", "1", "OK");
            Assert.Contains(DialogStandIn.Shown, d => d.Message == "The PINs do not match");
            Assert.Equal(MyController.DefaultPin, Settings.Password);

            Press(pin, "1", "2", "3", "4", "OK", "1", "2", "3", "4", "OK");
            // Once the PIN is no longer the default, the notes page's notice is hidden.
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage && !notice.IsVisible);
            Assert.Equal("1234", Settings.Password);
        }

        [Fact]
        public void TheFingerprintSignsInAtStartOnlyWhenEnrolled()
        {
            var data = AppHost.Start(showHelp: false);
            Settings.EnableFingerprint = true;
            // Fingerprint at start is turned on, but FingerprintStandIn is reset and not enrolled,
            // so the next start stays on the PIN page.
            Settings.AskFingerprintOnAppStart = true;
            FingerprintStandIn.Reset();
            AppHost.Start(data);
            Assert.IsType<PinPage>(AppHost.CurrentPage);

            FingerprintStandIn.Enrolled = true;
            // Enrolled, with one successful scan queued, the next start reaches the notes page
            // without a key being pressed.
            FingerprintStandIn.Scans.Enqueue(true);
            AppHost.Start(data);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }

        [Fact]
        public void ThePinIsAskedAgainAfterMinimizingButNotAfterACameraTrip()
        {
            // At the sign-in PIN page the page itself asks: no second one comes on restore.
            var start = StartAtPin();
            AndroidStandIn.Minimize();
            AndroidStandIn.Restore();
            Assert.Empty(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack);
            Press(start, "0", "0", "0", "0");
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            // With ControlledMinimization set before minimizing, restore keeps the notes page and
            // asks no PIN.
            MyController.ControlledMinimization = true;
            AndroidStandIn.Minimize();
            AndroidStandIn.Restore();
            Assert.IsType<NotesPage>(AppHost.CurrentPage);

            MyController.ControlledMinimization = false;
            AndroidStandIn.Minimize();
            AndroidStandIn.Restore();
            // With the flag cleared, restore pushes a PIN page as a modal over the notes page;
            // entering the PIN empties the modal stack.
            var modal = Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Last();
            Press((PinViewModel)modal.BindingContext, "0", "0", "0", "0");
            AppHost.WaitFor(() => Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count == 0);
        }

        [Fact]
        public void AForgottenPinIsRecoveredByEmailSafeWordOrCode()
        {
            var pin = StartAtPin();
            pin.ForgotPasswordCommand.Execute(null);
            var forgot = Popup<ForgotPasswordViewModel>();

            // With no recovery email set, SendEmailCommand sends nothing.
            forgot.SendEmailCommand.Execute(null);
            Assert.Empty(MailStandIn.Sent);
            Settings.Email = "me@example.org";
            forgot.SendEmailCommand.Execute(null);
            Assert.Equal("me@example.org", MailStandIn.Sent.Last().To);
            // The mail body contains MyController.DefaultPin, the PIN in use at that point.
            Assert.Contains(MyController.DefaultPin, MailStandIn.Sent.Last().Body);

            Settings.Password = "5555";
            Settings.SafeWord = "Blue";
            pin.ForgotPasswordCommand.Execute(null);
            Popup<ForgotPasswordViewModel>().InsertSafeWordCommand.Execute(null);
            var safeWord = Popup<SafeWordViewModel>();
            // red fails and keeps 5555; blue then matches the stored Blue despite the case, resets
            // the PIN to the default and closes every popup.
            safeWord.SafeWord = "red";
            safeWord.SaveCommand.Execute(null);
            Assert.Equal("5555", Settings.Password);
            safeWord.SafeWord = "blue";
            safeWord.SaveCommand.Execute(null);
            Assert.Equal(MyController.DefaultPin, Settings.Password);
            Assert.Empty(PopupStandIn.Stack);

            Settings.Password = "5555";
            pin.ForgotPasswordCommand.Execute(null);
            Popup<ForgotPasswordViewModel>().InsertCodeCommand.Execute(null);
            var code = Popup<SafeCodeViewModel>();
            code.SafeCode = "000000";
            code.SaveCommand.Execute(null);
            // 000000 is refused with the wrong-code message.
            Assert.Contains(DialogStandIn.Shown, d => d.Message == "Wrong secret code");
            // The right code comes from Settings.UniqueID: SHA-256 of its UTF-8 bytes, the first
            // four bytes read as an unsigned int, reduced modulo 1000000 and written as six
            // digits, so 1234567890 gives 567890 and 42 gives 000042.
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Settings.UniqueID));
            code.SafeCode = (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("D6");
            code.SaveCommand.Execute(null);
            Assert.Equal(MyController.DefaultPin, Settings.Password);
        }

        [Fact]
        public void ResettingThePinAlsoRemovesAllContent()
        {
            var pin = StartAtPin();
            SqlHelper.Save(new Models.Note { Title = "secret" });
            Settings.Password = "5555";
            pin.ForgotPasswordCommand.Execute(null);
            // The reset asks for confirmation, answered yes by the queued true; it puts back the
            // default PIN and deletes every note, counted straight from the connection's table.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            Popup<ForgotPasswordViewModel>().ResetPinCommand.Execute(null);
            Assert.Equal(MyController.DefaultPin, Settings.Password);
            Assert.Equal(0, SqlHelper._sqlConnection.Table<Models.Note>().Count());
        }

        [Fact]
        public void TheRecoveryEmailAndSafeWordAreSetFromSettings()
        {
            // Settings is opened through the notes page's own command, not through the menu.
            SignIn().OpenSettingsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is SettingsPage);
            var settings = AppHost.ViewModel<SettingsViewModel>();
            settings.OpenEmailPopupCommand.Execute(null);
            var email = Popup<EmailViewModel>();
            email.Email = " me@example.org ";
            email.SaveCommand.Execute(null);
            // The email is saved trimmed, both in Settings and on the page.
            Assert.Equal("me@example.org", Settings.Email);
            Assert.Equal("me@example.org", settings.Email);

            settings.OpenSafeWordPopupCommand.Execute(null);
            var safeWord = Popup<SafeWordViewModel>();
            safeWord.SafeWord = "Blue";
            safeWord.SaveCommand.Execute(null);
            // The safe word is stored with its case as typed.
            Assert.Equal("Blue", Settings.SafeWord);
        }
    }
}
