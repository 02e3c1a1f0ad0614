/*
 * Drives the app's OneDrive features against a local OneDriveServer that serves a temporary
 * folder. Files the app uploads or deletes appear in or vanish from that folder, and files a test
 * writes there are listed as cloud backups. Each test starts the app, signs in at the PIN page,
 * reaches pages through the flyout menu's commands, and waits with AppHost.WaitFor for
 * asynchronous navigation and work. Answers to sign-in prompts, confirm dialogs, action sheets and
 * store purchases are queued on SignInStandIn, DialogStandIn and BillingStandIn before the command
 * that takes them runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using OneDrive.Server;
using Plugin.InAppBilling;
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
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own temporary cloud folder
    /// and server, and Dispose removes them again.
    /// </summary>
    public class OneDriveTests : IDisposable
    {
        /// <summary>
        /// Created by the field initializer, before the constructor body runs, so the server can be
        /// given this folder; the files in it are what the OneDrive page lists.
        /// </summary>
        private readonly string _cloud = Directory.CreateTempSubdirectory("onedrive").FullName;
        private readonly OneDriveServer _server;

        public OneDriveTests()
        {
            _server = new OneDriveServer(_cloud);
            _server.Start();
            // Points SAFENOTES_GRAPH_URL at the local server before any test starts the app;
            // Dispose sets it back to null so it does not outlive the test.
            Environment.SetEnvironmentVariable("SAFENOTES_GRAPH_URL", _server.BaseUrl);
            // Empties accounts and purchases queued by an earlier test, so each test's Enqueue
            // calls line up with its own prompts and store answers.
            SignInStandIn.Reset();
            BillingStandIn.Reset();
            // The app's account from an earlier test is gone with the reset token cache.
            AzureSignIn.Instance.SignOut().Wait();
        }

        public void Dispose()
        {
            // Signs out and clears the variable before the server goes, so the next test starts
            // with no account and no address left over.
            AzureSignIn.Instance.SignOut().Wait();
            Environment.SetEnvironmentVariable("SAFENOTES_GRAPH_URL", null);
            _server.Dispose();
        }

        /// <summary>
        /// Follows MainPage, a NavigationPage, to its RootPage, a FlyoutPage, and takes the view
        /// model bound to its flyout; the casts throw if the page tree has another shape.
        /// </summary>
        private static MenuViewModel Menu => (MenuViewModel)((FlyoutPage)((NavigationPage)Application.Current.MainPage).RootPage).Flyout.BindingContext;

        /// <summary>
        /// Starts the app with help hidden, on a new data folder when data is null or on an earlier
        /// run's folder otherwise, presses the four zero keys and blocks until the notes page
        /// shows.
        /// </summary>
        private static void StartAndSignIn(string data = null)
        {
            AppHost.Start(data, showHelp: false);
            foreach (var key in new[] { "0", "0", "0", "0" })
                AppHost.ViewModel<PinViewModel>().ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }

        /// <summary>
        /// Runs a navigation command and blocks until a page of type T is current, so callers can
        /// read its binding context straight away.
        /// </summary>
        private static T Open<T>(Command command) where T : Page
        {
            command.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is T);
            return (T)AppHost.CurrentPage;
        }

        private static BackupRestoreViewModel BackupPage() => (BackupRestoreViewModel)Open<BackupRestorePage>(Menu.ShowBackupRestoreCommand).BindingContext;

        /// <summary>
        /// Opens the backup page from the menu and then the OneDrive page from its cloud command,
        /// two navigations per call.
        /// </summary>
        private static OnlineFilesViewModel CloudPage() => (OnlineFilesViewModel)Open<OnlineFilesPage>(BackupPage().OpenCloudCommand).BindingContext;

        /// <summary>
        /// Queues one account for the sign-in prompt and runs SignInCommand; waiting for !IsBusy as
        /// well as IsSignedIn means the page's work after sign-in has finished, so callers can read
        /// Items at once.
        /// </summary>
        private static void SignInOnCloudPage(OnlineFilesViewModel cloud)
        {
            SignInStandIn.Accounts.Enqueue("me@example.org");
            cloud.SignInCommand.Execute(null);
            AppHost.WaitFor(() => cloud.IsSignedIn && !cloud.IsBusy);
        }

        /// <summary>A local backup made with the backup page's own popup.</summary>
        private static BackupRestoreViewModel MakeLocalBackup()
        {
            SqlHelper.Save(new Models.Note { Title = "cloud note" });
            var backups = BackupPage();
            // BackupCommand opens a popup, and the backup is made by CreateBackupCommand on the
            // topmost popup in PopupStandIn.Stack.
            backups.BackupCommand.Execute(null);
            ((BackupOptionViewModel)PopupStandIn.Stack.Last().Content.BindingContext).CreateBackupCommand.Execute(null);
            // Backups can still be null when the wait starts, hence the ?.; the wait ends at
            // exactly one backup, which callers take with Single.
            AppHost.WaitFor(() => backups.Backups?.Count == 1);
            return backups;
        }

        private void PutInCloud(string name, string content)
        {
            // Writes straight into the served folder, without going through the app.
            File.WriteAllText(Path.Combine(_cloud, name), content);
            // The pause spaces the files' write times apart, so files written one after another
            // are ordered by time; ListsTheCloudBackupsNewestFirst depends on it.
            Thread.Sleep(30);
        }

        /// <summary>
        /// Matches the exact message of any dialog or toast recorded in DialogStandIn.Shown so far,
        /// of whatever kind.
        /// </summary>
        private static bool Told(string message) => DialogStandIn.Shown.Any(d => d.Message == message);

        /// <summary>
        /// Blocks until the current page's navigation stack is back at its root, so the next menu
        /// command starts from there.
        /// </summary>
        private static void BackToMain() => AppHost.CurrentPage.Navigation.PopToRootAsync().Wait();

        /// <summary>Buys Pro on the Settings page, the store answering with a purchase.</summary>
        private static SettingsViewModel BuyPro()
        {
            // The Purchased answer is queued before ShowRemoveAdsCommand runs, because the command
            // asks the store; the wait ends on the stored Settings flag.
            var settings = (SettingsViewModel)Open<SettingsPage>(Menu.ShowSettingsCommand).BindingContext;
            BillingStandIn.QueuePurchase(PurchaseState.Purchased);
            settings.ShowRemoveAdsCommand.Execute(null);
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            return settings;
        }

        /// <summary>Import → OneDrive on the backup page, then the OneDrive page when it opens.</summary>
        private static OnlineFilesViewModel ImportFromOneDrive(bool opens = true)
        {
            // The action sheet answer is queued first, because ImportBackupCommand shows the sheet
            // and takes the queued choice.
            DialogStandIn.ActionSheetAnswers.Enqueue("OneDrive");
            BackupPage().ImportBackupCommand.Execute(null);
            // With opens false the wait ends at once, and the as cast then gives null when the
            // current page is not the OneDrive page, as when the free version refuses.
            AppHost.WaitFor(() => !opens || AppHost.CurrentPage is OnlineFilesPage);
            return AppHost.CurrentPage.BindingContext as OnlineFilesViewModel;
        }

        private static string BackupWith(string title)
        {
            var backup = new Models.BackupFile { Notes = new List<Models.Note> { new Models.Note { Id = Guid.NewGuid().ToString(), Title = title } } };
            // Serialises a BackupFile holding one note of the given title to JSON, then
            // Base64-encodes its UTF-8 bytes; the import test shows the app accepts this text as a
            // cloud backup.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(backup)));
        }

        [Fact]
        public void SignsInAndOutOnTheOneDrivePageAndOutFromSettings()
        {
            StartAndSignIn();
            var cloud = CloudPage();
            // The toolbar text follows the sign-in state: Sign in while signed out, Sign out while
            // signed in.
            Assert.Equal("Sign in", cloud.ToolbarText);
            SignInOnCloudPage(cloud);
            Assert.Equal("Sign out", cloud.ToolbarText);

            // The same SignInCommand signs out when run while signed in.
            cloud.SignInCommand.Execute(null);
            AppHost.WaitFor(() => !cloud.IsSignedIn && !cloud.IsBusy);
            Assert.Equal("Sign in", cloud.ToolbarText);

            SignInOnCloudPage(cloud);
            var settings = (SettingsViewModel)Open<SettingsPage>(Menu.ShowSettingsCommand).BindingContext;
            // The Settings page sees the account signed in on the OneDrive page, and its sign-out
            // is checked on AzureSignIn.Instance as well as on the page.
            Assert.True(settings.IsSignedIn);
            settings.SignOutOneDriveCommand.Execute(null);
            AppHost.WaitFor(() => !settings.IsSignedIn);
            Assert.False(AzureSignIn.Instance.IsSignedIn);
        }

        [Fact]
        public void ListsTheCloudBackupsNewestFirst()
        {
            PutInCloud("b.snb", "1");
            PutInCloud("c.snb", "2");
            PutInCloud("a.snb", "3");
            StartAndSignIn();
            var cloud = CloudPage();
            SignInOnCloudPage(cloud);
            // Newest first is the reverse of the write order b, c, a, giving a, c, b: neither
            // alphabetical nor the order written.
            Assert.Equal(new[] { "a.snb", "c.snb", "b.snb" }, cloud.Items.Select(x => x.Name));
            Assert.True(cloud.HasItems);
        }

        [Fact]
        public void UploadsABackupFromTheBackupPage()
        {
            StartAndSignIn();
            var backups = MakeLocalBackup();
            var backup = backups.Backups.Single();
            // No account was signed in on the OneDrive page, so the upload asks for one and takes
            // this queued account; the queued true answers the upload's confirm dialog.
            SignInStandIn.Accounts.Enqueue("me@example.org");
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            backups.UploadBackupCommand.Execute(backup);
            AppHost.WaitFor(() => Told(AppResources.File_uploaded_successfully));
            // The cloud copy keeps the local backup's file name and bytes, and the stored Backup
            // row gets the OneDrive file id.
            Assert.Equal(File.ReadAllBytes(backup.Path), File.ReadAllBytes(Path.Combine(_cloud, Path.GetFileName(backup.Path))));
            Assert.NotNull(SqlHelper.GetAll<Models.Backup>().Single().OneDriveFileId);
        }

        [Fact]
        public void UploadsABackupFromTheFileManager()
        {
            StartAndSignIn();
            MakeLocalBackup();
            BackToMain();
            var files = (FileManagerViewModel)Open<FileManagerPage>(((SettingsViewModel)Open<SettingsPage>(Menu.ShowSettingsCommand).BindingContext).OpenFileManagerCommand).BindingContext;
            // The file manager may list other files, so the backup is picked by its .snb
            // extension.
            var backup = files.Backups.Single(x => x.Path.EndsWith(".snb"));
            SignInStandIn.Accounts.Enqueue("me@example.org");
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            files.UploadBackupCommand.Execute(backup);
            AppHost.WaitFor(() => Told(AppResources.File_uploaded_successfully));
            Assert.True(File.Exists(Path.Combine(_cloud, Path.GetFileName(backup.Path))));
        }

        [Fact]
        public void TheAutomaticBackupIsUploadedWhenTheSettingsAskForIt()
        {
            StartAndSignIn();
            SqlHelper.Save(new Models.Note { Title = "note" });
            ((SettingsViewModel)Open<SettingsPage>(Menu.ShowSettingsCommand).BindingContext).EnableAutoBackupUploadToCloud = true;
            BackToMain();
            SignInOnCloudPage(CloudPage());
            BackToMain();
            // Automatic backup is switched on only after the cloud setting is on, an account is
            // signed in and Pro is bought.
            BuyPro().EnableAutoBackup = true;
            // Back on the main page the automatic backup is due, and is uploaded.
            BackToMain();
            // The upload is looked for in the served folder under BackupHelper.AutoBackupFileName.
            var uploaded = Path.Combine(_cloud, BackupHelper.AutoBackupFileName);
            AppHost.WaitFor(() => File.Exists(uploaded));

            // A new process on the same data folder, when the next automatic backup is due: the sign-in library
            // reads its accounts back from its file, and the app takes the account at start. Before that, this run's
            // notes page ends the backup checks it still has queued, which find the backup done today.
            AppHost.WaitFor(() => SqlHelper.GetAll<Models.Backup>().All(x => x.OneDriveFileId != null));
            // The pause gives this run's queued backup checks time to end before the file is
            // removed and the dates are moved back.
            Thread.Sleep(1000);
            File.Delete(uploaded);
            foreach (var auto in SqlHelper.GetAll<Models.Backup>())
            {
                // Moving UpdatedAt back by Settings.DaysPerBackup days makes each backup exactly
                // one period old: with a period of 7 days, a backup made now reads as made 7 days
                // ago, so the next start finds one due.
                auto.UpdatedAt = DateTimeOffset.Now.AddDays(-Settings.DaysPerBackup);
                SqlHelper._sqlConnection.Update(auto);
            }
            // No account is queued after the reset, so being signed in after the restart has to
            // come from the accounts the sign-in library stored.
            SignInStandIn.Reset();
            StartAndSignIn(Android.AndroidStandIn.DataFolder);
            AppHost.WaitFor(() => File.Exists(uploaded));
            Assert.True(((SettingsViewModel)Open<SettingsPage>(Menu.ShowSettingsCommand).BindingContext).IsSignedIn);
        }

        [Fact]
        public void ImportsACloudBackupOnlyInThePaidVersion()
        {
            // The cloud file holds a valid backup, so in the free version only the missing Pro
            // stops the import.
            PutInCloud("notes.snb", BackupWith("from the cloud"));
            StartAndSignIn();
            // opens false because the free version stays on the backup page and shows the PRO
            // message instead of the OneDrive page.
            ImportFromOneDrive(opens: false);
            AppHost.WaitFor(() => Told(AppResources.This_feature_is_available_only_in_the_PRO_version_));
            Assert.IsType<BackupRestorePage>(AppHost.CurrentPage);
            BackToMain();

            BuyPro();
            BackToMain();
            var cloud = ImportFromOneDrive();
            SignInOnCloudPage(cloud);
            // One confirm answer, for the import's question; the only cloud file is the one
            // written above.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            cloud.ImportBackupCommand.Execute(cloud.Items.Single());
            AppHost.WaitFor(() => Told(AppResources.File_imported_correctly_));
            // The note from the cloud backup is now in the local database.
            Assert.Contains(SqlHelper.GetAll<Models.Note>(), x => x.Title == "from the cloud");
        }

        [Fact]
        public void DeletesACloudBackup()
        {
            PutInCloud("old.snb", "1");
            StartAndSignIn();
            var cloud = CloudPage();
            SignInOnCloudPage(cloud);
            // The queued true answers the delete confirmation.
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            cloud.DeleteBackupCommand.Execute(cloud.Items.Single());
            AppHost.WaitFor(() => Told(AppResources.File_deleted_));
            // The list drops the row after the toast.
            AppHost.WaitFor(() => !cloud.HasItems);
            // The served folder is empty, so the file was removed on the server and not only
            // dropped from the list.
            Assert.Empty(Directory.GetFiles(_cloud));
        }

        [Fact]
        public void AClosedSignInPromptLeavesTheAppSignedOut()
        {
            StartAndSignIn();
            var cloud = CloudPage();
            // A null account makes the sign-in prompt end with no account, as when it is closed.
            SignInStandIn.Accounts.Enqueue(null);
            cloud.SignInCommand.Execute(null);
            // IsSignedIn never changes here, so the wait ends on the queued null being taken and
            // the page no longer busy.
            AppHost.WaitFor(() => !SignInStandIn.Accounts.Any() && !cloud.IsBusy);
            Assert.False(cloud.IsSignedIn);
            Assert.Equal("Sign in", cloud.ToolbarText);
        }

        [Fact]
        public void AnUploadWhileSignedOutAsksToSignInAndIsToldWhenNobodyDoes()
        {
            StartAndSignIn();
            var backups = MakeLocalBackup();
            // The null account ends the sign-in the upload asks for, and the queued true answers
            // its confirm dialog.
            SignInStandIn.Accounts.Enqueue(null);
            DialogStandIn.ConfirmAnswers.Enqueue(true);
            backups.UploadBackupCommand.Execute(backups.Backups.Single());
            AppHost.WaitFor(() => Told(AppResources.Cannot_upload_the_file__Try_later));
            // Nothing reached the served folder.
            Assert.Empty(Directory.GetFiles(_cloud));
        }

        [Fact]
        public void AFileThatIsNotABackupIsNotImported()
        {
            // One file holds a real backup but has a .txt name, the other has an .snb name but no
            // backup in it, and neither import may add a note.
            PutInCloud("notes.txt", BackupWith("text"));
            PutInCloud("broken.snb", "not a backup");
            StartAndSignIn();
            BuyPro();
            BackToMain();
            var cloud = ImportFromOneDrive();
            SignInOnCloudPage(cloud);
            foreach (var item in cloud.Items.ToList())
            {
                // Each import gets its own confirm answer, queued just before the command that
                // asks for it.
                DialogStandIn.ConfirmAnswers.Enqueue(true);
                cloud.ImportBackupCommand.Execute(item);
            }
            // Exactly two failure messages, one for each file.
            AppHost.WaitFor(() => DialogStandIn.Shown.Count(d => d.Message == AppResources.Cannot_import_the_file_) == 2);
            Assert.Empty(SqlHelper.GetAll<Models.Note>());
        }
    }
}
