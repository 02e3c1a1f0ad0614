/*
 * Loads and shows the list of backups for the backup and restore page, from local storage or from
 * cloud storage. Page_Appearing sets the location picker once per page instance. Page_Loaded can
 * run on every load: it checks for running operations, picks local or cloud from
 * Global.Instance.BackupLocations and the platform, and calls SetupLocalBackupMode or
 * SetupCloudBackupMode, both of which end in GetBackups. The cloud path records in
 * showBackupFailed and in Global whether the cloud was reachable, and Page_Loaded reads that flag
 * afterwards to decide on failure alerts. Errors on the cloud path reach Page_Loaded's handlers,
 * while the local path reports its own errors.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

using SafeNotes.Models;
using SafeNotes.Services;
using SafeNotes.Utils;
using Microsoft.Graph;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupRestorePage : BasePage
    {
        /// <summary>
        /// Set by the first Page_Appearing, so that later appearances skip setting the location
        /// picker again.
        /// </summary>
        bool hasLaunched;
        #region constructor
        public BackupRestorePage()
        {
            InitializeComponent();
        }
        #endregion

        #region private 
        /// <summary>
        /// True after a cloud load failed to confirm access; while it holds, Page_Loaded adds
        /// failure text to its alerts.
        /// </summary>
        bool showBackupFailed = false;
        bool hasCheckedCanAccessCloud = false;
        /// <summary>
        /// doLoginIfNeeded is passed to HasAccessToCloudStorage; Page_Loaded passes false at app
        /// launch and on platforms other than desktop or mobile, and true only for desktop or
        /// mobile outside launch mode.
        /// </summary>
        async Task SetupCloudBackupMode(bool doLoginIfNeeded)
        {
            AppCenterLog(Constants.break_cloud_locations);

            bool canAccessCloud = await Backup.Instance.HasAccessToCloudStorage(doLoginIfNeeded);
            var hasCloudToken = VALLAZOSecureStorage.Instance.HasCloudToken;

            // The cloud counts as reachable only with both access and a stored token; for example,
            // access true with no token counts as unreachable and skips GetBackups.
            hasCheckedCanAccessCloud = canAccessCloud && hasCloudToken;
            Global.Instance.HasCheckedCanAccessCloud = hasCheckedCanAccessCloud;

            if (hasCheckedCanAccessCloud)
            {   
                // A later load that reaches the cloud clears a failure shown earlier.
                showBackupFailed = false;
                await GetBackups();
            }
            else
            { 
                LoadingLabelText = "Not connected";
                showBackupFailed = true;
            }
            
        }
        /// <summary>
        /// Unlike the cloud path, failures here are caught and shown in an alert, so Page_Loaded
        /// still goes on to mark the page as loaded.
        /// </summary>
        async Task SetupLocalBackupMode()
        {
            AppCenterLog(Constants.break_local_locations);

            try
            {
                await GetBackups();
                
            } 
            catch (Exception err)
            {
                Crashes.TrackError(err);
                await UserDialogs.Instance.AlertAsync("Error while trying to retrieve backups. Error is " + err.Message);
            }
        }

        /// <summary>
        /// The factory runs for each displayed item, so each row gets its own seven labels, stacked
        /// vertically and bound to that item's name, update time, counts and size text.
        /// </summary>
        DataTemplate CreateBackupItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Name", BindingMode.TwoWay);

                var updatedLabel = new Label();
                updatedLabel.SetBinding(Label.TextProperty, "UpdatedAtLocalTime");

                var notesLabel = new Label();
                notesLabel.SetBinding(Label.TextProperty, "NumNotes", BindingMode.TwoWay);

                var tagsLabel = new Label();
                tagsLabel.SetBinding(Label.TextProperty, "NumTags", BindingMode.TwoWay);

                var imagesLabel = new Label();
                imagesLabel.SetBinding(Label.TextProperty, "NumImages", BindingMode.TwoWay);

                var audioLabel = new Label();
                audioLabel.SetBinding(Label.TextProperty, "NumAudio", BindingMode.TwoWay);

                var sizeLabel = new Label();
                sizeLabel.SetBinding(Label.TextProperty, "SizeText");

                return new StackLayout
                {
                    Children =
                    {
                        nameLabel,
                        updatedLabel,
                        notesLabel,
                        tagsLabel,
                        imagesLabel,
                        audioLabel,
                        sizeLabel
                    }
                };
            });
        }
        #endregion

        #region events
        /// <summary>
        /// The mode is set before MoveToNextSeparateModeStep is called, so the next step runs with
        /// separate mode already in place.
        /// </summary>
        public void DoneButton_Clicked(object sender, EventArgs e)
        {
            AppCenterLog(Constants.break_cancel_backup);
            //separate mode
            Global.Instance.BackupRestoreMode = BackupRestoreModeOptions.SeparateMode;
            MoveToNextSeparateModeStep();
        }

        private async Task Page_Appearing(object sender, EventArgs e)
        {
            if (hasLaunched)
            {
                return;
            }
            AppCenterLog(Constants.break_backup_restore_from_navigation);
            hasLaunched = true;

            if (App.IsDesktopOrMobileApp)
            {
                //backup locations
                var backupsLocationsIndex = 0;
                // LocalThenCloud selects the first picker entry and every other setting selects
                // the second; Page_Loaded sets this index again from its own rules.
                bool cloudFirst = Global.Instance.BackupLocations == BackupLocationType.LocalThenCloud;
                if (cloudFirst)
                {
                    backupsLocationsIndex = 0;
                }
                else
                {
                    backupsLocationsIndex = 1;
                }
                BackupLocationCombobox.SelectedIndex = backupsLocationsIndex;
            }
            
        }

        int syncCount = 0;
        /// <summary>
        /// Being async void, this handler catches its exceptions in its own handlers below, since
        /// no caller awaits it.
        /// </summary>
        public async void Page_Loaded(object sender, EventArgs e)
        {
            // The counter is never reset in this page, so it counts every load of this page
            // instance.
            syncCount++;
            try
            {
                AppCenterLog(Constants.break_auto_backup_restore_page_appearing);

                // Loading backups while another operation runs is refused, and the current list is
                // left as it is.
                if (App.Operations.InProgress)
                {
                    await UserDialogs.Instance.AlertAsync("One or more operations is ongoing.\n\n" +
                        "Please cancel " + Global.Instance.OperationProcessing + " first!");

                    return;
                }

                if (LoadingLabelText == null)
                {
                    LoadingLabelText = "Loading backups";
                }

                // From the fifteenth load onward, every load rebuilds the export sync service; for
                // example, loads 1 to 14 skip it and loads 15, 16 and later run it.
                var outOfRange = syncCount >= 15;
                if (outOfRange)
                {
                    Global.Instance.ExportSyncService.Rebuild();
                }

                var mode = Global.Instance.BackupRestoreMode == BackupRestoreModeOptions.LaunchAppMode;
                if (mode)
                {
                    // At app launch a LocalThenCloud setting is changed to CloudThenLocal in
                    // Global, which sends the branch below to the cloud, and the change remains in
                    // Global after this page.
                    if (Global.Instance.BackupLocations == BackupLocationType.LocalThenCloud)
                    {
                        Global.Instance.BackupLocations = BackupLocationType.CloudThenLocal;
                    }
                }

                // The list is emptied first so that entries from an earlier load do not mix with
                // the new ones.
                Backups.Clear();
                await Task.Delay(1000);

                if (App.IsDesktopOrMobileApp)
                {
                    // Picker index 0 means local and 1 means cloud; LocalAndCloudSynced is treated
                    // as local here.
                    if (Global.Instance.BackupLocations == BackupLocationType.LocalThenCloud ||
                        Global.Instance.BackupLocations == BackupLocationType.LocalAndCloudSynced)
                    {
                        BackupLocationCombobox.SelectedIndex = 0;

                        await SetupLocalBackupMode();
                    }
                    else
                    {
                        BackupLocationCombobox.SelectedIndex = 1;

                        // Sign-in prompts are allowed only outside launch mode.
                        var mode2 = Global.Instance.BackupRestoreMode == BackupRestoreModeOptions.LaunchAppMode;
                        if (mode2)
                        {
                            await SetupCloudBackupMode(false);
                        }
                        else
                        {
                            await SetupCloudBackupMode(true);
                        }
                    }
                }
                else
                {
                    // Other platforms always use the cloud and never prompt for sign-in.
                    BackupLocationCombobox.SelectedIndex = 1;

                    await SetupCloudBackupMode(false);
                }

                this.IsLoading = false;
                LoadingLabelText = "Loaded backups";

                // Only launch mode alerts about a failed cloud check here; in other modes the flag
                // only changes the text of the error alert below.
                if (showBackupFailed && Global.Instance.BackupRestoreMode == BackupRestoreModeOptions.LaunchAppMode)
                {
                    var title = "Backups";
                    var message = "There are no backups.";

                    await UserDialogs.Instance.AlertAsync(message + "Backup failed...", title);
                }

                if (App.IsDesktopOrMobileApp)
                {
                    SetTextToAppTitleOrCloudBackupDir();
                }
            }
            catch (OutOfMemoryException memEx)
            {
                Crashes.TrackError(memEx);

                OnOutOfMemoryException(memEx);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                this.IsLoading = false;
                LoadingLabelText = "Error while loading/retrieving backups";

                await Task.Delay(1000);

                var title = "Backups";
                var message = "Error while fetching backups." + Environment.NewLine;
                // The server's limit message is matched by substring to choose the reason text, so
                // any other message reads General Error.
                if (ex.Message.Contains("Limit for accessing this"))
                {
                    message += "Retrieval Limit Reached";
                }
                else
                {
                    message += "General Error";
                }
                message += " caused by server.";
                if (showBackupFailed)
                {
                    message += "Backup Failed...";
                }

                await UserDialogs.Instance.AlertAsync(message, title);
            }
        }
        /// <summary>
        /// Labels the button Restore when data already exists and Open otherwise, then for
        /// non-trial users adds a free tier entry, prefixed with the local time, to the operations
        /// list.
        /// </summary>
        async void SetupOpenbutton()
        {
            var hasData = Global.Instance.HasData;

            OpenButton.Text = "Open";
            if (hasData)
            {
                OpenButton.Text = "Restore";
            }

            if (!Global.Instance.IsTrial)
            {
                var freeTierDisplayText = $"Free Tier: {Global.Instance.FreeTierDisplayText}";
                await App.Operations.Add(Global.GetLocalTimeNow() + " " + freeTierDisplayText, VerbosityLevel.Minimal);
            }
        }
        #endregion
    }
}
