/*
 * Drives the settings screen end to end through its view models and live Xamarin.Forms controls,
 * then checks that each choice reaches the stored Settings and survives a return to the notes list
 * or a restart. Each test signs in with the four-key PIN and opens settings from the notes page.
 * Rows are found by their label text, which walks the page's logical tree. Dialog answers are
 * queued in DialogStandIn before the action that asks for them. Restarts reuse the data path kept
 * in _data.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Android;
using Android.Views;
using Plugin.InAppBilling;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using SafeNotes.Views;
using Syncfusion;
using Syncfusion.SfPicker.XForms;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xunit;

namespace SafeNotes.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Data path returned by the last SignIn; passing it back to AppHost.Start restarts the app
        /// on the same stored notes and settings.
        /// </summary>
        private static string _data;

        private static NotesViewModel SignIn(string data = null)
        {
            // Start runs before the two Reset calls, so billing and picker state from an earlier
            // test is cleared before this test's PIN entry.
            _data = AppHost.Start(data, showHelp: false);
            BillingStandIn.Reset();
            SyncfusionStandIn.Reset();
            // Four presses of "0" must reach the notes page, because the wait below only ends
            // there.
            Press(AppHost.ViewModel<PinViewModel>(), "0", "0", "0", "0");
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            return AppHost.ViewModel<NotesViewModel>();
        }

        private static void Press(PinViewModel pin, params string[] keys)
        {
            foreach (var key in keys)
                pin.ButtonPressedCommand.Execute(key);
        }

        private static SettingsViewModel OpenFromNotes(string data = null)
        {
            // Signs in anew, so each test starts on its own data path.
            SignIn(data).OpenSettingsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is SettingsPage);
            return AppHost.ViewModel<SettingsViewModel>();
        }

        private static void Back()
        {
            // Sent to the app's main page, which returns from settings, note or PIN pages to the
            // notes list.
            Application.Current.MainPage.SendBackButtonPressed();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }

        private static void Authorize(bool withPin)
        {
            // A PIN request is expected here; the wait fails the test if no PIN page appears.
            AppHost.WaitFor(() => AppHost.CurrentPage is PinPage);
            var pin = AppHost.ViewModel<PinViewModel>();
            if (withPin)
                Press(pin, "0", "0", "0", "0");
            else
                pin.CancelActionCommand.Execute(null);
        }

        /// <summary>
        /// Depth-first and lazy: each child is yielded before its own descendants, and the search
        /// reaches every level of the logical tree, so nested rows and buttons are found.
        /// </summary>
        private static IEnumerable<T> Find<T>(Element root) where T : Element
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T found)
                    yield return found;
                foreach (var inner in Find<T>(child))
                    yield return inner;
            }
        }

        private static Button[] CounterButtons(string rowText) => Find<Button>(Row(rowText)).ToArray();

        /// <summary>
        /// Picks the first StackLayout that holds a Label with exactly this text; First throws if
        /// no row matches, so a renamed label fails the test loudly.
        /// </summary>
        private static StackLayout Row(string rowText) => Find<StackLayout>(AppHost.CurrentPage).First(r => r.Children.OfType<Label>().Any(l => l.Text == rowText));

        /// <summary>
        /// Single throws when the row holds none or more than one control of this type.
        /// </summary>
        private static T Control<T>(string rowText) where T : View => Row(rowText).Children.OfType<T>().Single();

        private static void Tap(string buttonText) => Find<Button>(AppHost.CurrentPage).Single(b => b.Text == buttonText).SendClicked();

        /// <summary>
        /// Counts every matching toast recorded in DialogStandIn.Shown, so times must include
        /// earlier toasts in the same test.
        /// </summary>
        private static bool Toasted(string message, int times = 1) => DialogStandIn.Shown.Count(d => d.Kind == DialogKind.Toast && d.Message == message) == times;

        /// <summary>
        /// Waits until the PIN is stored as off and the one-time authorization flag has been
        /// cleared again.
        /// </summary>
        private static void WaitUntilAuthorizedAndReset() => AppHost.WaitFor(() => Settings.DisablePIN && !MyController.IsActionAuthorized);

        [Fact]
        public void EverySwitchIsSavedOnLeavingAndReadAgainFromTheMenu()
        {
            var settings = OpenFromNotes();
            settings.AutosaveOnExitingApp = false;
            settings.ShowReminderIcons = false;
            settings.ShowOnlyTitles = true;
            // The font switch and the photo stepper are set through their controls, which checks
            // their bindings as well as the view model.
            Control<Switch>("Larger font for notes").IsToggled = true;
            settings.EnableAnimationOnNotes = false;
            settings.EnableScrollCompatibiltyMode = true;
            Control<Stepper>("Photo quality").Value = 40;
            settings.AutoLoginOnCorrectPin = false;
            settings.EnableFingerprint = false;
            settings.AskFingerprintOnAppStart = true;
            settings.AskPinAfterAppIsMinimized = false;
            Back();
            // Back alone must already pass the titles-only choice to the notes list.
            Assert.True(AppHost.ViewModel<NotesViewModel>().ShowOnlyTitles);

            var flyout = (FlyoutPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
            ((MenuViewModel)flyout.Flyout.BindingContext).ShowSettingsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is SettingsPage);
            var again = AppHost.ViewModel<SettingsViewModel>();
            // A new view model proves the values below are read from storage rather than kept on
            // the old instance.
            Assert.NotSame(settings, again);
            // Expected values follow the order of the property list below, one for one.
            Assert.Equal(new object[] { false, false, true, true, false, true, 40, false, false, true, false },
                new object[] { again.AutosaveOnExitingApp, again.ShowReminderIcons, again.ShowOnlyTitles, again.IncreaseFontSizeForNotes,
                    again.EnableAnimationOnNotes, again.EnableScrollCompatibiltyMode, again.PhotoQuality, again.AutoLoginOnCorrectPin,
                    again.EnableFingerprint, again.AskFingerprintOnAppStart, again.AskPinAfterAppIsMinimized });
        }

        [Fact]
        public void TheFontSizeResizesTheTextAtOnce()
        {
            var settings = OpenFromNotes();
            // Resource lookups are read before and after, so the check needs only the larger size,
            // not an exact value.
            var before = (int)Application.Current.Resources["Size20"];
            Control<Stepper>("Font size").Value = 4;
            Assert.True((int)Application.Current.Resources["Size20"] > before);
            Assert.Equal(4, Settings.FontSize);
        }

        [Fact]
        public void TheColumnRowsChangePortraitAndLandscape()
        {
            var settings = OpenFromNotes();
            var portrait = CounterButtons("Columns in portrait");
            var landscape = CounterButtons("Columns in landscape");
            // One press of the second portrait button and two of the first landscape button must
            // land on 3 and 1 columns.
            portrait[1].SendClicked();
            landscape[0].SendClicked();
            landscape[0].SendClicked();
            Assert.Equal((3, 1), (settings.NumColumnsPortrait, settings.NumColumnsLandscape));
            Back();
            // Back must have saved both counts to Settings.
            Assert.Equal((3, 1), (Settings.NumColumnsPortrait, Settings.NumColumnsLandscape));
        }

        [Fact]
        public void DarkModeLanguageAndVoiceAreAppliedAndKept()
        {
            var settings = OpenFromNotes();
            settings.UseDarkMode = true;
            Assert.Equal(OSAppTheme.Dark, Application.Current.UserAppTheme);
            Control<Picker>("Language").SelectedItem = "Italian";
            Assert.Equal("it", LocalizationResourceManager.Current.CurrentCulture.Name);
            // The voice list fills in later, so the voice picker is set only once Locales is
            // present.
            AppHost.WaitFor(() => settings.Locales != null);
            Control<Switch>("Use the phone's voice").IsToggled = false;
            Control<Picker>("Voice").SelectedItem = settings.Locales.First(l => l.Language == "de");
            Back();

            // The restart must restore the dark theme, the Italian resources and the German voice
            // from storage.
            AppHost.Start(_data);
            Assert.Equal(OSAppTheme.Dark, Application.Current.UserAppTheme);
            Assert.Equal("it", Resources.AppResources.Culture.Name);
            Assert.Equal("de", Settings.SelectedLocaleLanguage);

            settings = OpenFromNotes(_data);
            // The stored voice is loaded in the background, so the wait ends once it shows as the
            // selected locale.
            AppHost.WaitFor(() => settings.SelectedLocale?.Language == "de");
            settings.UseLanguagePhoneSettings = true;
            settings.UsePhoneSettings = true;
            Assert.Equal(App.SystemCultureInfo, LocalizationResourceManager.Current.CurrentCulture);
            Back();
            // Going back to phone settings clears both stored choices to null.
            Assert.Null(Settings.SelectedLanguage);
            Assert.Null(Settings.SelectedLocaleLanguage);
        }

        [Fact]
        public void DisablingThePinNeedsItFirstAndTheNextStartSkipsIt()
        {
            var settings = OpenFromNotes();
            // The confirm answer is queued first, because setting DisablePIN asks before it asks
            // for the PIN.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            settings.DisablePIN = true;
            Authorize(withPin: true);
            WaitUntilAuthorizedAndReset();

            AppHost.Start(_data);
            // With the PIN off, a restart opens straight on the notes list.
            Assert.IsType<NotesPage>(AppHost.CurrentPage);
        }

        [Fact]
        public void ScreenshotsAreAllowedOnTheWindowAndAfterARestart()
        {
            var settings = OpenFromNotes();
            var secure = WindowManagerFlags.Secure;
            // The window starts with the Secure flag set.
            Assert.Equal(secure, AndroidStandIn.CurrentActivity.Window.Attributes.Flags & secure);
            settings.AllowToTakeScreenshots = true;
            // Allowing screenshots clears the flag at once, before leaving the page.
            Assert.Equal(0, (int)(AndroidStandIn.CurrentActivity.Window.Attributes.Flags & secure));
            Back();

            AppHost.Start(_data);
            Assert.Equal(0, (int)(AndroidStandIn.CurrentActivity.Window.Attributes.Flags & secure));
        }

        [Fact]
        public void TheHomeListShowsNoMorePreviewImagesThanSet()
        {
            // Data is created before sign-in, and SignIn(data) restarts on this same path.
            var data = AppHost.Start(showHelp: false);
            var note = new Note { Title = "photos" };
            SqlHelper.Save(note);
            var images = Enumerable.Range(0, 3).Select(i => new NoteImage { NoteId = note.Id }).ToList();
            images.ForEach(i => SqlHelper.Save(i));
            Settings.PreviewImages = false;
            var notes = SignIn(data);
            // The editor reads the photos first; the list, once previews are on, still sorts its own by date.
            AppHost.WaitFor(() => notes.Notes.Any(n => n.Title == "photos"));
            notes.OpenNoteCommand.Execute(notes.Notes.Single(n => n.Title == "photos"));
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage);
            // The editor must list all three photos in the order they were saved.
            Assert.Equal(images.Select(i => i.Id), AppHost.ViewModel<NoteViewModel>().NoteImages.Select(i => i.Id));
            Back();
            notes.OpenSettingsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is SettingsPage);
            var settings = AppHost.ViewModel<SettingsViewModel>();
            settings.EnablePreviewImages = true;
            settings.LimitNumberOfPreviewImages = true;
            // Five reductions must reach the lowest count whatever the start, so one increase
            // leaves 2.
            for (var i = 0; i < 5; i++)
                settings.ReduceNumberOfPreviewImagesCommand.Execute(null);
            settings.IncreaseNumberOfPreviewImagesCommand.Execute(null);
            Back();
            // Back must reload the list with two previews, the two last saved, newest first.
            AppHost.WaitFor(() => notes.Notes.Any(n => n.Title == "photos" && n.NoteImages.Count == 2));
            Assert.Equal(2, Settings.MaxNumberOfImagesInHome);
            Assert.Equal(new[] { images[2].Id, images[1].Id }, notes.Notes.Single(n => n.Title == "photos").NoteImages.Select(i => i.Id));
        }

        [Fact]
        public void TheAutomaticBackupIsProOnlyAndKeepsItsDays()
        {
            var settings = OpenFromNotes();
            settings.EnableAutoBackup = true;
            // Without Pro the switch turns itself back off and a toast explains why.
            Assert.False(settings.EnableAutoBackup);
            Assert.True(Toasted("Sorry. This feature is available only in the PRO version"));

            // The page's own Buy and Restore reach the store; Pro restored here turns the automatic backup on.
            Tap("Buy");
            // No purchase is set yet, so Buy must end with the billing toast and the page no
            // longer busy.
            AppHost.WaitFor(() => !settings.IsBusy && Toasted("Billing seems to be unavailable, please try again later."));
            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            Tap("Restore");
            // CanBuyNoAds turns false once the restored purchase is recognized.
            AppHost.WaitFor(() => !settings.CanBuyNoAds);
            // Ten reductions reach the lowest day count, so one increase must give 2.
            for (var i = 0; i < 10; i++)
                settings.ReduceDaysCommand.Execute(null);
            settings.IncreaseDaysCommand.Execute(null);
            Back();
            Assert.True(Settings.AutoBackup);
            Assert.Equal(2, Settings.DaysPerBackup);
        }

        [Fact]
        public void TheDefaultNoteColourIsPickedFromTheSwatches()
        {
            var notes = SignIn();
            notes.OpenSettingsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is SettingsPage);
            var settings = AppHost.ViewModel<SettingsViewModel>();
            var pink = settings.AvailableColors.First(c => c.Name == "#F28B82");
            // A swatch is built from the picker's own item template to check that it shows the
            // colour it is bound to.
            var picker = Find<SfPicker>(AppHost.CurrentPage).Single();
            var swatch = (StackLayout)picker.ItemTemplate.CreateContent();
            swatch.BindingContext = pink;
            Assert.Equal(Color.FromHex("#F28B82"), swatch.Children[0].BackgroundColor);

            // The queued colour is what the picker returns when the colour label is tapped.
            SyncfusionStandIn.PickerChoices.Enqueue(pink);
            // The colour row is the only label with a tap gesture.
            var colorLabel = Find<Label>(AppHost.CurrentPage).Single(l => l.GestureRecognizers.Count > 0);
            ((TapGestureRecognizer)colorLabel.GestureRecognizers[0]).SendTapped(colorLabel);
            Assert.Equal("#F28B82", colorLabel.Text);
            Back();
            Assert.Equal("#F28B82", Settings.PreferredNoteColor);

            notes.AddNotesCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage);
            var editor = AppHost.CurrentPage.BindingContext;
            // The new note's colour is read through reflection on the page's Note property.
            Assert.Equal("#F28B82", ((Note)editor.GetType().GetProperty("Note").GetValue(editor)).BackgroundColor);
        }

        [Fact]
        public void RemovingAllContentNeedsThePinAndRemovingRemindersAsks()
        {
            var settings = OpenFromNotes();
            SqlHelper.Save(new Note { Title = "secret" });
            SqlHelper.Save(new Notification { NotificationId = 101 });
            Settings.LatestNotificationId = 102;
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            // Removing reminders asks for a confirm but not a PIN; the test expects the table
            // emptied and the latest id set to 100.
            settings.RemoveAllRemindersCommand.Execute(null);
            Assert.Equal(0, SqlHelper._sqlConnection.Table<Notification>().Count());
            Assert.Equal(100, Settings.LatestNotificationId);

            DialogStandIn.ConfirmAnswers.Enqueue(true);
            // Removing all content asks for a confirm and then the PIN.
            Tap("Remove all content");
            Authorize(withPin: true);
            AppHost.WaitFor(() => SqlHelper._sqlConnection.Table<Note>().Count() == 0);
            Assert.Contains(DialogStandIn.Shown, d => d.Message == "All the data have been removed.");
        }

        [Fact]
        public void ARefusedAuthorizationKeepsThePinAndTheContent()
        {
            var settings = OpenFromNotes();
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            settings.DisablePIN = true;
            // Cancelling the PIN page must leave the PIN on, in the view model and in storage.
            Authorize(withPin: false);
            AppHost.WaitFor(() => Toasted("The operation has not been authorized."));
            Assert.False(settings.DisablePIN);
            Assert.False(Settings.DisablePIN);

            // An earlier authorization must not stand for a later one.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            settings.DisablePIN = true;
            Authorize(withPin: true);
            WaitUntilAuthorizedAndReset();
            SqlHelper.Save(new Note { Title = "kept" });
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            // A new request after the earlier success must ask for the PIN again; refusing it
            // keeps the saved note.
            settings.RemoveAllContentCommand.Execute(null);
            Authorize(withPin: false);
            // Two toasts in all: one from each refusal in this test.
            AppHost.WaitFor(() => Toasted("The operation has not been authorized.", 2));
            Assert.Equal(1, SqlHelper._sqlConnection.Table<Note>().Count());
        }
    }
}
