/*
 * Empties the app's external storage on Android and is registered through the Xamarin.Forms
 * dependency attribute as the ICacheCleaner implementation. One recursive helper serves both
 * passes, and a flag picks which files it may delete.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using SafeNotes.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(SafeNotes.Droid.Implementations.CacheCleaner))]
namespace SafeNotes.Droid.Implementations
{
    public class CacheCleaner : ICacheCleaner
    {
        public void CleanExternalCache()
        {
            var javaExternalCacheDir = Application.Context.ExternalCacheDir;
            // The cache directory itself stays, and everything inside it is deleted.
            if (javaExternalCacheDir != null && javaExternalCacheDir.Exists())
            {
                DeleteRecursivelyJavaIo(javaExternalCacheDir);
            }
            
            // Passing null gets the root of each external files directory. The array may hold null
            // for a storage volume that isn't available.
            var javaExternalFilesDirs = Application.Context.GetExternalFilesDirs(null);

            if (javaExternalFilesDirs != null)
            {
                foreach (var javaExternalFilesDir in javaExternalFilesDirs)
                {
                    if (javaExternalFilesDir != null && javaExternalFilesDir.Exists())
                    {
                        // A directory whose path equals the Xamarin.Essentials app data path is
                        // skipped entirely.
                        if (javaExternalFilesDir.Path != FileSystem.AppDataDirectory)
                        {
                            DeleteRecursivelyJavaIo(javaExternalFilesDir, false);
                        }
                    }
                }
            }
        }

        private void DeleteRecursivelyJavaIo(Java.IO.File dir, bool isCache = true)
        {
            var files = dir.ListFiles();
            foreach (var file in files)
            {
                if (file.IsDirectory)
                {
                    // Subfolders keep the same rule, so the database, .wav and .snb files stay
                    // in them too.
                    DeleteRecursivelyJavaIo(file, isCache);
                    // Deleted after its contents, since a non-empty directory won't delete; one
                    // that holds kept files stays.
                    file.Delete();
                }
                else
                {
                    // An exception from one file is caught, so the rest of the listing is still
                    // processed.
                    try
                    {
                        // With isCache true every file goes. Otherwise notes.snb, clip.wav and
                        // database.db3 stay while other.txt is deleted; because matching is by
                        // substring, a.wav.bak also stays.
                        if (isCache || (file.Name != "database.db3" && 
                                        !file.Name.Contains(".wav") && 
                                        !file.Name.Contains(".snb")))
                            file.Delete();
                    }
                    catch (Exception e)
                    {
                    }
                }
            } 
        }
    }
}
