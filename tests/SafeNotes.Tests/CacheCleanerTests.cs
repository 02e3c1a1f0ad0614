/*
 * Builds a cache folder and a files folder under the app's external folder, runs Utils.CleanCache
 * and checks which entries are left. The cache is emptied completely, subfolders included. In the
 * files folder the database, recordings and backups stay, while the .pdf files are removed, both
 * at the top level and inside a subfolder.
 */
using System.IO;
using System.Linq;
using SafeNotes.Helpers;
using Xunit;

namespace SafeNotes.Tests
{
    public class CacheCleanerTests
    {
        [Fact]
        public void CleaningEmptiesTheCacheAndKeepsTheDatabaseRecordingsAndBackupsOfTheFilesFolder()
        {
            var data = AppHost.Start();
            // Parent of the created pictures folder is the cache folder itself, so cache names the
            // folder that must end up empty.
            var cache = Directory.CreateDirectory(Path.Combine(data, "external", "cache", "pictures")).Parent.FullName;
            File.WriteAllText(Path.Combine(cache, "pictures", "photo.png"), "x");
            File.WriteAllText(Path.Combine(cache, "note.wav"), "x");
            var files = Directory.CreateDirectory(Path.Combine(data, "external", "files", "sub")).Parent.FullName;
            foreach (var name in new[] { "database.db3", "memo.wav", "backup.snb", "export.pdf", "sub/old.wav", "sub/old.pdf" })
                File.WriteAllText(Path.Combine(files, name), "x");

            Utils.CleanCache();

            Assert.Empty(Directory.GetFileSystemEntries(cache));
            // Only export.pdf is gone from the top level; sub survives, because it still holds
            // old.wav.
            Assert.Equal(new[] { "backup.snb", "database.db3", "memo.wav", "sub" }, Directory.GetFileSystemEntries(files).Select(Path.GetFileName).OrderBy(x => x));
            Assert.Equal(new[] { "old.wav" }, Directory.GetFileSystemEntries(Path.Combine(files, "sub")).Select(Path.GetFileName));
            // The database in the internal files folder is left alone by the cleaning.
            Assert.True(File.Exists(Path.Combine(data, "files", "database.db3")));
        }
    }
}
