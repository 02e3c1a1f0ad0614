// Stand-in for Android.Content (Xamarin.Android is not served): the app's folders, all under the data folder.
using System;
using System.IO;

namespace Android.Content
{
    public class Context
    {
        public Java.IO.File FilesDir => new Java.IO.File(AndroidStandIn.FilesFolder());

        public Java.IO.File CacheDir => Folder("cache");

        public Java.IO.File ExternalCacheDir => Folder("external", "cache");

        // One entry per storage volume; this device has one.
        public Java.IO.File[] GetExternalFilesDirs(string type)
        {
            return new[] { Folder("external", "files", type ?? "") };
        }

        private static Java.IO.File Folder(params string[] parts)
        {
            var path = Path.Combine(AndroidStandIn.DataFolder, Path.Combine(parts));
            return new Java.IO.File(Directory.CreateDirectory(path).FullName);
        }
    }

    /// <summary>What an activity was started with: here only its string extras.</summary>
    public class Intent
    {
        private readonly System.Collections.Generic.Dictionary<string, string> extras = new System.Collections.Generic.Dictionary<string, string>();

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value : null;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800
    }
}
