using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using SafeNotes.Models;
using Xamarin.Essentials;

namespace SafeNotes.Helpers
{
    /// <summary>
    /// The automatic backup, one file rewritten in place, and the restore of a backup read from a stream. Both use
    /// the .snb format of the backup popup: the BackupFile as JSON, Base64-encoded.
    /// </summary>
    public static class BackupHelper
    {
        public const string AutoBackupFileName = "AutoBackup.snb";

        /// <summary>
        /// Writes every note with its items, tags and tag links, plus the images and audio when asked, to
        /// AutoBackup.snb in the app data folder, and stores or updates its Backup row, so UpdatedAt tells when it
        /// last ran. Nothing is written when there is no note, or when the file exists and may not be overwritten.
        /// The new file is then uploaded when the settings ask for it and an account is signed in. Failures are
        /// tracked, never thrown.
        /// </summary>
        public static async Task CreateAutoBackup(bool shouldOverwriteAutobackupfile, bool shouldBackupImages, bool shouldBackupAudio)
        {
            Backup backup;
            try
            {
                backup = await Task.Run(() => WriteAutoBackup(shouldOverwriteAutobackupfile, shouldBackupImages, shouldBackupAudio));
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception on CreateAutoBackup: " + e.Message);
                return;
            }

            if (backup == null || !(Settings.EnableAutoBackupUploadToCloud || Settings.EnableAutomaticBackOneDrive) || !AzureSignIn.Instance.IsSignedIn)
                return;
            try
            {
                if (await AzureSignIn.UploadLargeBackupFile(backup) == null)
                    Analytics.TrackEvent("AutoBackup upload issue: item is null");
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("AutoBackup upload error: " + e.Message);
            }
        }

        /// <summary>
        /// Merges a backup into the database the way a restore from a file does: rows whose Id already exists are
        /// skipped, and each new recording is written to its own .wav file. Returns false, changing nothing, when
        /// the name is not an .snb file or the content is not a backup.
        /// </summary>
        public static async Task<bool> ImportBackupFromStream(string fileName, Stream stream)
        {
            if (stream == null || fileName == null || !fileName.EndsWith(".snb", StringComparison.OrdinalIgnoreCase))
                return false;
            try
            {
                var bytes = Utils.StreamToBytes(stream);
                return await Task.Run(() => Restore(bytes));
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("ImportBackupFromStream error: " + e.Message);
                return false;
            }
        }

        private static Backup WriteAutoBackup(bool overwrite, bool images, bool audio)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, AutoBackupFileName);
            var notes = SqlHelper.GetAll<Note>();
            if (notes.Count == 0 || (!overwrite && File.Exists(path)))
                return null;

            var backupFile = new BackupFile
            {
                Name = AutoBackupFileName,
                Notes = notes,
                NoteItems = SqlHelper.GetAll<NoteItem>(),
                Tags = SqlHelper.GetAll<Tags>(),
                NoteTags = SqlHelper.GetAll<NoteTags>(),
                NoteImages = images ? SqlHelper.GetAll<NoteImage>() : null,
                // A recording whose file is gone is left out rather than failing every later auto backup.
                NoteAudio = audio
                    ? SqlHelper.GetAll<NoteAudio>().Where(x => File.Exists(x.AudioPath)).Select(x => new NoteAudioB
                    {
                        Id = x.Id,
                        NoteId = x.NoteId,
                        AudioData = File.ReadAllBytes(x.AudioPath),
                        CreatedAt = x.CreatedAt,
                        UpdatedAt = x.UpdatedAt,
                    }).ToList()
                    : null,
            };

            // The previous auto backup is replaced only once the new file is complete.
            var tempPath = path + ".tmp";
            File.WriteAllText(tempPath, Utils.Base64Encode(JsonConvert.SerializeObject(backupFile)));
            if (File.Exists(path))
                File.Replace(tempPath, path, null);
            else
                File.Move(tempPath, path);

            var backup = SqlHelper.GetTable<Backup>().FirstOrDefault(x => x.Name == AutoBackupFileName) ?? new Backup { Name = AutoBackupFileName };
            backup.Path = path;
            backup.Size = new FileInfo(path).Length;
            backup.NumNotes = backupFile.Notes.Count;
            backup.NumTags = backupFile.Tags.Count;
            backup.NumImages = backupFile.NoteImages?.Count ?? 0;
            backup.NumAudio = backupFile.NoteAudio?.Count ?? 0;
            SqlHelper.Save(backup, true);
            return backup;
        }

        private static bool Restore(byte[] bytes)
        {
            // Backups made by the app are Base64; a plain JSON backup is read as it is.
            var data = Encoding.UTF8.GetString(bytes);
            if (!data.Contains("{"))
                data = Utils.Base64Decode(data);
            var backupFile = JsonConvert.DeserializeObject<BackupFile>(data);
            // Every backup holds at least one note.
            if (backupFile?.Notes == null)
                return false;

            SqlHelper._sqlConnection.RunInTransaction(() =>
            {
                SaveNew(backupFile.Notes);
                SaveNew(backupFile.NoteItems);
                SaveNew(backupFile.Tags);
                SaveNew(backupFile.NoteTags);
                SaveNew(backupFile.NoteImages);
            });

            var existingAudio = SqlHelper.GetAll<NoteAudio>();
            foreach (var audio in backupFile.NoteAudio ?? new List<NoteAudioB>())
            {
                if (audio.AudioData == null || existingAudio.Exists(x => x.Id == audio.Id))
                    continue;
                var path = Path.Combine(FileSystem.AppDataDirectory, $"{DateTime.Now.Ticks}.wav");
                while (File.Exists(path))
                {
                    path = Path.Combine(FileSystem.AppDataDirectory, $"{DateTime.Now.Ticks}.wav");
                }
                File.WriteAllBytes(path, audio.AudioData);
                SqlHelper.Save(new NoteAudio
                {
                    Id = audio.Id,
                    NoteId = audio.NoteId,
                    AudioPath = path,
                    CreatedAt = audio.CreatedAt,
                    UpdatedAt = audio.UpdatedAt,
                }, false);
            }

            MyController.ShouldResetNotes = true;
            MyController.ShouldResetTags = true;
            return true;
        }

        private static void SaveNew<T>(List<T> rows) where T : BaseModel, new()
        {
            if (rows == null)
                return;
            var existing = SqlHelper.GetAll<T>();
            foreach (var row in rows.Where(x => !existing.Exists(y => y.Id == x.Id)).ToList())
            {
                SqlHelper.Save(row, existing, false);
            }
        }
    }
}
