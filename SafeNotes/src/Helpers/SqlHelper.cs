/*
 * Keeps one synchronous and one asynchronous SQLite connection to database.db3 in static fields
 * and routes model reads and writes through them. InitializeDb must run before the other data
 * calls: on the first launch of a new app version it first copies the database files, then it
 * opens both connections and creates the tables. Save, SaveAsync and Update choose between insert
 * and update by Id, stamp CreatedAt and UpdatedAt, and then call UpdateDataManager. Delete calls
 * UpdateDataManager before removing the row. UpdateDataManager clears a DataManager list chosen by
 * the item's type and raises MyController reset flags. Further helpers copy, restore and inspect
 * database.db3 in a given folder or in the app data directory.
 */
using SafeNotes.ClassManagers;
using SafeNotes.Interfaces;
using SafeNotes.Models;
using Plugin.MtSql;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafeNotes.Helpers
{
    public static class SqlHelper
    {
        /// <summary>
        /// Both connections are set only by InitializeDb. Calling a data method earlier
        /// dereferences null and throws, except GetById and GetByIdAsync, which catch every
        /// exception and return null.
        /// </summary>
        public static SQLiteConnection _sqlConnection;
        public static SQLiteAsyncConnection _sqlAsyncConnection;

        /// <summary>
        /// Checks only for database.db3 inside the given folder. If Path.Combine or File.Exists
        /// throws, the exception is logged through IFirebaseAnalyticsService when one is
        /// registered, and false is returned.
        /// </summary>
        public static bool DbExistsIn(string folder)
        {
            try
            {
                var sqliteFilename = "database.db3";
                var path = Path.Combine(folder, sqliteFilename);

                return File.Exists(path);
            }
            catch (System.Exception ex)
            {
                DependencyService.Get<IFirebaseAnalyticsService>()?.LogCrash(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the full path and the size in bytes, e.g. folder /x gives "/x/database.db3 -
        /// 4096". "NO" is returned both when the file is missing and when an exception occurs, so
        /// callers cannot tell those cases apart.
        /// </summary>
        public static string DbInfo(string folder)
        {
            try
            {
                var sqliteFilename = "database.db3";
                var path = Path.Combine(folder, sqliteFilename);
                var info = new FileInfo(path);

                if (info.Exists)
                {
                    return $"{path} - {info.Length}";
                }
                else
                {
                    return "NO";
                }
            }
            catch (System.Exception ex)
            {
                DependencyService.Get<IFirebaseAnalyticsService>()?.LogCrash(ex);
                return "NO";
            }
        }

        public static void InitializeDb()
        {
            // Runs before the connections open, so the per-version copy is made before this method
            // opens any connection to the file.
            CheckAutoBackup();

            _sqlConnection = CrossMtSql.Current.GetConnection("database.db3");
            _sqlAsyncConnection = CrossMtSql.Current.GetConnectionAsync("database.db3");

            // sqlite-net's CreateTable creates a table when it is missing and adds columns for new
            // properties to an existing one, so repeating it on every start keeps existing rows.
            _sqlConnection.CreateTable<Tags>();
            _sqlConnection.CreateTable<Note>();
            _sqlConnection.CreateTable<NoteItem>();
            _sqlConnection.CreateTable<NoteTags>();
            _sqlConnection.CreateTable<NoteImage>();
            _sqlConnection.CreateTable<NoteAudio>();
            _sqlConnection.CreateTable<Backup>();
            _sqlConnection.CreateTable<Notification>();
        }

        private static void CheckAutoBackup()
        {
            // VersionTracking reports true on the first run after install or after the app version
            // changes, so the copy is made once per version.
            if (VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                string sourcePath = FileSystem.AppDataDirectory;
                DirectoryInfo d = new DirectoryInfo(sourcePath);

                foreach (var file in d.GetFiles())
                {
                    // Substring match, so database.db3, files such as database.db3-wal and
                    // databaseBAKREP.db3 left by RestoreBackupFile are all copied. The .bak
                    // outputs do not contain ".db", so they are not copied again by later
                    // versions.
                    if (file.Name.Contains(".db"))
                    {
                        // Each copy is named databasebak_<ticks>.bak from DateTime.Now.Ticks at
                        // the time of the copy; CopyTo does not overwrite an existing file.
                        file.CopyTo(Path.Combine(sourcePath,
                            String.Format("databasebak_{0}.bak", DateTime.Now.Ticks)));
                    }
                }
            }
        }

        public static bool CopyBackupFile()
        {
            try
            {
                var path = Path.Combine(FileSystem.AppDataDirectory, "database.db3");

                if (File.Exists(path))
                {
                    // Probes database0.bak, database1.bak and so on until a name is free. With 0
                    // and 1 present, the copy goes to database2.bak, so earlier backups are never
                    // overwritten.
                    int counter = 0;
                    string newfilename = null;
                    do
                    {
                        newfilename = Path.Combine(FileSystem.AppDataDirectory,
                            String.Format("database{0}.bak", counter));
                        counter++;
                    } while (File.Exists(newfilename));

                    // Copy the source to the new filename
                    File.Copy(path, newfilename);
                    return true;
                }

                // False when there is no database file to copy; any exception during probing or
                // copying also yields false.
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static bool RestoreBackupFile(string path = null)
        {
            try
            {
                // Without an argument the source is database0.bak, the first name CopyBackupFile
                // fills, not the newest numbered backup.
                path = path ?? Path.Combine(FileSystem.AppDataDirectory, "database0.bak");

                if (File.Exists(path))
                {
                    string destPath = Path.Combine(FileSystem.AppDataDirectory, "database.db3");
                    string destBackup = Path.Combine(FileSystem.AppDataDirectory, "databaseBAKREP.db3");

                    // File.Replace moves the source into database.db3, keeps the previous database
                    // as databaseBAKREP.db3, and leaves the source file gone afterwards. It throws
                    // if database.db3 is missing, which is caught and returns false.
                    File.Replace(path, destPath, destBackup);
                }

                // True is also returned when the source file does not exist and nothing was
                // replaced.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        internal static T GetById<T>(string id) where T : BaseModel, new()
        {
            try
            {
                // sqlite-net's Get throws when no row has this primary key; the catch turns that,
                // and any other failure, into null.
                return _sqlConnection.Get<T>(id);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        internal static async Task<T> GetByIdAsync<T>(string id) where T : BaseModel, new()
        {
            try
            {
                return await _sqlAsyncConnection.GetAsync<T>(id);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Inserts when Id is null or no stored row has that Id, otherwise updates; the existence
        /// check enumerates the table's rows until it finds the Id. With updateDates false, dates
        /// are filled only when missing. On insert both dates are set only if CreatedAt is null, so
        /// an item with CreatedAt but no UpdatedAt keeps UpdatedAt null.
        /// </summary>
        public static void Save<T>(T item, bool updateDates = true) where T : BaseModel, new()
        {
            if (item.Id == null || _sqlConnection.Table<T>().All(x => x.Id != item.Id))
            {
                // Keeps a caller-supplied Id that is not yet stored, so a record can be inserted
                // under a known Id; only a null Id gets a new Guid.
                item.Id ??= Guid.NewGuid().ToString();

                if (updateDates || item.CreatedAt == null)
                {
                    item.CreatedAt = DateTimeOffset.Now;
                    item.UpdatedAt = DateTimeOffset.Now;
                }

                _sqlConnection.Insert(item);
            }
            else
            {
                if (updateDates || item.UpdatedAt == null)
                {
                    item.UpdatedAt = DateTimeOffset.Now;
                }

                _sqlConnection.Update(item);
            }

            // Runs after the write, so DataManager lists are cleared only once the row is saved;
            // if Insert or Update throws, they stay as they were.
            UpdateDataManager(item);
        }

        /// <summary>
        /// Same as Save, but existence is checked against the caller's list instead of the
        /// database. That list must contain every stored row of T, or an Id that is stored but
        /// absent from the list leads to an Insert with an existing key.
        /// </summary>
        public static void Save<T>(T item, List<T> memory, bool updateDates = true) where T : BaseModel, new()
        {
            if (item.Id == null || memory.All(x => x.Id != item.Id))
            {
                item.Id ??= Guid.NewGuid().ToString();

                if (updateDates || item.CreatedAt == null)
                {
                    item.CreatedAt = DateTimeOffset.Now;
                    item.UpdatedAt = DateTimeOffset.Now;
                }

                _sqlConnection.Insert(item);
            }
            else
            {
                if (updateDates || item.UpdatedAt == null)
                {
                    item.UpdatedAt = DateTimeOffset.Now;
                }

                _sqlConnection.Update(item);
            }

            UpdateDataManager(item);
        }

        public static async Task SaveAsync<T>(T item, bool updateDates = true) where T : BaseModel, new()
        {
            // The existence check uses the synchronous connection, while the write goes through
            // the asynchronous one; both are opened on database.db3.
            if (item.Id == null || _sqlConnection.Table<T>().All(x => x.Id != item.Id))
            {
                item.Id ??= Guid.NewGuid().ToString();

                if (updateDates || item.CreatedAt == null)
                {
                    item.CreatedAt = DateTimeOffset.Now;
                    item.UpdatedAt = DateTimeOffset.Now;
                }

                await _sqlAsyncConnection.InsertAsync(item);
            }
            else
            {
                if (updateDates || item.UpdatedAt == null)
                {
                    item.UpdatedAt = DateTimeOffset.Now;
                }

                await _sqlAsyncConnection.UpdateAsync(item);
            }

            UpdateDataManager(item);
        }

        /// <summary>
        /// Chooses insert only when Id is null. A non-null Id always goes to Update, so an item
        /// whose Id is not yet stored is not inserted by this method.
        /// </summary>
        public static void Update<T>(T item, bool updateDates = true) where T : BaseModel, new()
        {
            if (item.Id == null)
            {
                item.Id ??= Guid.NewGuid().ToString();

                if (updateDates || item.CreatedAt == null)
                {
                    item.CreatedAt = DateTimeOffset.Now;
                    item.UpdatedAt = DateTimeOffset.Now;
                }

                _sqlConnection.Insert(item);
            }
            else
            {
                if (updateDates || item.UpdatedAt == null)
                {
                    item.UpdatedAt = DateTimeOffset.Now;
                }

                _sqlConnection.Update(item);
            }

            UpdateDataManager(item);
        }


        internal static TableQuery<T> GetTable<T>() where T : new()
        {
            return _sqlConnection.Table<T>();
        }

        internal static AsyncTableQuery<T> GetTableAsync<T>() where T : new()
        {
            return _sqlAsyncConnection.Table<T>();
        }

        internal static List<T> GetAll<T>() where T : new()
        {
            return _sqlConnection.Table<T>().ToList();
        }

        internal static async Task<List<T>> GetAllAsync<T>() where T : new()
        {
            return await _sqlAsyncConnection.Table<T>().ToListAsync();
        }

        internal static int Delete<T>(T item)
        {
            // The cache is cleared before the row is removed, so it is cleared even if Delete then
            // throws; the return value is the number of rows deleted.
            UpdateDataManager(item);
            return _sqlConnection.Delete(item);
        }

        internal static int GetCount<T>() where T : BaseModel, new()
        {
            return _sqlConnection.Table<T>().Count();
        }

        internal static List<Tags> GetTagsPerNote(string noteId)
        {
            // Collects the tag ids linked to the note through NoteTags; the second query returns
            // the Tags rows whose Id is among them, with no ordering applied.
            var listOfTags = _sqlConnection.Table<NoteTags>().Where(x => x.NoteId == noteId).Select(x => x.TagId);
            return _sqlConnection.Table<Tags>().Where(x => listOfTags.Contains(x.Id)).ToList();
        }

        /// <summary>
        /// Same lookup as GetTagsPerNote for a caller that already holds the tag ids.
        /// </summary>
        internal static List<Tags> GetTagsPerNoteTags(List<string> listOfTags)
        {
            return _sqlConnection.Table<Tags>().Where(x => listOfTags.Contains(x.Id)).ToList();
        }


        /// <summary>
        /// Empties every content table but leaves Backup rows. Only DataManager.Tags is cleared,
        /// and no MyController reset flags are raised here.
        /// </summary>
        internal static void RemoveAllData()
        {
            _sqlConnection.DeleteAll<Note>();
            _sqlConnection.DeleteAll<NoteItem>();
            _sqlConnection.DeleteAll<NoteTags>();
            _sqlConnection.DeleteAll<NoteImage>();
            _sqlConnection.DeleteAll<NoteAudio>();
            _sqlConnection.DeleteAll<Tags>();
            _sqlConnection.DeleteAll<Notification>();

            DataManager.Tags.ClearList();
        }

        internal static void UpdateDataManager<T>(T item)
        {
            // Branches on the runtime type. Tags and NoteTags raise both reset flags, the other
            // listed types raise only ShouldResetNotes, and any other type, such as Backup,
            // changes nothing.
            if (item is Tags)
            {
                DataManager.Tags.ClearList();
                MyController.ShouldResetNotes = true;
                MyController.ShouldResetTags = true;
            }
            else if (item is NoteTags)
            {
                DataManager.NoteTags.ClearList();
                MyController.ShouldResetNotes = true;
                MyController.ShouldResetTags = true;
            }
            else if (item is NoteItem)
            {
                DataManager.NoteItem.ClearList();
                MyController.ShouldResetNotes = true;
            }
            else if (item is NoteImage)
            {
                DataManager.NoteImage.ClearList();
                MyController.ShouldResetNotes = true;
            }
            else if (item is NoteAudio)
            {
                DataManager.NoteAudio.ClearList();
                MyController.ShouldResetNotes = true;
            }
            else if (item is Notification)
            {
                DataManager.Notification.ClearList();
                MyController.ShouldResetNotes = true;
            }
            else if (item is Note)
            {
                DataManager.Notification.ClearList();
                MyController.ShouldResetNotes = true;
            }
        }
    }
}
