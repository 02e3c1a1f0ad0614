/*
 * Runs the backup page. It lists backup files and lets the user create, share, upload, regenerate,
 * restore, import and delete them through bound commands. RefreshList merges the Backup rows
 * stored in the database with any .snb files in the app data folder or its .config subfolder that
 * no row already names. Every command's can-execute check reads IsBusy, which each action sets
 * while it runs. Restoring a listed file and importing a picked file both end in RestoreData.
 * RestoreData parses a JSON or Base64-wrapped JSON backup, inserts only records whose Id is not
 * already stored, and flags notes and tags for reload.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using PCLExt.FileStorage;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System.IO;
using SafeNotes.Views;
using System.Text;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Rg.Plugins.Popup.Services;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views.Popups;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Path = System.IO.Path;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// Tells the Xamarin linker to keep every member, because the page reaches these properties and
    /// commands only through data binding.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    class BackupRestoreViewModel : BaseViewModel
    {

        #region Properties

        /// <summary>
        /// Backing store for Backups. RefreshList sets it to null and then to a new collection,
        /// while DeleteBackup and RestoreData change the current collection in place.
        /// </summary>
        ObservableRangeCollection<Backup> backups { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when a different collection is assigned. In-place adds and
        /// removes reach the view through the collection's own change events instead.
        /// </summary>
        public ObservableRangeCollection<Backup> Backups
        {
            get { return backups; }
            set
            {
                if (Equals(backups, value))
                {
                    return;
                }
                backups = value;
                OnPropertyChanged(nameof(Backups));
            }
        }

        private bool hasItems { get; set; }
        /// <summary>
        /// Drives the empty-list state. RefreshList, DeleteBackup and RestoreData recompute it from
        /// Backups.Any() after each change to the list.
        /// </summary>
        public bool HasItems
        {
            get 
            
            { return hasItems; }
            set
            {
                if (hasItems == value)
                {
                    return;
                }
                hasItems = value;
                OnPropertyChanged(nameof(HasItems));
            }
        }

        /// <summary>
        /// Every command property below follows the same pattern: it is assigned once in the
        /// constructor and raises PropertyChanged only when the instance changes.
        /// </summary>
        private Command backupCommand { get; set; }
        public Command BackupCommand
        {
            get { return backupCommand; }
            set
            {
                if (Equals(backupCommand, value))
                {
                    return;
                }
                backupCommand = value;
                OnPropertyChanged(nameof(BackupCommand));
            }
        }

        private Command importBackupCommand { get; set; }
        public Command ImportBackupCommand
        {
            get { return importBackupCommand; }
            set
            {
                if (Equals(importBackupCommand, value))
                {
                    return;
                }
                importBackupCommand = value;
                OnPropertyChanged(nameof(ImportBackupCommand));
            }
        }

        private Command deleteBackupCommand { get; set; }
        public Command DeleteBackupCommand
        {
            get { return deleteBackupCommand; }
            set
            {
                if (Equals(deleteBackupCommand, value))
                {
                    return;
                }
                deleteBackupCommand = value;
                OnPropertyChanged(nameof(DeleteBackupCommand));
            }
        }

        private Command restoreBackupCommand { get; set; }
        public Command RestoreBackupCommand
        {
            get { return restoreBackupCommand; }
            set
            {
                if (Equals(restoreBackupCommand, value))
                {
                    return;
                }
                restoreBackupCommand = value;
                OnPropertyChanged(nameof(RestoreBackupCommand));
            }
        }

        private Command shareBackupCommand { get; set; }
        public Command ShareBackupCommand
        {
            get { return shareBackupCommand; }
            set
            {
                if (Equals(shareBackupCommand, value))
                {
                    return;
                }
                shareBackupCommand = value;
                OnPropertyChanged(nameof(ShareBackupCommand));
            }
        }

        private Command uploadBackupCommand { get; set; }
        public Command UploadBackupCommand
        {
            get { return uploadBackupCommand; }
            set
            {
                if (Equals(uploadBackupCommand, value))
                {
                    return;
                }
                uploadBackupCommand = value;
                OnPropertyChanged(nameof(UploadBackupCommand));
            }
        }

        private Command syncBackupCommand { get; set; }
        public Command SyncBackupCommand
        {
            get { return syncBackupCommand; }
            set
            {
                if (Equals(syncBackupCommand, value))
                {
                    return;
                }
                syncBackupCommand = value;
                OnPropertyChanged(nameof(SyncBackupCommand));
            }
        }

        private Command openCloudCommand { get; set; }
        public Command OpenCloudCommand
        {
            get => openCloudCommand;
            set
            {
                if (openCloudCommand == value)
                {
                    return;
                }

                openCloudCommand = value;
                OnPropertyChanged(nameof(OpenCloudCommand));
            }
        }

        #endregion

        #region initializator

        /// <summary>
        /// Backup, ImportBackup and OpenCloud take no parameter. The other commands receive the
        /// swiped list item as an object, and each handler ignores anything that is not a Backup.
        /// The can-execute lambdas read IsBusy only when evaluated, so button state changes only
        /// when ChangeCanExecute is raised.
        /// </summary>
        public BackupRestoreViewModel()
        {
            BackupCommand = new Command(async () => await Backup(), () => !IsBusy);
            ImportBackupCommand = new Command(async () => await ImportBackup(), () => !IsBusy);
            DeleteBackupCommand = new Command(async (p) => await DeleteBackup(p), (p) => !IsBusy);
            RestoreBackupCommand = new Command(async (p) => await RestoreBackup(p), (p) => !IsBusy);
            ShareBackupCommand = new Command(async (p) => await ShareBackup(p), (p) => !IsBusy);
            SyncBackupCommand = new Command(async (p) => await SyncBackup(p), (p) => !IsBusy);
            UploadBackupCommand = new Command(async (p) => await UploadBackup(p), (p) => !IsBusy);
            OpenCloudCommand = new Command(async () => await OpenCloud(), () => !IsBusy);

            Utils.SetNavigationBarColor();
        }
        #endregion


        /// <summary>
        /// After the base reset, re-evaluates the can-execute state of all eight commands so the
        /// buttons reflect the current IsBusy value.
        /// </summary>
        public override void OnResetProperty()
        {
            base.OnResetProperty();

            BackupCommand.ChangeCanExecute();
            OpenCloudCommand.ChangeCanExecute();
            UploadBackupCommand.ChangeCanExecute();
            ImportBackupCommand.ChangeCanExecute();
            DeleteBackupCommand.ChangeCanExecute();
            RestoreBackupCommand.ChangeCanExecute();
            ShareBackupCommand.ChangeCanExecute();
            SyncBackupCommand.ChangeCanExecute();
        }

        #region Page lifecycle events

        /// <summary>
        /// Reloads the list every time the page appears. The Backup popup's Disappearing handler
        /// also calls this after a completed backup.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            RefreshList();
        }

        #endregion

        #region Page Action methods

        /// <summary>
        /// Opens the platform share sheet for the backup file, with text/plain as its content type.
        /// The swipe is reset only when sharing returns normally. Any exception shows a fixed alert
        /// instead.
        /// </summary>
        private async Task ShareBackup(object o)
        {
            IsBusy = true;

            if (o is Backup myBackup)
            {
                try
                {
                    var view = ((BackupRestorePage) Page).GetBackupList();
                    var request = new ShareFileRequest("Share PDF", new ShareFile(myBackup.Path, "text/plain"));

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ViewHelpers.GetAbsoluteBounds(view);
                        // On iOS the share sheet is anchored to a 1×1 rectangle at the top-left
                        // corner; the view's bounds are computed but not used.
                        request.PresentationSourceBounds = new System.Drawing.Rectangle(0, 0, 1, 1);
                    }

                    // Awaits the share sheet, so the swipe reset and the IsBusy reset both happen
                    // after the user closes it.
                    await Share.RequestAsync(request);
                    ((BackupRestorePage)Page)?.ResetSwipe();
                }
                catch (Exception)
                {
                    UserDialogs.Instance.Alert("Cannot share this backup");
                }

            }

            IsBusy = false;
        }

        /// <summary>
        /// Only checks that the item is a Backup and does not pass it on. After confirmation it
        /// regenerates the automatic backup with images and audio, overwriting the existing
        /// auto-backup file.
        /// </summary>
        private async Task SyncBackup(object o)
        {
            IsBusy = true;

            if (o is Backup myBackup)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_manually_update_this_backup_, AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Automatically_backing_up_your_notes___);
                    await BackupHelper.CreateAutoBackup(shouldOverwriteAutobackupfile: true, shouldBackupImages: true, shouldBackupAudio: true);
                    UserDialogs.Instance.HideLoading();
                    // Re-reads the list so the regenerated file's size and date are shown.
                    RefreshList();
                    ((BackupRestorePage)Page)?.ResetSwipe();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Uploads the chosen backup to OneDrive after confirmation, and shows a loading overlay
        /// until the upload finishes or fails.
        /// </summary>
        private async Task UploadBackup(object o)
        {
            IsBusy = true;
            if (o is Backup item)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_upload_this_backup_on_your_OneDrive_account_, AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Uploading_backup_file_on_OneDrive___);
                    try
                    {
                        // Raised for the duration of the upload and cleared in the finally block,
                        // so it is reset even when the upload throws.
                        MyController.ControlledMinimization = true;
                        // A null result counts as a failure. It is tracked and reported with a
                        // different message from the exception path.
                        if (await AzureSignIn.UploadLargeBackupFile(item) != null)
                        {
                            await UserDialogs.Instance.AlertAsync(AppResources.File_uploaded_successfully);
                        }
                        else
                        {
                            Analytics.TrackEvent("UploadBackup issue: item is null");
                            await UserDialogs.Instance.AlertAsync(AppResources.Cannot_upload_the_file__Try_later);
                        }
                    }
                    catch (Exception ex)
                    {
                        Analytics.TrackEvent("UploadBackup error: " + ex.Message);
                        await UserDialogs.Instance.AlertAsync(AppResources.Impossible_to_upload_the_file__Try_again_);
                    }
                    finally
                    {
                        MyController.ControlledMinimization = false;
                    }
                    ((BackupRestorePage)Page)?.ResetSwipe();
                    // Runs after the finally block, on both the success and the failure path, so
                    // the loading overlay is always dismissed once the user has confirmed.
                    UserDialogs.Instance.HideLoading();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Builds the list from database rows sorted by Order and then CreatedAt, both descending.
        /// Files that no row names are appended after the sorted rows, in directory order.
        /// </summary>
        private void RefreshList()
        {
            // For example, rows with Order 2, 1 and 1 list the Order 2 row first, then the two
            // Order 1 rows with the newest CreatedAt first.
            var items = SqlHelper.GetAll<Backup>()?.OrderByDescending(x => x.Order).ThenByDescending(x => x.CreatedAt).ToList();

            Backups = null;

            var dirInfo = new DirectoryInfo(FileSystem.AppDataDirectory);

            // Scans the app data folder itself, then only its direct subfolders named exactly
            // .config. Deeper folders are not searched.
            AddFilesFrom(items, dirInfo);

            var subDirectories = dirInfo.GetDirectories();

            foreach (var subDirectory in subDirectories.Where(x => x.Name == ".config"))
            {
                AddFilesFrom(items, subDirectory);
            }
            
            // Falls back to an empty list when no rows could be read, so Backups is never left
            // null after a refresh.
            Backups = new ObservableRangeCollection<Backup>((items ?? new List<Backup>()));

            HasItems = Backups.Any();
        }

        /// <summary>
        /// Adds in-memory entries, not saved to the database, for .snb files whose name matches no
        /// entry's file name. Matching uses the file name only, and entries added from the root
        /// folder count too. For example, if the database holds a.snb and the folder has a.snb and
        /// b.snb, one entry named RESTORE_b.snb is added. The extension test is case-sensitive, so
        /// x.SNB is not picked up.
        /// </summary>
        void AddFilesFrom(List<Backup> backups, DirectoryInfo directory)
        {
            var paths = backups.Select(x => Path.GetFileName(x.Path));
            var files = directory.GetFiles().Where(f => f.Extension == ".snb" && !paths.Contains(f.Name));

            foreach (var item in files)
            {
                backups.Add(new Backup
                {
                    Name = "RESTORE_" + item.Name,
                    Path = item.FullName,
                    Size = item.Length,
                    CreatedAt = item.CreationTime
                });
            }
        }

        /// <summary>
        /// Reads the whole backup file into memory and restores it. No internal copy is saved,
        /// because the file is already stored. RestoreData reports its own failures, so this catch
        /// mainly handles errors while reading the file.
        /// </summary>
        private async Task RestoreBackup(object o)
        {
            IsBusy = true;

            if (o is Backup myBackup)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_restore_this_backup_, AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    try
                    {
                        var bytes = File.ReadAllBytes(myBackup.Path);

                        await RestoreData(bytes, saveToInternalBackup: false);
                        ((BackupRestorePage)Page)?.ResetSwipe();
                    }
                    catch (Exception ex)
                    {
                        Analytics.TrackEvent("RestoreBackup error: " + ex.Message);
                        UserDialogs.Instance.Alert(AppResources.Cannot_restore_this_file);
                    }
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Deletes in three steps after confirmation: the file on disk, then the database row, then
        /// the list entry. Removing the entry updates the view without a full RefreshList.
        /// </summary>
        private async Task DeleteBackup(object o)
        {
            IsBusy = true;
            if (o is Backup item)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_delete_this_backup_, AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    File.Delete(item.Path);

                    SqlHelper.Delete(item);

                    Backups.Remove(item);

                    HasItems = Backups.Any();
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Opens the backup options popup. IsBusy is cleared as soon as the popup has been pushed,
        /// not when it closes.
        /// </summary>
        private async Task Backup()
        {
            IsBusy = true;
            var viewModel = new BackupOptionViewModel();
            var view = new BackupOptionView(viewModel);
            var page = new MyPopupPage(view);
            // Completion is learned only when the popup disappears, from the popup view model's
            // BackupCompleted flag. A completed backup reloads the list through OnAppearing and
            // then shows an alert.
            page.Disappearing += (sender, e) => {

                if (viewModel.BackupCompleted)
                {
                    OnAppearing();
                    UserDialogs.Instance.Alert(AppResources.Backup_completed_);
                }
            };
            await PopupNavigation.Instance.PushAsync(page, true);

            IsBusy = false;
        }

        async Task ImportBackup()
        {
            IsBusy = true;

            // The two option labels are literal strings, and the chosen action is matched against
            // them by text.
            var importFromPhone = "Your phone";
            var importFromOneDrive = "OneDrive";
            var options = new List<string>() { importFromPhone, importFromOneDrive };

            string action;
            var destructive = AppResources.Delete;

            // The argument order differs by platform. On Android, the cancel text is empty and the
            // Cancel label is passed as the destructive button. Elsewhere, Cancel is the cancel
            // button and Delete is the destructive one.
            if(Device.RuntimePlatform == Device.Android)
            {
                action = await UserDialogs.Instance.ActionSheetAsync(AppResources.Import_your_backup_from_, "", AppResources.Cancel, cancelToken: App.CancellationSource.Token, buttons: options.ToArray());
            }
            else
            {
                action = await UserDialogs.Instance.ActionSheetAsync(AppResources.Import_your_backup_from_, AppResources.Cancel, destructive, cancelToken: App.CancellationSource.Token, buttons: options.ToArray());

            }




            // Covers both layouts: the Cancel label or an empty string ends the import without
            // further action.
            if (action.Equals(AppResources.Cancel) || action.Equals(""))
            {
                IsBusy = false;
                return;
            }

                
            
            if(action.Equals(importFromOneDrive))
            {
                // OneDrive import opens the online files page only for buyers of the no-ads
                // product or in debug mode. Other users get an alert, and IsBusy is reset at the
                // end of the method.
                if (Settings.HasBoughtNoAdsInAppProduct || MyController.IsDebug)
                {
                    await PushAsync(PageFactory.GetOnlineFilesPage());
                    IsBusy = false;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.This_feature_is_available_only_in_the_PRO_version_);
                }
            }
            else if(action.Equals(importFromPhone))
            {

                try
                {
                    MyController.ControlledMinimization = true;

                    // Opens the system file picker with default options. A null result means the
                    // user cancelled.
                    var file = await FilePicker.PickAsync(null);
                    if (file == null)
                    {
                        IsBusy = false;
                        return;
                    }

                    // A case-sensitive substring test on the file name. For example, notes.snb.txt
                    // passes but NOTES.SNB is rejected.
                    if (!file.FileName.Contains(".snb"))
                    {
                        await Task.Delay(100);
                        UserDialogs.Instance.Alert(AppResources.This_is_not_a_valid_backup_file_);
                        IsBusy = false;
                        return;
                        
                       
                    }

                    // The using declaration disposes the stream when the try block ends.
                    using var stream = await file.OpenReadAsync();

                    var bytes = Utils.StreamToBytes(stream);


                    // Passing true also copies the imported bytes into app data and registers them
                    // as a Backup row.
                    await RestoreData(bytes, saveToInternalBackup: true);

                }
                catch (Exception)
                {
                    await Task.Delay(100);
                    UserDialogs.Instance.Alert(AppResources.Cannot_restore_this_file);
                }
                finally
                {
                    MyController.ControlledMinimization = false;
                    // Runs on every path through the try block, including the early returns for a
                    // cancelled pick or an invalid file name.
                    Utils.CleanCache();
                }

            }
           

            IsBusy = false;
        }

        /// <summary>
        /// Opens the online files page directly.
        /// </summary>
        private async Task OpenCloud()
        {
            IsBusy = true;

            await PushAsync(PageFactory.GetOnlineFilesPage());

            IsBusy = false;
        }


        /// <summary>
        /// Returns true when the backup parses to an object, after inserting its new records.
        /// Returns false when it parses to null or when any step throws; the catch block handles a
        /// throw by rolling back and alerting.
        /// </summary>
        private async Task<bool> RestoreData(byte[] bytes, bool saveToInternalBackup)
        {
            int numNotes = 0, numTags = 0, numImages = 0, numAudio = 0;

            try
            {
                // If the decoded text contains no "{", it is treated as Base64 and decoded once
                // more before JSON parsing. A plain JSON backup is used as is.
                var data = Encoding.UTF8.GetString(bytes);

                if (!data.Contains("{"))
                {
                    data = Utils.Base64Decode(data);
                }

                var obj = JsonConvert.DeserializeObject<BackupFile>(data);

                if (obj != null)
                {
                   	// Snapshots of the stored rows are read before the transaction starts. Each
                   	// incoming record is skipped when its Id appears in the matching snapshot.
                   	var existingNotes = SqlHelper.GetAll<Note>();
                    var existingNoteItems = SqlHelper.GetAll<NoteItem>();
                    var existingTags = SqlHelper.GetAll<Tags>();
                    var existingNoteImages = SqlHelper.GetAll<NoteImage>();
                    var existingNoteAudio = SqlHelper.GetAll<NoteAudio>();


                    // One transaction covers notes, note items, tags, note-tag links and images,
                    // and is committed below.
                    SqlHelper._sqlConnection.BeginTransaction();

                    if (obj.Notes != null)
                    {
                        foreach (var mNote in obj.Notes)
                        {
                            if (existingNotes.Exists(x => x.Id == mNote.Id))
                                continue;

                            SqlHelper.Save(mNote, existingNotes, false);

                            numNotes++;
                        }
                        
                        // Runs only when Notes is not null; a file with notes but no NoteItems
                        // list restores its notes without items.
                        foreach (var mNoteItem in obj.NoteItems ?? new List<NoteItem>())
                        {
                            if (existingNoteItems.Exists(x => x.Id == mNoteItem.Id))
                                continue;

                            SqlHelper.Save(mNoteItem, existingNoteItems, false);               
                        }
                    }

                    if (obj.Tags != null)
                    {
                        foreach (var mTag in obj.Tags)
                        {
                            if (existingTags.Exists(x => x.Id == mTag.Id))
                                continue;

                            SqlHelper.Save(mTag, existingTags, false);

                            numTags++;
                        }

                    }

                    // Note-tag links are saved without any Id check and are not counted in the
                    // summary.
                    if (obj.NoteTags != null)
                    {
                        foreach (var item in obj.NoteTags)
                        {
                            SqlHelper.Save(item, false);
                        }

                    }


                    if (obj.NoteImages != null)
                    {
                        foreach (var mImage in obj.NoteImages)
                        {
                            if (existingNoteImages.Exists(x => x.Id == mImage.Id))
                                continue;

                            SqlHelper.Save(mImage, false);
                            numImages++;
                        }
                    }

                    // Audio is handled after the commit, so its files and rows are written outside
                    // the transaction.
                    SqlHelper._sqlConnection.Commit();

                    if (obj.NoteAudio != null)
                    {
                        foreach (var item in obj.NoteAudio)
                        {
                            // An audio entry without data, or whose Id already exists, is skipped
                            // entirely, with no file written, no row saved and nothing counted.
                            if (item.AudioData != null && !existingNoteAudio.Exists(x => x.Id == item.Id))
                            {
                                // Names the file after the current tick count, so a count of 12345
                                // gives 12345.wav. The loop draws a new count while that name
                                // already exists.
                                var myFile = Path.Combine(FileSystem.AppDataDirectory, $"{DateTime.Now.Ticks}.wav");

                                while (File.Exists(myFile))
                                {
                                    myFile = Path.Combine(FileSystem.AppDataDirectory, $"{DateTime.Now.Ticks}.wav");
                                }

                                File.WriteAllBytes(myFile, item.AudioData);

                                // The new row stores the path of the written file instead of the
                                // audio bytes. The Id and NoteId from the backup keep the link to
                                // the restored note.
                                SqlHelper.Save<NoteAudio>(new NoteAudio
                                {
                                    Id = item.Id,
                                    NoteId = item.NoteId,
                                    AudioPath = myFile,
                                    CreatedAt = item.CreatedAt,
                                    UpdatedAt = item.UpdatedAt,
                                }, false);

                                numAudio++;
                            }
                        }
                    }

                    // The summary counts only rows that were added; notes, tags, images and audio
                    // already present are not counted, so a backup that is fully stored already
                    // reports that no data was restored.
                    if (numNotes + numTags + numImages + numAudio > 0)
                    {
                        // Fills the localized template with the four counts, in the order notes,
                        // tags, images and audio.
                        var textMessage = string.Format(AppResources.We_have_restored__0__Notes___1__Tags___2__Images_and__3__audio_files, numNotes, numTags, numImages, numAudio);

                        await Task.Delay(100);
                        UserDialogs.Instance.Alert(textMessage);                        
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(AppResources.No_data_restored_for_the_selected_backup_);
                    }

                    // Saves the original bytes, whether Base64 or plain, under the backup's own
                    // name in app data. If the name resolves outside that folder,
                    // GetInternalBackupPath throws, and the catch below shows the failure alert.
                    if (saveToInternalBackup)
                    {
                        var internalFileName = GetInternalBackupPath(obj.Name);
                        File.WriteAllBytes(internalFileName, bytes);

                        // Opens the written file only to read its length for Size, and closes it
                        // once the Backup object is built.
                        var fStream = File.OpenRead(internalFileName);

                        var backup = new Backup
                        {
                            Name = obj.Name,
                            Path = internalFileName,
                            CreatedAt = obj.CreatedAt,
                            NumNotes = numNotes,
                            NumTags = numTags,
                            NumImages = numImages,
                            NumAudio = numAudio,
                            Size = fStream.Length
                        };

                        fStream.Close();

                        SqlHelper.Save<Backup>(backup, true);

                        // Appends the new entry to the end of the current list without re-sorting,
                        // and does not call RefreshList.
                        Backups.Add(backup);

                        HasItems = Backups.Any();

                    }

                    // Reached only after a successful parse and insert, so other pages know to
                    // reload their notes and tags.
                    MyController.ShouldResetNotes = true;
                    MyController.ShouldResetTags = true;

                    return true;

                }

            }
            catch (Exception)
            {
                // A failed restore leaves nothing of its transaction behind. The short delay lets
                // the dialog that opened this flow close before the alert is shown.
                SqlHelper._sqlConnection.Rollback();
                await Task.Delay(100);
                UserDialogs.Instance.Alert(AppResources.Cannot_restore_this_backup_);
            }


            // Reached when the backup parsed to null, or after the catch block has handled an
            // exception.
            return false;
        }

        /// <summary>
        /// Combines the name with the app data folder and throws unless the full resolved path lies
        /// inside that folder. With a data folder of /data/app, a.snb gives /data/app/a.snb and is
        /// accepted. ../a.snb resolves to /data/a.snb and throws, and so does a rooted name such as
        /// /tmp/a.snb, because Path.Combine then returns the name unchanged.
        /// </summary>
        private static string GetInternalBackupPath(string name)
        {
            var internalFileName = Path.Combine(FileSystem.AppDataDirectory, name);
            var baseDir = Path.GetFullPath(FileSystem.AppDataDirectory);
            // Adds a trailing separator so the prefix test needs a whole folder name. Without it,
            // /data/app2/x would pass a test against /data/app.
            var basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;

            // An ordinal comparison, so the check is case-sensitive.
            if (!Path.GetFullPath(internalFileName).StartsWith(basePrefix, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("The backup name must refer to a file inside the app data folder.");
            }

            return internalFileName;
        }

        #endregion
    }


}
