/*
 * Drives the whole app through its view models and pages to check reminders on notes and on
 * checklist items, and the export of notes to PDF. Each test starts the app with AppHost.Start,
 * signs in on the PIN view model, stores notes directly with SqlHelper, and then opens them
 * through NotesViewModel, so the note page reads them back from storage. Popups are read from
 * PopupStandIn.Stack. Dialog replies are queued on DialogStandIn before the command that asks.
 * Scheduled and cancelled notifications are read back from NotificationStandIn. Exported PDFs are
 * checked by opening the written file with PdfPig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Android;
using Android.Content;
using Plugin.InAppBilling;
using Plugin.LocalNotification;
using Rg.Plugins.Popup;
using SafeNotes.Droid;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using UglyToad.PdfPig;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafeNotes.Tests
{
    public class ReminderPdfTests
    {
        /// <summary>
        /// Executes the PIN pad's button command once per key, then waits until NotesPage is
        /// current.
        /// </summary>
        private static void SignIn()
        {
            foreach (var key in new[] { "0", "0", "0", "0" })
                AppHost.ViewModel<PinViewModel>().ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            // The list has loaded, as a person sees it before tapping on: a slow first load must not
            // meet the next app's reminder.
            AppHost.WaitFor(() => DialogStandIn.Shown.Any(d => d.Kind == DialogKind.HideLoading));
        }

        /// <summary>
        /// Gives a fresh app with this note open and returns the note page's view model. The steps
        /// run in order: start, clear the notification record, sign in, store, then open.
        /// </summary>
        private static NoteViewModel OpenNote(Note note, params NoteItem[] items)
        {
            AppHost.Start(showHelp: false);
            // Clears the notifications recorded by earlier tests, so that Shown.Single and
            // Cancelled see only this test's calls.
            NotificationStandIn.Reset();
            SignIn();
            SqlHelper.Save(note);
            foreach (var item in items)
            {
                // Each item gets its NoteId from note.Id only after the note has been saved, which
                // ties the item to the stored note before the item itself is saved.
                item.NoteId = note.Id;
                SqlHelper.Save(item);
            }
            // Opens the note the way a tap on the list would, through NotesViewModel's command.
            AppHost.ViewModel<NotesViewModel>().OpenNoteCommand.Execute(note);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage);
            return AppHost.ViewModel<NoteViewModel>();
        }

        /// <summary>
        /// Returns the binding context of the topmost popup, cast to the expected view model. It
        /// throws if the stack is empty or if the top popup is of another kind.
        /// </summary>
        private static T Popup<T>() => (T)PopupStandIn.Stack.Last().Content.BindingContext;

        /// <summary>
        /// Yields the element and then all of its logical descendants, depth first with each parent
        /// before its children, so that OfType and Single can search a whole page or popup.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        // Taps a button of the note page's title bar.
        private static void TapTitleButton(string text)
        {
            // Single throws unless exactly one title-bar button carries this text, so a missing or
            // duplicated button fails the test at this point.
            var button = Tree(NavigationPage.GetTitleView(AppHost.CurrentPage)).OfType<Button>().Single(b => b.Text == text);
            button.Command.Execute(button.CommandParameter);
        }

        private static void More(string action)
        {
            // The answer is queued first because tapping More shows an action sheet that takes the
            // next queued reply as the chosen action.
            DialogStandIn.ActionSheetAnswers.Enqueue(action);
            TapTitleButton("More");
        }

        /// <summary>
        /// Fills in the reminder popup on top and saves it. The save counts as finished once no
        /// popup is left on the stack.
        /// </summary>
        private static void SaveReminder(string title, DateTime date)
        {
            var reminder = Popup<ReminderViewModel>();
            reminder.Title = title;
            reminder.SelectedDate = date;
            reminder.SaveCommand.Execute(null);
            AppHost.WaitFor(() => PopupStandIn.Stack.Count == 0);
        }

        [Fact]
        public void AReminderOnANoteIsSetChangedAndDeleted()
        {
            var note = OpenNote(new Note { Title = "Shop", Text = "milk", IsSingleText = true });
            TapTitleButton("Reminder");
            SaveReminder("Buy", DateTime.Today.AddDays(1));
            // Exactly one notification has been scheduled since OpenNote cleared the record. Its
            // title and time must match the note's NoteNotification.
            var first = NotificationStandIn.Shown.Single();
            Assert.Equal(("Buy", note.NoteNotification.NotificationTime), (first.Title, first.NotifyTime));
            // Only the date part is compared with the chosen day, tomorrow.
            Assert.Equal(DateTime.Today.AddDays(1), first.NotifyTime.Value.Date);

            TapTitleButton("Reminder");
            // Reopening the popup shows the saved title, so the popup edits the existing reminder.
            Assert.Equal("Buy", Popup<ReminderViewModel>().Title);
            SaveReminder("Buy bread", DateTime.Today.AddDays(2));
            // Saving again cancels the first notification by its id and still keeps a single
            // Notification row instead of adding a second one.
            Assert.Equal(new[] { first.NotificationId }, NotificationStandIn.Cancelled);
            Assert.Equal("Buy bread", note.NoteNotification.NotificationTitle);
            Assert.Single(SqlHelper._sqlConnection.Table<Notification>());

            TapTitleButton("Reminder");
            // Deleting asks for confirmation, and the queued true answers yes.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            Popup<ReminderViewModel>().DeleteCurrentNotificationCommand.Execute(null);
            // The deletion finishes asynchronously, so the test waits until the note has no
            // notification left.
            AppHost.WaitFor(() => note.NoteNotification == null);
            // The notification cancelled last is the one scheduled last, which is the changed
            // reminder.
            Assert.Equal(NotificationStandIn.Shown.Last().NotificationId, NotificationStandIn.Cancelled.Last());
            Assert.Empty(SqlHelper._sqlConnection.Table<Notification>());
        }

        [Fact]
        public void AReminderOnAChecklistItemIsSetAndItsIconShowsAsTheSettingSays()
        {
            var note = OpenNote(new Note { Title = "Shop" }, new NoteItem { Text = "eggs", IsCompleted = true });
            // The item was stored as completed, so it appears in NoteItemsCompleted.
            var item = note.NoteItemsCompleted.Single();
            // The bell of the item: filled once it has a reminder.
            var bell = Tree(AppHost.CurrentPage).OfType<Label>().Single(l => l.Text == "\ue7f4");
            Assert.True(bell.IsVisible);
            // Without a reminder the bell uses the MIOR font family; after a save it must switch
            // to MIR.
            Assert.Equal("MIOR", bell.FontFamily);

            ((TapGestureRecognizer)bell.GestureRecognizers.Single()).Command.Execute(item);
            // Tapping the bell passes the item as the command parameter, and the popup opens with
            // the item's text as its description.
            Assert.Equal("eggs", Popup<ReminderViewModel>().Description);
            SaveReminder("Eggs", DateTime.Today.AddDays(1));
            // The reminder belongs to the item alone: its NoteItemId is set and its NoteId stays
            // null.
            Assert.Equal(item.Id, item.NoteItemNotification.NoteItemId);
            Assert.Null(item.NoteItemNotification.NoteId);
            Assert.Equal("MIR", bell.FontFamily);

            // The note is closed and reopened before the check, so the page is built again with
            // the setting turned off. The bell is still in the tree but hidden.
            Settings.ShowReminderIcons = false;
            AppHost.CurrentPage.Navigation.PopAsync();
            AppHost.ViewModel<NotesViewModel>().OpenNoteCommand.Execute(note.Note);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage);
            Assert.False(Tree(AppHost.CurrentPage).OfType<Label>().Single(l => l.Text == "\ue7f4").IsVisible);
        }

        [Fact]
        public void AReminderInThePastIsRefused()
        {
            OpenNote(new Note { Title = "Shop", IsSingleText = true });
            TapTitleButton("Reminder");
            var reminder = Popup<ReminderViewModel>();
            // A date of yesterday: the save must show an alert and must neither schedule nor store
            // anything.
            reminder.SelectedDate = DateTime.Today.AddDays(-1);
            reminder.SaveCommand.Execute(null);
            Assert.Contains(DialogStandIn.Shown, d => d.Message == "The reminder cannot happen in the past.");
            Assert.Empty(NotificationStandIn.Shown);
            Assert.Empty(SqlHelper._sqlConnection.Table<Notification>());
        }

        [Fact]
        public void AFiredReminderIsShownWhenTheAppOpensFromIt()
        {
            OpenNote(new Note { Title = "Shop", IsSingleText = true });
            TapTitleButton("Reminder");
            SaveReminder("Buy", DateTime.Today.AddDays(1));

            // The app is closed; the person taps the notification and the system starts it with it.
            // The earlier app's pages are still alive in the process: the reminder waits for the PIN.
            AndroidStandIn.Finish();
            // The intent carries the notification's ReturningData under
            // NotificationCenter.ReturnRequest, as a tap on the notification would deliver it.
            var tap = new Intent().PutExtra(NotificationCenter.ReturnRequest, NotificationStandIn.Shown.Single().ReturningData);
            AndroidStandIn.Launch<MainActivity>(intent: tap);
            Assert.Empty(PopupStandIn.Stack);
            SignIn();
            // After sign-in, the NotificationViewModel popup must be the only popup and must show
            // the saved title and day.
            AppHost.WaitFor(() => PopupStandIn.Stack.Any(p => p.Content.BindingContext is NotificationViewModel));
            var shown = Popup<NotificationViewModel>();
            Assert.Single(PopupStandIn.Stack);
            Assert.Equal(("Buy", DateTime.Today.AddDays(1)), (shown.Notification.NotificationTitle, shown.SelectedDate));

            shown.CloseCommand.Execute(null);
            // Closing the popup must end with MyController.TmpNotification cleared.
            AppHost.WaitFor(() => MyController.TmpNotification == null);
        }

        [Fact]
        public void AllRemindersAreRemovedFromSettings()
        {
            var note = new Note { Title = "Shop", IsSingleText = true };
            OpenNote(note);
            TapTitleButton("Reminder");
            SaveReminder("Buy", DateTime.Today.AddDays(1));
            AppHost.CurrentPage.Navigation.PopAsync();
            AppHost.ViewModel<NotesViewModel>().OpenSettingsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is SettingsPage);

            // Confirms the removal dialog in advance.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            Tree(AppHost.CurrentPage).OfType<Button>().Single(b => b.Text == "Remove all reminders").Command.Execute(null);
            // Removal cancels all notifications in a single call, deletes every Notification row
            // and sets Settings.LatestNotificationId to 100.
            AppHost.WaitFor(() => NotificationStandIn.AllCancelled == 1);
            Assert.Empty(SqlHelper._sqlConnection.Table<Notification>());
            Assert.Equal(100, Settings.LatestNotificationId);

            // The back button leaves the settings page. Reopening the same note object must then
            // show no NoteNotification.
            Application.Current.MainPage.SendBackButtonPressed();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            AppHost.ViewModel<NotesViewModel>().OpenNoteCommand.Execute(note);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage);
            Assert.Null(AppHost.ViewModel<NoteViewModel>().NoteNotification);
        }

        /// <summary>
        /// Popup is read straight after the command runs, so the export popup must already be on
        /// top when More returns.
        /// </summary>
        private static PDFGeneratorViewModel OpenExport()
        {
            More("Export to PDF");
            return Popup<PDFGeneratorViewModel>();
        }

        private static string PdfText(string path)
        {
            // Returns the text of all pages joined by newlines. The using block closes the
            // document before returning, so the file can then be overwritten or opened again.
            using (var pdf = PdfDocument.Open(path))
                return string.Join("\n", pdf.GetPages().Select(p => p.Text));
        }

        [Fact]
        public void ANoteIsExportedToPdfAndViewed()
        {
            // One open item and one completed item.
            var note = OpenNote(new Note { Title = "Shop" }, new NoteItem { Text = "eggs", Order = 1 }, new NoteItem { Text = "milk", IsCompleted = true });
            OpenExport().CreatePDFCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is PDFViewerPage);
            // The generated path is set on the note and also saved to the database.
            var path = note.Note.PdfLocation;
            Assert.Equal(path, SqlHelper.GetById<Note>(note.Note.Id).PdfLocation);
            var text = PdfText(path);
            Assert.Contains("Shop", text);
            Assert.Contains("eggs", text);
            Assert.Contains("milk", text);
            // Collects only the letters set in a font whose name contains Awesome; page one must
            // hold exactly these two glyphs, in this order, for the two items.
            using (var pdf = PdfDocument.Open(path))
                Assert.Equal("\uf0c8\uf14a", string.Concat(pdf.GetPage(1).Letters.Where(l => l.FontName.Contains("Awesome")).Select(l => l.Value)));
        }

        [Fact]
        public void ThePdfIsViewedSavedAndShared()
        {
            var note = OpenNote(new Note { Title = "Shop", Text = "milk", IsSingleText = true });
            OpenExport().CreatePDFCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is PDFViewerPage);
            AppHost.CurrentPage.Navigation.PopAsync();
            More("View PDF");
            AppHost.WaitFor(() => AppHost.CurrentPage is PDFViewerPage);
            // The viewer is the page's content, and its loaded document has one page.
            var viewer = (Syncfusion.SfPdfViewer.XForms.SfPdfViewer)((ContentPage)AppHost.CurrentPage).Content;
            Assert.Equal(1, viewer.PageCount);
            // The file is emptied before the toolbar's only item runs. Finding the note's text
            // afterwards proves that this item wrote the PDF back.
            File.WriteAllText(note.Note.PdfLocation, "");
            AppHost.CurrentPage.ToolbarItems.Single().Command.Execute(null);
            Assert.Contains("milk", PdfText(note.Note.PdfLocation));

            AppHost.CurrentPage.Navigation.PopAsync();
            More("Share PDF");
            // Sharing sends a single request that carries the stored path and the PDF content
            // type.
            var share = (ShareFileRequest)DeviceStandIn.Shares.Single();
            Assert.Equal((note.Note.PdfLocation, "application/pdf"), (share.File.FullPath, share.File.ContentType));
        }

        [Fact]
        public void AnExportThatFailsSaysSoAndKeepsThePreviousPdf()
        {
            AppHost.Start(showHelp: false);
            SignIn();
            // Pro, bought from the menu, exports the note's photos.
            BillingStandIn.QueuePurchase(PurchaseState.Purchased);
            ((MenuViewModel)((FlyoutPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Flyout.BindingContext).ShowRemoveAdsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is UnlockProPage);
            AppHost.ViewModel<UnlockProViewModel>().BuyInAppCommand.Execute("ProVersion");
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            BillingStandIn.Reset();
            AppHost.CurrentPage.Navigation.PopAsync();
            // An earlier export for the note. Only its existence and the stored path are checked
            // after the failed export.
            var previous = Path.Combine(FileSystem.AppDataDirectory, "previous.pdf");
            File.WriteAllText(previous, "%PDF");
            var note = new Note { Title = "Shop", Text = "milk", IsSingleText = true, PdfLocation = previous };
            SqlHelper.Save(note);
            // A photo whose data is no image.
            SqlHelper.Save(new NoteImage { NoteId = note.Id, DataImage = "aW1hZ2U=" });
            // The purchase page has been popped, so the list must be current again before the note
            // is opened.
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            AppHost.ViewModel<NotesViewModel>().OpenNoteCommand.Execute(note);
            // Waits until the photo has loaded into the note view model, so that the export
            // includes it.
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage && AppHost.ViewModel<NoteViewModel>().NoteImages.Any());

            var export = OpenExport();
            export.CreatePDFCommand.Execute(null);
            // The export fails on the photo and shows the general error message.
            AppHost.WaitFor(() => DialogStandIn.Shown.Any(d => d.Message == "Cannot execute the action right now."));
            // Among the loading dialogs the last one must be a hide, so the spinner is not left on
            // screen after the failure.
            Assert.Equal(DialogKind.HideLoading, DialogStandIn.Shown.Last(d => d.Kind == DialogKind.ShowLoading || d.Kind == DialogKind.HideLoading).Kind);
            Assert.True(File.Exists(previous));
            // The note keeps pointing at the earlier PDF.
            Assert.Equal(previous, export.Note.PdfLocation);
        }

        [Fact]
        public void APdfLeavesOutTextWhenAskedAndImagesWhenNotProAndResetsABadFontSize()
        {
            // The app's own icon gives a real image to store as the note's photo.
            var logo = new MemoryStream();
            typeof(App).Assembly.GetManifestResourceStream("SafeNotes.Images.icon.png").CopyTo(logo);
            var note = OpenNote(new Note { Title = "Shop", Text = "milk", IsSingleText = true }).Note;
            SqlHelper.Save(new NoteImage { NoteId = note.Id, DataImage = Convert.ToBase64String(logo.ToArray()) });
            // The photo was stored after the note was first opened, so the note is closed and
            // reopened to load it.
            AppHost.CurrentPage.Navigation.PopAsync();
            AppHost.ViewModel<NotesViewModel>().OpenNoteCommand.Execute(note);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotePage && AppHost.ViewModel<NoteViewModel>().NoteImages.Any());
            var export = OpenExport();
            var view = PopupStandIn.Stack.Last();
            // Without Pro, image export starts off and its switch, the third in the popup, is
            // disabled.
            Assert.False(export.ExportImages);
            Assert.False(Tree(view).OfType<Switch>().ElementAt(2).IsEnabled);

            var entry = Tree(view).OfType<Entry>().Single();
            // Typing 100 and then setting focus on and off, as a renderer would, makes the field
            // reset the font size to 20.
            entry.Text = "100";
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            Assert.Equal("20", entry.Text);

            // With text left out, page one's text must be only the footer, and the page must hold
            // exactly one image.
            export.ExportText = false;
            export.CreatePDFCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is PDFViewerPage);
            using (var pdf = PdfDocument.Open(export.Note.PdfLocation))
            {
                Assert.Equal("1/1 - Generated with Safe Notes", pdf.GetPage(1).Text);
                Assert.Single(pdf.GetPage(1).GetImages());
            }
        }
    }
}
