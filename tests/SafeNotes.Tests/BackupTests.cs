/*
 * Drives the backup, restore, import, share and delete flows end to end through AppHost. Each test
 * starts the app, enters the PIN and moves between pages with the flyout menu's commands. It acts
 * by running the commands bound to the buttons, popups and swipe icons it finds in the view tree.
 * Answers for confirmations, action sheets, file picks and store purchases are queued before the
 * step that asks for them. Results are read back from the current page's bound Backups, the SQLite
 * tables and the files in the app data folder. The helpers expect an order: CreateBackup and
 * SwipeTap act on whichever backup-listing page is current, and BuyPro needs the flyout menu
 * reachable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Plugin.InAppBilling;
using Rg.Plugins.Popup;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafeNotes.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// The backup popup's view model from the latest CreateBackup, kept so a test can check its
        /// IsProVersion after the popup has closed; it is static, so it only describes the current
        /// test after that test has called CreateBackup.
        /// </summary>
        private static BackupOptionViewModel _option;

        /// <summary>
        /// Passing the folder returned by an earlier call restarts the app over the same stored
        /// data, as the automatic backup test does; calling it with no argument, as the import
        /// test's second sign-in does, begins again without the notes saved before.
        /// </summary>
        private static string SignIn(string data = null)
        {
            data = AppHost.Start(data, showHelp: false);
            // The PIN page is answered before waiting, so the wait ends only once the notes list
            // is showing.
            PressPin();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            return data;
        }

        private static void PressPin()
        {
            // Four "0" key presses are the PIN every test signs in with.
            foreach (var key in new[] { "0", "0", "0", "0" })
                AppHost.ViewModel<PinViewModel>().ButtonPressedCommand.Execute(key);
        }

        /// <summary>
        /// Goes through the navigation page's root rather than its current page, so the menu is
        /// still reached while the backup, settings or unlock page is pushed on top.
        /// </summary>
        private static MenuViewModel Menu =>
            (MenuViewModel)((FlyoutPage)((NavigationPage)Application.Current.MainPage).RootPage).Flyout.BindingContext;

        /// <summary>Taps the page's button that shows this text.</summary>
        private static void Press(string text)
        {
            // Single throws when no button, or more than one, shows the text, so a renamed or
            // duplicated button fails the test here rather than later.
            var button = Views(AppHost.CurrentPage).OfType<Button>().Single(x => x.Text == text);
            button.Command.Execute(button.CommandParameter);
        }

        private static List<Backup> Listed()
        {
            // The Backups property is read by reflection so the same helper serves any page whose
            // binding context has one; both the backup page and the file manager are read this
            // way.
            var vm = AppHost.CurrentPage.BindingContext;
            // ToList takes a snapshot, so later reloads of the page's collection do not change a
            // list a test already holds.
            return ((IEnumerable<Backup>)vm.GetType().GetProperty("Backups").GetValue(vm)).ToList();
        }

        private static void OpenBackupPage()
        {
            // Passing null runs the menu command with no parameter; the wait then covers the page
            // push finishing after the command returns.
            Menu.ShowBackupRestoreCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is BackupRestorePage);
        }

        private static Note AddNote(string title, bool withMedia = false)
        {
            // Every test note gets exactly one item, one tag and one tag link, which is why a
            // backup of one note reports one note and one tag.
            var note = new Note { Title = title };
            SqlHelper.Save(note);
            // The item, the tag link and any media rows all point at note.Id as it stands after
            // the note's save.
            SqlHelper.Save(new NoteItem { NoteId = note.Id, Text = title + " item" });
            var tag = new Tags { Name = title + " tag" };
            SqlHelper.Save(tag);
            SqlHelper.Save(new NoteTags { NoteId = note.Id, TagId = tag.Id });
            if (withMedia)
            {
                SqlHelper.Save(new NoteImage { NoteId = note.Id, DataImage = "aW1hZ2U=" });
                // Every note made with media shares the same file name, so a second media note
                // would overwrite the first note's recording.
                var wav = Path.Combine(FileSystem.AppDataDirectory, "memo.wav");
                File.WriteAllBytes(wav, new byte[] { 1, 2, 3 });
                SqlHelper.Save(new NoteAudio { NoteId = note.Id, AudioPath = wav });
            }
            return note;
        }

        /// <summary>The backup popup from the page's button, filled as the person switches it.</summary>
        private static Backup CreateBackup(bool media = false)
        {
            // Press opens the popup, and the view model is then taken from the newest entry on the
            // popup stack.
            Press("Create backup");
            _option = (BackupOptionViewModel)PopupStandIn.Stack.Last().Content.BindingContext;
            // Tags are always included, while images and audio follow the media flag; this is why
            // the first test expects counts of (1, 1, 0, 0) for a note that does have an image and
            // a recording.
            _option.ImportTags = true;
            _option.ImportImages = _option.ImportAudio = media;
            _option.CreateBackupCommand.Execute(null);
            // Waiting for both the popup to close and a row to appear keeps the test from reading
            // the list before the backup has been saved.
            AppHost.WaitFor(() => PopupStandIn.Stack.Count == 0 && Listed().Count > 0);
            // First is taken because each test calls this on a page that lists only the backup
            // just made.
            return Listed().First();
        }

        /// <summary>Pro is bought through the menu's unlock page with the store's own answer.</summary>
        private static void BuyPro()
        {
            // The notes list's own check at sign-in ends first: it would otherwise see the purchase.
            System.Threading.Thread.Sleep(500);
            // The reset clears any answer left from earlier steps, so exactly one Purchased answer
            // is queued for the buy that follows.
            BillingStandIn.Reset();
            BillingStandIn.QueuePurchase(PurchaseState.Purchased);
            Menu.ShowRemoveAdsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is UnlockProPage);
            // The buy command takes the product name as its parameter, and the wait that follows
            // ends only once the purchase has been stored in Settings.
            AppHost.ViewModel<UnlockProViewModel>().BuyInAppCommand.Execute("ProVersion");
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            // Resetting again leaves no purchase queued for the steps after the buy.
            BillingStandIn.Reset();
        }

        /// <summary>Back to the notes list, which checks the purchase and the automatic backup as it appears.</summary>
        private static void BackToNotes()
        {
            // The pop is not awaited; the wait below ends once the notes list is current again.
            AppHost.CurrentPage.Navigation.PopToRootAsync();
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }

        /// <summary>The texts of the list's card for a backup, built from the page's item template.</summary>
        private static List<string> Card(Backup backup)
        {
            // A fresh card is built from the list's item template and bound to the backup, so its
            // labels hold exactly what the list would show; the first test reads the name at index
            // 0 and the five count and size labels from index 2 onward.
            var card = (View)List.ItemTemplate.CreateContent();
            card.BindingContext = backup;
            // FormattedText is preferred when present, so labels built from spans are compared as
            // their joined text.
            return Views(card).OfType<Label>().Select(x => x.FormattedText?.ToString() ?? x.Text).ToList();
        }

        /// <summary>
        /// The list is fetched through a dynamic call to the current page's GetBackupList, so it
        /// works on any page that has that method, the file manager included.
        /// </summary>
        private static SfListView List => (SfListView)((dynamic)AppHost.CurrentPage).GetBackupList();

        /// <summary>Taps an icon of the card that swiping a listed backup shows; false when the icon is hidden.</summary>
        private static bool SwipeTap(Backup backup, string icon)
        {
            var list = List;
            // Each call builds a new swipe card from the list's template, so visibility is worked
            // out fresh from the backup bound to it.
            var card = (View)list.RightSwipeTemplate.CreateContent();
            card.BindingContext = backup;
            // The card is given the list as its parent before its labels are read, as it would
            // have when shown inside the list.
            card.Parent = list;
            // The icon label is found by its glyph text, and Single throws if the template holds
            // none or several.
            var label = Views(card).OfType<Label>().Single(x => x.Text == icon);
            var tap = (TapGestureRecognizer)label.GestureRecognizers.Single();
            // A hidden icon is never tapped, so the returned false also means that nothing ran.
            if (label.IsVisible)
                tap.Command.Execute(tap.CommandParameter);
            return label.IsVisible;
        }

        /// <summary>
        /// Walks the element tree depth first, giving each element before its logical children;
        /// Press, Card and SwipeTap all search this sequence.
        /// </summary>
        private static IEnumerable<Element> Views(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Views));

        /// <summary>
        /// The automatic backup is always written to this fixed name in the app data folder, which
        /// lets tests check for it without reading the list.
        /// </summary>
        private static string AutoBackupPath => Path.Combine(FileSystem.AppDataDirectory, BackupHelper.AutoBackupFileName);

        [Fact]
        public void ABackupMadeFromTheMenuPageIsAnSnbFileAndARowListedWithItsCountsAndSize()
        {
            SignIn();
            AddNote("first", withMedia: true);
            OpenBackupPage();
            // A fresh sign-in lists no backups, so the row checked below can only come from this
            // test.
            Assert.Empty(Listed());

            var backup = CreateBackup();
            // Without a purchase the popup reports no Pro version.
            Assert.False(_option.IsProVersion);

            Assert.Equal(FileSystem.AppDataDirectory, Path.GetDirectoryName(backup.Path));
            Assert.EndsWith(".snb", backup.Path);
            // The stored size must match the file's real length in bytes.
            Assert.Equal(new FileInfo(backup.Path).Length, backup.Size);
            Assert.Equal((1, 1, 0, 0), (backup.NumNotes, backup.NumTags, backup.NumImages, backup.NumAudio));
            Assert.Equal(backup.Name, SqlHelper._sqlConnection.Table<Backup>().Single().Name);
            var card = Card(backup);
            Assert.Equal(backup.Name, card[0]);
            // The label at index 1 is skipped; the five that follow each show an icon glyph with a
            // count, and the last shows the backup's formatted size.
            Assert.Equal(new[] { "\uF1FC 1", "\uE892 1", "\uE413 0", "\uE405 0", "\uE623 " + backup.SizeText }, card.Skip(2));
            Assert.Contains(DialogStandIn.Shown, d => d.Kind == DialogKind.Alert && d.Message == "Backup completed.");
            // A backup made by hand leaves the automatic backup file unwritten.
            Assert.False(File.Exists(AutoBackupPath));
        }

        [Fact]
        public void NotesItemsTagsImagesAndAudioComeBackWhenAListedBackupIsRestoredAfterAWipe()
        {
            SignIn();
            // Buying Pro first makes the popup report Pro, and with media switched on the backup
            // then counts the image and the recording as well.
            BuyPro();
            var note = AddNote("kept", withMedia: true);
            OpenBackupPage();
            var backup = CreateBackup(media: true);
            Assert.True(_option.IsProVersion);
            Assert.Equal((1, 1, 1, 1), (backup.NumNotes, backup.NumTags, backup.NumImages, backup.NumAudio));

            Menu.ShowSettingsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is SettingsPage);
            // The confirmation is queued before the wipe command so its prompt is answered at
            // once.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            AppHost.ViewModel<SettingsViewModel>().RemoveAllContentCommand.Execute(null);
            // Removing all content sends the app back to the PIN page, and the notes table is
            // empty once the PIN is entered again.
            AppHost.WaitFor(() => AppHost.CurrentPage is PinPage);
            PressPin();
            AppHost.WaitFor(() => SqlHelper._sqlConnection.Table<Note>().Count() == 0);
            // The recording file is deleted too, so the restored note can only read its audio back
            // from the backup itself.
            File.Delete(Path.Combine(FileSystem.AppDataDirectory, "memo.wav"));

            // Popping from the page shown after the PIN returns to the backup page, where the
            // backup's row is still listed.
            AppHost.CurrentPage.Navigation.PopAsync();
            AppHost.WaitFor(() => AppHost.CurrentPage is BackupRestorePage);
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            // The row is picked by path, and the restore runs once the queued confirmation answers
            // its prompt; the message that follows reports the four counts.
            SwipeTap(Listed().Single(x => x.Path == backup.Path), "\uF05C");
            AppHost.WaitFor(() => DialogStandIn.Shown.Any(d => d.Message == "We have restored 1 Notes, 1 Tags, 1 Images and 1 audio files"));

            var db = SqlHelper._sqlConnection;
            Assert.Equal("kept", db.Table<Note>().Single().Title);
            Assert.Equal("kept item", db.Table<NoteItem>().Single(x => x.NoteId == note.Id).Text);
            var tag = db.Table<Tags>().Single();
            Assert.Equal("kept tag", tag.Name);
            Assert.Equal(tag.Id, db.Table<NoteTags>().Single(x => x.NoteId == note.Id).TagId);
            Assert.Equal("aW1hZ2U=", db.Table<NoteImage>().Single(x => x.NoteId == note.Id).DataImage);
            // The recording read back holds the same three bytes that AddNote wrote, even though
            // the original file was deleted.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(db.Table<NoteAudio>().Single(x => x.NoteId == note.Id).AudioPath));

            // Restored again, the backup adds nothing, its recording included.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            SwipeTap(Listed().Single(x => x.Path == backup.Path), "\uF05C");
            AppHost.WaitFor(() => DialogStandIn.Shown.Any(d => d.Message == "No data restored for the selected backup."));
            // Only one .wav file remains in the folder, so the second restore wrote no extra
            // recording.
            Assert.Single(Directory.GetFiles(FileSystem.AppDataDirectory, "*.wav"));
        }

        [Fact]
        public void AListedBackupIsSharedAsItsFile()
        {
            SignIn();
            AddNote("shared");
            OpenBackupPage();
            var backup = CreateBackup();

            // A backup made by hand hides the update icon, so SwipeTap returns false and nothing
            // runs, while the share icon is shown and tapped.
            Assert.False(SwipeTap(backup, "\uE627"));
            Assert.True(SwipeTap(backup, "\uE80D"));
            // The single share request must point at the backup's own file.
            Assert.Equal(backup.Path, ((ShareFileRequest)DeviceStandIn.Shares.Single()).File.FullPath);
        }

        [Fact]
        public void ADeletedBackupLosesItsFileRowAndPlaceInTheList()
        {
            SignIn();
            AddNote("deleted");
            OpenBackupPage();
            var backup = CreateBackup();

            // The delete runs only after the queued confirmation, and then removes the file, the
            // table row and the listed entry together.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            SwipeTap(backup, "\uE872");
            Assert.False(File.Exists(backup.Path));
            Assert.Equal(0, SqlHelper._sqlConnection.Table<Backup>().Count());
            Assert.Empty(Listed());
        }

        [Fact]
        public void TheAutomaticBackupRunsFromTheNotesListForProUsersEveryDaysPerBackupDays()
        {
            // The app is started without signing in so a note with media is stored before the
            // notes list first appears.
            var data = AppHost.Start(showHelp: false);
            AddNote("auto", withMedia: true);
            // The notes list first shows on the next start: it settles a pending purchase that the store cancelled
            // right before it decides on the backup.
            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Canceled);
            Settings.PendingPurchase = MyController.ProVersionItem;
            SignIn(data);
            // The pending purchase is cleared once settled, and with no Pro purchase no automatic
            // backup toast is shown.
            AppHost.WaitFor(() => Settings.PendingPurchase == null);
            Assert.DoesNotContain(DialogStandIn.Shown, d => d.Message == "Automatically backing up your notes...");

            BuyPro();
            BackToNotes();
            // Returning to the notes list after buying Pro makes the first automatic backup, seen
            // as the only row in the Backup table.
            AppHost.WaitFor(() => SqlHelper._sqlConnection.Table<Backup>().Count() == 1);
            Assert.Contains(DialogStandIn.Shown, d => d.Kind == DialogKind.Toast && d.Message == "Automatically backing up your notes...");
            var auto = SqlHelper._sqlConnection.Table<Backup>().Single();
            Assert.Equal((BackupHelper.AutoBackupFileName, AutoBackupPath), (auto.Name, auto.Path));
            // The automatic backup includes the image and the recording, so all four counts are 1.
            Assert.Equal((1, 1, 1, 1), (auto.NumNotes, auto.NumTags, auto.NumImages, auto.NumAudio));

            // Not due yet: a purchase token left unacknowledged is acknowledged right before the backup is decided on.
            AddNote("later");
            // A leftover token is cleared on the next sign-in, and because the backup is only
            // moments old no new automatic backup is announced.
            Settings.PurchaseToken = "left";
            SignIn(data);
            AppHost.WaitFor(() => Settings.PurchaseToken == null);
            Assert.DoesNotContain(DialogStandIn.Shown, d => d.Message == "Automatically backing up your notes...");

            // Moving the row's UpdatedAt back by DaysPerBackup days makes the backup due; after
            // the next sign-in it is rewritten in place with both notes, leaving a single row
            // whose NumNotes is 2.
            auto.UpdatedAt = DateTimeOffset.Now.AddDays(-Settings.DaysPerBackup);
            SqlHelper._sqlConnection.Update(auto);
            SignIn(data);
            AppHost.WaitFor(() => SqlHelper._sqlConnection.Table<Backup>().Single().NumNotes == 2);
        }

        [Fact]
        public void TheAutomaticBackupIsUpdatedByHandFromItsListEntry()
        {
            SignIn();
            AddNote("auto");
            BuyPro();
            BackToNotes();
            // Buying Pro and returning to the notes list makes the automatic backup, with the
            // single note counted.
            AppHost.WaitFor(() => SqlHelper._sqlConnection.Table<Backup>().Count() == 1);
            AddNote("later");
            OpenBackupPage();

            // The update icon is shown only for the automatic backup; with the prompt answered,
            // the update rewrites it to count both notes, and its listed size then matches the
            // file's new length.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            Assert.True(SwipeTap(Listed().Single(), "\uE627"));
            AppHost.WaitFor(() => Listed().Single().NumNotes == 2);
            Assert.Equal(new FileInfo(AutoBackupPath).Length, Listed().Single().Size);
        }

        [Fact]
        public void ABackupFileFromThePhoneIsImportedKeptAndListedAndThePickerCacheIsCleaned()
        {
            // The picked file is placed in the first session's data folder, which the second
            // session does not reset.
            var picked = Path.Combine(SignIn(), "picked.snb");
            AddNote("elsewhere");
            OpenBackupPage();
            // A backup of the note is copied out under the picked name before the app starts
            // again.
            File.Copy(CreateBackup().Path, picked);

            // Signing in with no folder begins again without the note, so "elsewhere" can only
            // come back from the imported file.
            SignIn();
            // A file with the same name is put in the external cache first, and the wait below
            // expects the import to remove it.
            var cached = Path.Combine(Android.App.Application.Context.ExternalCacheDir.Path, "picked.snb");
            File.WriteAllText(cached, "copy");
            OpenBackupPage();
            // Choosing "Your phone" in the action sheet makes the import take the next queued file
            // pick.
            DialogStandIn.ActionSheetAnswers.Enqueue("Your phone");
            DeviceStandIn.FilePicks.Enqueue(picked);
            Press("Import backup");

            AppHost.WaitFor(() => Listed().Count == 1 && !File.Exists(cached));
            Assert.Equal("elsewhere", SqlHelper._sqlConnection.Table<Note>().Single().Title);
            // The listed backup is a byte-for-byte copy of the picked file, stored in the app data
            // folder rather than at the picked path.
            Assert.Equal(File.ReadAllBytes(picked), File.ReadAllBytes(Listed().Single().Path));
            Assert.Equal(FileSystem.AppDataDirectory, Path.GetDirectoryName(Listed().Single().Path));
        }

        [Fact]
        public void AnImportedBackupWithNotesButNoItemListRestoresItsNotes()
        {
            var picked = Path.Combine(SignIn(), "old.snb");
            // The hand-written backup holds only a name and one note, with no item list, and the
            // import still restores that note.
            File.WriteAllText(picked, "{\"Name\":\"old.snb\",\"Notes\":[{\"Id\":\"old\",\"Title\":\"old note\"}]}");
            OpenBackupPage();
            DialogStandIn.ActionSheetAnswers.Enqueue("Your phone");
            DeviceStandIn.FilePicks.Enqueue(picked);
            Press("Import backup");

            AppHost.WaitFor(() => Listed().Count == 1);
            Assert.Equal("old note", SqlHelper._sqlConnection.Table<Note>().Single().Title);
        }

        [Fact]
        public void AnInvalidFileFromThePhoneIsRefused()
        {
            // Two files are refused: a .txt file holding empty JSON, and a .snb file whose text is
            // not a backup.
            var text = Path.Combine(SignIn(), "notes.txt");
            var broken = Path.ChangeExtension(text, ".snb");
            OpenBackupPage();
            File.WriteAllText(text, "{}");
            File.WriteAllText(broken, "not a backup");

            foreach (var file in new[] { text, broken })
            {
                // Alerts are counted before each import so every pass waits for exactly one new
                // alert.
                var alerts = DialogStandIn.Shown.Count(d => d.Kind == DialogKind.Alert);
                DialogStandIn.ActionSheetAnswers.Enqueue("Your phone");
                DeviceStandIn.FilePicks.Enqueue(file);
                Press("Import backup");
                AppHost.WaitFor(() => DialogStandIn.Shown.Count(d => d.Kind == DialogKind.Alert) == alerts + 1);
            }
            // The .txt file is refused as not a valid backup file and the .snb file as one that
            // cannot be restored, in that order, and neither leaves a listed entry or a table row.
            Assert.Equal(new[] { "This is not a valid backup file.", "Cannot restore this backup." },
                DialogStandIn.Shown.Where(d => d.Kind == DialogKind.Alert).Select(d => d.Message));
            Assert.Empty(Listed());
            Assert.Equal(0, SqlHelper._sqlConnection.Table<Backup>().Count());
        }

        [Fact]
        public void TheFileManagerFromSettingsListsTheBackupAndDatabaseFilesAndSharesOne()
        {
            SignIn();
            AddNote("managed");
            OpenBackupPage();
            var backup = CreateBackup();

            Menu.ShowSettingsCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is SettingsPage);
            // The file manager is opened from the settings page and lists files through the same
            // Backups property that Listed reads.
            AppHost.ViewModel<SettingsViewModel>().OpenFileManagerCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is FileManagerPage);
            var names = Listed().Select(x => x.Name).ToList();
            // Each entry's name carries its kind in parentheses, so both the database file and the
            // backup appear.
            Assert.Contains("database.db3 (Database)", names);
            Assert.Contains(backup.Name + " (Backup)", names);

            // Sharing goes through the same swipe card helper, found by the glyph in
            // IconLabels.Share.
            SwipeTap(Listed().Single(x => x.Path == backup.Path), IconLabels.Share);
            Assert.Equal(backup.Path, ((ShareFileRequest)DeviceStandIn.Shares.Single()).File.FullPath);
            // A successful share shows no error alert.
            Assert.DoesNotContain(DialogStandIn.Shown, d => d.Kind == DialogKind.Alert && d.Message == "Cannot share this backup");
        }
    }
}
