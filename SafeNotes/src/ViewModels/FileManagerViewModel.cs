/*
 * Lists the backup-related files under the app data directory and lets the user create, import,
 * restore, delete, share, re-sync and upload them. Each command handler sets IsBusy while it runs,
 * and every command's can-execute check reads IsBusy. OnResetProperty makes bound controls query
 * those checks again. RefreshList walks the app data tree and rebuilds Backups, and HasItems
 * tracks whether that collection is non-empty. Restoring a listed file and importing a picked file
 * both go through RestoreData, which merges a JSON backup into the database without touching
 * existing Ids and, for imports, keeps a copy as a new listed backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using PCLExt.FileStorage;
using SafeNotes.Models;
using SafeNotes.Helpers;
using SafeNotes.Resources;
using SafeNotes.ViewModels.Popups;
using Syncfusion.Compression;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.ObjectModel;
using Microsoft.AppCenter.Analytics;
using SafeNotes.Views;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using SafeNotes.Views.Popups;
using Xamarin.CommunityToolkit.Helpers;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// Preserve with AllMembers tells the Xamarin linker to keep every member, which the bindings
    /// need because they reach these properties and commands only by name.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    internal class FileManagerViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the listed backups. RefreshList sets it to null for a moment before it assigns a
        /// new collection.
        /// </summary>
        private ObservableRangeCollection<Backup> backups;
        private bool hasItems;

        /// <summary>
        /// Equals compares by reference, so only assigning a different collection raises
        /// PropertyChanged. Add and Remove on the current collection rely on the collection's own
        /// change events.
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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed after each change to the list in this class (RefreshList, DeleteBackup and
        /// the import path of RestoreData), so the empty-state view follows the collection.
        /// </summary>
        public bool HasItems
        {
            get { return hasItems; }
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

        #region Command

        /// <summary>
        /// Backing fields for the eight commands. Each one is assigned once, in the constructor.
        /// </summary>
        private Command backupCommand;
        private Command importBackupCommand;
        private Command deleteBackupCommand;
        private Command restoreBackupCommand;
        private Command shareBackupCommand;
        private Command uploadBackupCommand;
        private Command syncBackupCommand;
        private Command openCloudCommand;

        public Command BackupCommand
        {
            get => backupCommand;
            set
            {
                if (Equals(backupCommand, value))
                    return;
                backupCommand = value;
                OnPropertyChanged();
            }
        }

        public Command ImportBackupCommand
        {
            get => importBackupCommand;
            set
            {
                if (Equals(importBackupCommand, value))
                    return;
                importBackupCommand = value;
                OnPropertyChanged();
            }
        }

        public Command DeleteBackupCommand
        {
            get => deleteBackupCommand;
            set
            {
                if (Equals(deleteBackupCommand, value))
                    return;
                deleteBackupCommand = value;
                OnPropertyChanged();
            }
        }

        public Command RestoreBackupCommand
        {
            get => restoreBackupCommand;
            set
            {
                if (Equals(restoreBackupCommand, value))
                    return;
                restoreBackupCommand = value;
                OnPropertyChanged();
            }
        }

        public Command ShareBackupCommand
        {
            get => shareBackupCommand;
            set
            {
                if (Equals(shareBackupCommand, value))
                    return;
                shareBackupCommand = value;
                OnPropertyChanged();
            }
        }

        public Command UploadBackupCommand
        {
            get => uploadBackupCommand;
            set
            {
                if (Equals(uploadBackupCommand, value))
                    return;
                uploadBackupCommand = value;
                OnPropertyChanged();
            }
        }

        public Command SyncBackupCommand
        {
            get => syncBackupCommand;
            set
            {
                if (Equals(syncBackupCommand, value))
                    return;
                syncBackupCommand = value;
                OnPropertyChanged();
            }
        }

        public Command OpenCloudCommand
        {
            get => openCloudCommand;
            set
            {
                if (Equals(openCloudCommand, value))
                    return;
                openCloudCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion Command

        /// <summary>
        /// The parameterized commands receive whatever the view binds as their parameter, and each
        /// handler acts only when that parameter is a Backup. Every can-execute lambda returns
        /// !IsBusy, and bound controls see a new result only after ChangeCanExecute is called.
        /// </summary>
        public FileManagerViewModel()
        {
            BackupCommand = new Command(async () => await Backup(), () => !IsBusy);
            ImportBackupCommand = new Command(async () => await ImportBackup(), () => !IsBusy);
            DeleteBackupCommand = new Command(async p => await DeleteBackup(p), p => !IsBusy);
            RestoreBackupCommand = new Command(async p => await RestoreBackup(p), p => !IsBusy);
            ShareBackupCommand = new Command(async p => await ShareBackup(p), p => !IsBusy);
            SyncBackupCommand = new Command(async p => await SyncBackup(p), p => !IsBusy);
            UploadBackupCommand = new Command(async p => await UploadBackup(p), p => !IsBusy);
            OpenCloudCommand = new Command(async () => await OpenCloud(), () => !IsBusy);

            Utils.SetNavigationBarColor();
        }

        /// <summary>
        /// Calls ChangeCanExecute on all eight commands after the base reset, so bound controls
        /// re-evaluate the !IsBusy predicate instead of keeping the result of their last query.
        /// </summary>
        public override void OnResetProperty()
        {
            base.OnResetProperty();

            BackupCommand.ChangeCanExecute();
            UploadBackupCommand.ChangeCanExecute();
            OpenCloudCommand.ChangeCanExecute();
            ImportBackupCommand.ChangeCanExecute();
            DeleteBackupCommand.ChangeCanExecute();
            RestoreBackupCommand.ChangeCanExecute();
            ShareBackupCommand.ChangeCanExecute();
            SyncBackupCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Rebuilds the list from disk every time the page appears. Backup also calls this after a
        /// completed backup to reload the list.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            RefreshList();
        }

        /// <summary>
        /// Shares the file at backup.Path through the Xamarin.Essentials share sheet. Any exception
        /// becomes a generic alert, and because the catch swallows it, IsBusy is still cleared at
        /// the end.
        /// </summary>
        private async Task ShareBackup(object o)
        {
            IsBusy = true;

            if (o is Backup backup)
                try
                {
                    var view = (Page as FileManagerPage).GetBackupList();
                    var request = new ShareFileRequest("Share PDF", new ShareFile(backup.Path, "text/plain"));

                    // On iOS the request carries PresentationSourceBounds, which iPad uses to
                    // anchor the share popover.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        view.GetAbsoluteBounds();
                        request.PresentationSourceBounds = new System.Drawing.Rectangle(0, 0, 1, 1);
                    }

                    await Share.RequestAsync(request);

                    (Page as FileManagerPage)?.ResetSwipe();
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Cannot share this backup", null, null);
                }

            IsBusy = false;
        }

        /// <summary>
        /// The parameter only has to be a Backup for the prompt to appear. What runs is a new
        /// auto-backup through BackupHelper, followed by a list refresh so the updated file shows
        /// up.
        /// </summary>
        private async Task SyncBackup(object o)
        {
            IsBusy = true;

            if (o is Backup _)
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_manually_update_this_backup_,
                    AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Automatically_backing_up_your_notes___);

                    await BackupHelper.CreateAutoBackup(true, true, true);

                    UserDialogs.Instance.HideLoading();

                    RefreshList();

                    (Page as FileManagerPage)?.ResetSwipe();
                }

            IsBusy = false;
        }

        /// <summary>
        /// Uploads the selected backup file to OneDrive after the user confirms. The loading
        /// indicator is shown and hidden only on the confirmed path.
        /// </summary>
        private async Task UploadBackup(object o)
        {
            IsBusy = true;

            if (o is Backup backup)
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_upload_this_backup_on_your_OneDrive_account_,
                    AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Uploading_backup_file_on_OneDrive___);

                    try
                    {
                        // Raised before the sign-in and upload call and lowered in finally, so it
                        // does not stay set after a failure.
                        MyController.ControlledMinimization = true;

                        var result = await AzureSignIn.UploadLargeBackupFile(backup);

                        // A null result counts as a failed upload. It is tracked and reported with
                        // a different message from the one an exception produces.
                        if (result != null)
                            await UserDialogs.Instance.AlertAsync(AppResources.File_uploaded_successfully);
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

                    (Page as FileManagerPage)?.ResetSwipe();
                    UserDialogs.Instance.HideLoading();
                }

            IsBusy = false;
        }

        /// <summary>
        /// Collects matching files from the whole app data tree into a plain list first, then wraps
        /// them in one new observable collection.
        /// </summary>
        private void RefreshList()
        {
            var backups = new List<Backup>();

            // Assigning null first raises a change notification with no collection, so the bound
            // list clears before the rebuilt one arrives.
            Backups = null;

            // Internal backups
            var internalRoot = new DirectoryInfo(FileSystem.AppDataDirectory);
            GetFilesFrom(backups, internalRoot);
            
            Backups = new ObservableRangeCollection<Backup>(backups);
            HasItems = Backups.Any();
        }
        
        /// <summary>
        /// Depth-first walk with no depth limit. A directory's own files are added before any of
        /// its subdirectories are visited.
        /// </summary>
        private void GetFilesFrom(List<Backup> backups, DirectoryInfo directoryInfo)
        {
            AddFilesFrom(backups, directoryInfo);

            foreach (var dir in directoryInfo.GetDirectories())
                GetFilesFrom(backups, dir);
        }

        /// <summary>
        /// paths is a deferred query over backups, so each Contains call re-reads the list,
        /// including files added earlier in this loop. For example, with a.snb in the app data root
        /// and in root/sub, only the root copy is listed.
        /// </summary>
        private void AddFilesFrom(List<Backup> backups, DirectoryInfo directory)
        {
            var paths = backups.Select(x => Path.GetFileName(x.Path));
            
            // The extension comparison is case-sensitive, so a file ending in .SNB is not listed.
            // The Name shown becomes, for example, notes.snb (Backup).
            foreach (var file in directory.GetFiles().Where(f => (f.Extension == ".snb" || f.Extension == ".bak" || f.Extension == ".db3") && 
                                                                     !paths.Contains(f.Name)))
            {
                backups.Add(new Backup
                {
                    Name = file.Name + " (" + GetFileType(file) + ")",
                    Path = file.FullName,
                    Size = file.Length,
                    CreatedAt = file.CreationTime,
                    UpdatedAt = file.LastWriteTime
                });
            }
        }

        /// <summary>
        /// Maps the extension to a label with an exact, case-sensitive match. Any extension not in
        /// the switch gets "Unknown".
        /// </summary>
        private string GetFileType(FileInfo file)
        {
            switch (file.Extension)
            {
                case ".snb": 
                    return "Backup";
                case ".bak":
                    return "Raw DB backup";
                case ".db3":
                    return "Database";
                case ".wav":
                    return "Audio";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Reads the whole file into memory and hands it to RestoreData with saveToInternalBackup
        /// false, since the file is already in the list. RestoreData reports its own parse and
        /// database errors, so this catch mostly covers failures while reading the file.
        /// </summary>
        private async Task RestoreBackup(object o)
        {
            IsBusy = true;

            if (o is Backup backup)
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_restore_this_backup_,
                    AppResources.Attention, AppResources.Yes, AppResources.No))
                    try
                    {
                        var bytes = File.ReadAllBytes(backup.Path);

                        await RestoreData(bytes, false);

                        (Page as FileManagerPage)?.ResetSwipe();
                    }
                    catch (Exception ex)
                    {
                        Analytics.TrackEvent("RestoreBackup error: " + ex.Message);
                        UserDialogs.Instance.Alert(AppResources.Cannot_restore_this_file, null, null);
                    }

            IsBusy = false;
        }

        /// <summary>
        /// After confirmation, removes the backup in three steps: the file on disk, then its
        /// database row, then the entry in the bound collection. HasItems is then recomputed.
        /// </summary>
        private async Task DeleteBackup(object o)
        {
            IsBusy = true;

            if (o is Backup backup)
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.Do_you_want_to_delete_this_backup_,
                    AppResources.Attention, AppResources.Yes, AppResources.No))
                {
                    File.Delete(backup.Path);
                    SqlHelper.Delete(backup);
                    Backups.Remove(backup);

                    HasItems = Backups.Any(); 
                }

            IsBusy = false;
        }

        /// <summary>
        /// Opens the backup options popup. The result is handled in the Disappearing handler: when
        /// the popup's view model reports BackupCompleted, the list is reloaded through OnAppearing
        /// and a confirmation is shown.
        /// </summary>
        private async Task Backup()
        {
            IsBusy = true;

            var vm = new BackupOptionViewModel();
            var newPage = new MyPopupPage(new BackupOptionView(vm));

            newPage.Disappearing += (sender, e) =>
            {
                if (vm.BackupCompleted)
                {
                    OnAppearing();
                    UserDialogs.Instance.Alert(AppResources.Backup_completed_);
                }
            };

            await PopupNavigation.Instance.PushAsync(newPage);
            
            IsBusy = false;
        }

        /// <summary>
        /// Lets the user choose between a file on the phone and OneDrive, then either restores from
        /// the picked file or opens the online files page.
        /// </summary>
        private async Task ImportBackup()
        {
            IsBusy = true;

            var importFromPhone = "Your phone";
            var importFromOneDrive = "OneDrive";

            List<string> actionsList = new List<string>();
            actionsList.Add(importFromPhone);
            actionsList.Add(importFromOneDrive);

            string action;

            // On Android the cancel slot is an empty label and Cancel goes in the destructive
            // slot. Elsewhere Cancel is the cancel button and Delete is shown as destructive.
            // Choosing Delete matches neither branch below, so the method only clears IsBusy.
            if (Device.RuntimePlatform == Device.Android)
                action = await UserDialogs.Instance.ActionSheetAsync(
                    AppResources.Import_your_backup_from_,
                    "",
                    AppResources.Cancel,
                    App.CancellationSource.Token,
                    actionsList.ToArray());
            else
                action = await UserDialogs.Instance.ActionSheetAsync(
                AppResources.Import_your_backup_from_,
                AppResources.Cancel,
                AppResources.Delete,
                App.CancellationSource.Token,
                actionsList.ToArray());

            // Covers the cancel result of both platform layouts: the Cancel label, or the empty
            // string.
            if (action.Equals(AppResources.Cancel) || action.Equals(""))
            {
                IsBusy = false;
                return;
            }

            // .snb Files have the charset "application/octet-stream"
            // Xamarin doesn't have an option for this charset,
            // so it's not possible to filter the Picker
            if (action.Equals(importFromOneDrive))
            {
                // OneDrive import is offered only after the no-ads purchase, or in a debug build.
                // Otherwise the user only gets an alert.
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
            else if (action.Equals(importFromPhone))
            {
                try
                {
                    // Set while the system file picker is open and reset in finally, together with
                    // a cache cleanup, whether the import succeeds, is cancelled or throws.
                    MyController.ControlledMinimization = true;

                    var file = await FilePicker.PickAsync();

                    if (file == null)
                    {
                        IsBusy = false;
                        return;
                    }

                    // This is a case-sensitive substring test on the name, not an extension check.
                    // For example, notes.snb.txt passes and NOTES.SNB does not, and RestoreData
                    // then rejects content it cannot parse.
                    if (!file.FileName.Contains(".snb"))
                    {
                        await Task.Delay(100); // wait until second dialog is closed
                        UserDialogs.Instance.Alert(AppResources.This_is_not_a_valid_backup_file_);
                        IsBusy = false;
                        return;
                    }

                    // The using declaration disposes the picked stream when the block ends.
                    // saveToInternalBackup is true, so the imported payload is also kept as a
                    // local backup.
                    using var result = await file.OpenReadAsync();
                    var bytes = Utils.StreamToBytes(result);

                    await RestoreData(bytes, true);
                }
                catch (Exception ex)
                {
                    await Task.Delay(100); // wait until second dialog is closed
                    UserDialogs.Instance.Alert(AppResources.Cannot_restore_this_file, null, null);
                }
                finally
                {
                    MyController.ControlledMinimization = false;
                    Utils.CleanCache();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Resolves name against baseFolder, with .. segments normalized, and throws unless the
        /// result lies strictly under that folder. For base /data/files, "b.snb" gives
        /// /data/files/b.snb, while "../x" resolves to /data/x and throws. A rooted name replaces
        /// the base in Path.Combine, so it also fails the prefix test.
        /// </summary>
        private static string GetPathInsideFolder(string baseFolder, string name)
        {
            var basePath = Path.GetFullPath(baseFolder);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            // Adding the separator keeps a sibling folder such as /data/files2 from passing the
            // prefix check.
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
                throw new UnauthorizedAccessException("The backup name does not point inside the app data folder.");

            return fullPath;
        }

        /// <summary>
        /// Goes straight to the online files page. IsBusy covers only the page push.
        /// </summary>
        private async Task OpenCloud()
        {
            IsBusy = true;

            await PushAsync(PageFactory.GetOnlineFilesPage());

            IsBusy = false;
        }

        /// <summary>
        /// Parses a backup payload and merges it into the database, skipping notes, note items,
        /// tags, images and audio whose Id already exists. It returns true only when the payload
        /// deserializes to a non-null object and nothing throws. Every failure is reported to the
        /// user here, so callers get no exception.
        /// </summary>
        private async Task<bool> RestoreData(byte[] bytes, bool saveToInternalBackup)
        {
            var numNotes = 0;
            var numTags = 0;
            var numImages = 0;
            var numAudio = 0;

            try
            {
                // New-format payloads are UTF-8 JSON. Content with no opening brace is treated as
                // the older Base64-wrapped format and decoded first.
                var json = Encoding.UTF8.GetString(bytes);

                if (!json.Contains("{")) // (older file)
                    json = Utils.Base64Decode(json);

                // If deserialization yields null, nothing is written and control falls through to
                // the final return false.
                var result = JsonConvert.DeserializeObject<BackupFile>(json);
                if (result != null)
                {
                    // Get the current table contents
                    var currentNotes = SqlHelper.GetAll<Note>();
                    // Snapshots of each table, read once. Every Id check below is a linear Exists
                    // scan over these lists.
                    var currentNoteItems = SqlHelper.GetAll<NoteItem>();
                    var currentTags = SqlHelper.GetAll<Tags>();
                    var currentImages = SqlHelper.GetAll<NoteImage>();
                    var currentAudio = SqlHelper.GetAll<NoteAudio>();

                    // The transaction covers notes, note items, tags, note-tag links and images.
                    // It is committed before the audio step, so audio files and rows are written
                    // outside it.
                    SqlHelper._sqlConnection.BeginTransaction(); // Perfomance

                    // We have to handle data consistancy, let's go table by table
                    // NOTES
                    if (result.Notes != null)
                    {
                        // Note items are processed only when the payload has a Notes list. They
                        // are saved when their Id is new but do not add to any count.
                        foreach (var note in result.Notes)
                        {
                            if (!currentNotes.Exists(x => x.Id == note.Id))
                            {
                                SqlHelper.Save(note, currentNotes, false);
                                numNotes++;
                            }
                        }

                        foreach (var noteItem in result.NoteItems ?? new List<NoteItem>())
                        {
                            if (!currentNoteItems.Exists(x => x.Id == noteItem.Id))
                            {
                                SqlHelper.Save(noteItem, currentNoteItems, false);
                            }
                        }
                    }

                    // TAGS
                    if (result.Tags != null)
                        foreach (var tag in result.Tags)
                        {
                            if (!currentTags.Exists(x => x.Id == tag.Id))
                            {
                                SqlHelper.Save(tag, currentTags, false);
                                numTags++;
                            }
                        }

                    // Note-tag links are saved for every entry with no Id check against existing
                    // rows.
                    if (result.NoteTags != null)
                        foreach (var noteTag in result.NoteTags)
                        {
                            SqlHelper.Save(noteTag, false);
                        }

                    // IMAGES
                    if (result.NoteImages != null)
                        foreach (var image in result.NoteImages)
                        {
                            // Images whose Id already exists are skipped. Each new image adds one
                            // to numImages.
                            if (!currentImages.Exists(x => x.Id == image.Id))
                            {
                                SqlHelper.Save(image, false);
                                numImages++;
                            }
                        }


                    // Everything saved above becomes permanent here. The audio entries that follow
                    // are saved one by one.
                    SqlHelper._sqlConnection.Commit();  // Perfomance

                    // AUDIO
                    if (result.NoteAudio != null)
                        foreach (var file in result.NoteAudio)
                        {
                            // Entries with no AudioData, or whose Id already exists, are skipped
                            // and not counted.
                            if (file.AudioData != null && !currentAudio.Exists(x => x.Id == file.Id))
                            {
                                // Names the file after the current DateTime ticks, in
                                // 100-nanosecond units. The loop picks a fresh name while that
                                // file already exists, so two clips restored within one tick do
                                // not overwrite each other.
                                var targetFile = Path.Combine(FileSystem.AppDataDirectory, $"{DateTime.Now.Ticks}.wav");

                                while (File.Exists(targetFile))
                                {
                                    targetFile = Path.Combine(FileSystem.AppDataDirectory, $"{DateTime.Now.Ticks}.wav");
                                }

                                File.WriteAllBytes(targetFile, file.AudioData);

                                // The stored row keeps the payload's Id, NoteId and timestamps but
                                // points AudioPath at the new .wav file instead of holding the
                                // bytes.
                                SqlHelper.Save(new NoteAudio
                                {
                                    Id = file.Id,
                                    NoteId = file.NoteId,
                                    AudioPath = targetFile,
                                    CreatedAt = file.CreatedAt,
                                    UpdatedAt = file.UpdatedAt
                                }, false);

                                numAudio++;
                            }
                        }

                    // For example, 3 new notes, 0 tags, 1 image and 0 audio sum to 4, so the
                    // summary alert shows those counts. A payload that adds only note items or
                    // note-tag links sums to 0 and gets the no-data message.
                    if (numNotes + numTags + numImages + numAudio > 0)
                    {
                        var textMessage = string.Format(
                            AppResources.We_have_restored__0__Notes___1__Tags___2__Images_and__3__audio_files,
                            numNotes, numTags, numImages, numAudio);

                        await Task.Delay(100); // wait until second (restore) dialog is closed
                        UserDialogs.Instance.Alert(textMessage, null, null);
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(AppResources.No_data_restored_for_the_selected_backup_, null, null);
                    }

                    // Only imports take this path. The original bytes, still Base64 for older
                    // files, are written under the payload's Name inside the app data folder,
                    // replacing any file of that name. The size is read from a briefly opened
                    // stream.
                    if (saveToInternalBackup)
                    {
                        var targetFile = GetPathInsideFolder(FileSystem.AppDataDirectory, result.Name);
                        File.WriteAllBytes(targetFile, bytes);
                        var stream = File.OpenRead(targetFile);

                        // save to internal backup table
                        var newBackup = new Backup
                        {
                            Name = result.Name,
                            Path = targetFile,
                            CreatedAt = result.CreatedAt,
                            NumNotes = numNotes,
                            NumTags = numTags,
                            NumImages = numImages,
                            NumAudio = numAudio,
                            Size = stream.Length
                        };
                        stream.Close();

                        // The row is saved and added to the bound collection directly, so the list
                        // updates without a rescan. Its Num counts are the items this restore
                        // added, not the payload's totals.
                        SqlHelper.Save(newBackup, true);
                        Backups.Add(newBackup);

                        HasItems = Backups.Any();
                    }

                    // needed to update data on the home page
                    MyController.ShouldResetNotes = true;
                    // Together with the line above, these flags tell the home page to reload notes
                    // and tags the next time it reads them.
                    MyController.ShouldResetTags = true;

                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failed restore leaves nothing of its transaction behind.
                SqlHelper._sqlConnection.Rollback();
                await Task.Delay(100); // wait until second (restore) dialog is closed
                UserDialogs.Instance.Alert(AppResources.Cannot_restore_this_backup_, null, null);
            }

            // Reached when the payload deserialized to null or any step threw. Callers only see
            // false, never an exception.
            return false;
        }
    }
}
