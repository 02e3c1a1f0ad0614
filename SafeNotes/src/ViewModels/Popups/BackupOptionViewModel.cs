/*
 * Builds a backup file from the local notes database and records it. The toggles choose which
 * optional data go in: tags, images and audio. Notes and note items are always taken. CreateBackup
 * reads the tables through SqlHelper and fills a BackupFile, embedding audio file bytes. It
 * serializes the BackupFile to JSON, encodes it with Utils.Base64Encode and writes it under a file
 * name not already taken. It then saves a Backup row with the path, size and item counts. IsBusy
 * is held true for the whole run, and CreateBackupCommand is disabled while it is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using PCLExt.FileStorage.Files;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    /// <summary>
    /// Keeps every member from being stripped by the Xamarin linker, because bindings reach these
    /// properties and commands only by name at run time.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class BackupOptionViewModel : BaseViewModel
    {
        private bool importNotes;
        private bool importTags;
        private bool importImages;
        private bool importAudio;
        private bool isProVersion;
        private bool backupCompleted;
        private Command createBackupCommand;
        private Command closeCommand;

        public bool ImportNotes
        {
            get => importNotes;
            set
            {
                // Each setter here returns early on an equal value, so PropertyChanged is raised
                // only on a real change.
                if (importNotes == value) return;
                importNotes = value;
                OnPropertyChanged(nameof(ImportNotes));
            }
        }

        public bool ImportTags
        {
            get => importTags;
            set
            {
                if (importTags == value) return;
                importTags = value;
                OnPropertyChanged(nameof(ImportTags));
            }
        }
        public bool ImportImages
        {
            get => importImages;
            set
            {
                if (importImages == value) return;
                importImages = value;
                OnPropertyChanged(nameof(ImportImages));
            }
        }

        public bool ImportAudio
        {
            get => importAudio;
            set
            {
                if (importAudio == value) return;
                importAudio = value;
                OnPropertyChanged(nameof(ImportAudio));
            }
        }

        /// <summary>
        /// Copied from the stored purchase flag once, in the constructor; nothing in this class
        /// refreshes it afterwards.
        /// </summary>
        public bool IsProVersion
        {
            get => isProVersion;
            set
            {
                if (isProVersion == value) return;
                isProVersion = value;
                OnPropertyChanged(nameof(IsProVersion));
            }
        }
        /// <summary>
        /// Becomes true only after the file is written and its Backup row saved, and nothing here
        /// sets it back to false.
        /// </summary>
        public bool BackupCompleted
        {
            get => backupCompleted;
            set
            {
                if (backupCompleted == value) return;
                backupCompleted = value;
                OnPropertyChanged(nameof(BackupCompleted));
            }
        }


        public Command CreateBackupCommand
        {
            get => createBackupCommand;
            set
            {
                if (Equals(createBackupCommand, value)) return;
                createBackupCommand = value;
                OnPropertyChanged(nameof(CreateBackupCommand));
            }
        }
        public Command CloseCommand
        {
            get => closeCommand;
            set
            {
                if (Equals(closeCommand, value)) return;
                closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        public BackupOptionViewModel()
        {
            // ImportNotes starts on; the other toggles keep their default of false.
            ImportNotes = true;
            IsProVersion = Settings.HasBoughtNoAdsInAppProduct;
            // The canExecute delegate reads IsBusy each time it is queried, but a Command
            // re-queries only when ChangeCanExecute is called.
            CreateBackupCommand = new Command(
                async () => await CreateBackup(),
                () => !IsBusy
            );
            CloseCommand = new Command(async () => await Close()
            );
        }

        /// <summary>
        /// Re-queries CreateBackupCommand so a bound button reflects the current IsBusy value.
        /// </summary>
        public override void OnResetProperty()
        {
            base.OnResetProperty();
            CreateBackupCommand.ChangeCanExecute();
        }

        private async Task Close()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async Task CreateBackup()
        {
            try
            {
                IsBusy = true;
                // A null or empty note list skips the whole block and ends at the alert below, so
                // no file is written.
                var notes = SqlHelper.GetAll<Note>();
                if (notes != null && notes.Count > 0)
                {
                    // Note items go in with the notes whatever the toggles say.
                    var noteItems = SqlHelper.GetAll<NoteItem>();
                    var backupFile = new BackupFile()
                    {
                        Notes = notes,
                        NoteItems = noteItems,
                    };
                    // One toggle controls both Tags and NoteTags. When it is off, neither is
                    // assigned, and the counts saved below fall back to 0 for a null list.
                    if (ImportTags)
                    {
                        var tags = SqlHelper.GetAll<Tags>();
                        var noteTags = SqlHelper.GetAll<NoteTags>();
                        backupFile.Tags = tags;
                        backupFile.NoteTags = noteTags;
                    }
                    if (ImportImages)
                    {
                        var noteImages = SqlHelper.GetAll<NoteImage>();
                        backupFile.NoteImages = noteImages;
                    }

                    if (ImportAudio)
                    {
                        var noteAudios = SqlHelper.GetAll<NoteAudio>();
                        // The database holds only paths to audio files, so each file's bytes are
                        // read and copied into a NoteAudioB. If any read throws, the catch below
                        // abandons the whole backup.
                        backupFile.NoteAudio = new System.Collections.Generic.List<NoteAudioB>();
                        foreach (var audio in noteAudios)
                        {
                            var bData = await new FileFromPath(audio.AudioPath).ReadAllBytesAsync();
                            NoteAudioB audioB = new NoteAudioB() { Id = audio.Id, NoteId = audio.NoteId, AudioData = bData, CreatedAt = audio.CreatedAt, UpdatedAt = audio.UpdatedAt };
                            backupFile.NoteAudio.Add(audioB);
                        }
                    }
                    // If the name is taken, ChangeName is called and the new name checked again
                    // until a free one is found, so an existing backup is never overwritten.
                    var dataFile = backupFile.GetFileName();
                    //check if file exists... If it exists, change the name and keep checking
                    while (File.Exists(dataFile))
                    {
                        backupFile.ChangeName();
                        dataFile = backupFile.GetFileName();
                    }
                    //Processing
                    var json = JsonConvert.SerializeObject(backupFile);
                    // The file holds the encoded text rather than raw JSON, so reading it back
                    // needs the matching decode before deserializing.
                    json = Utils.Base64Encode(json);
                    File.WriteAllText(dataFile, json);
                    // Opened only to read the size of the file just written.
                    var file = new FileFromPath(dataFile);
                    // Optional lists left unassigned give a count of 0 through ?. and ??; for
                    // example, with images off, NumImages is 0.
                    SqlHelper.Save(new Backup()
                    {
                        Name = backupFile.Name,
                        Path = dataFile,
                        Size = file.Size,
                        CreatedAt = DateTime.Now,
                        NumNotes = backupFile.Notes.Count,
                        NumTags = backupFile.Tags?.Count ?? 0,
                        NumImages = backupFile.NoteImages?.Count ?? 0,
                        NumAudio = backupFile.NoteAudio?.Count ?? 0,

                    }, true);
                    BackupCompleted = true;
                    await PopupNavigation.Instance.PopAsync(true);
                    // The finally block still runs after this return, so IsBusy is cleared on
                    // success as well.
                    return;
                }
                // Reached only when there are no notes to back up; the popup stays open.
                UserDialogs.Instance.Alert(AppResources.You_need_to_have_at_least_one_note_in_order_to_create_a_backup);
            }
            catch (Exception e)
            {
                // Any failure, including an audio read or the file write, is sent to App Center as
                // an event with its message. The user then sees an alert and the popup closes.
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Exception on CreateBackup: " + e.Message);
                await UserDialogs.Instance.AlertAsync(AppResources.Cannot_create_the_backup_right_now__Try_again_);
                await PopupNavigation.Instance.PopAsync(true);
            }
            finally { IsBusy = false; }
        }
    }
}
