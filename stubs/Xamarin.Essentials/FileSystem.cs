// Stand-in for Xamarin.Essentials.FileSystem (off a device the package throws): the Android host's files and cache folders.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Android.App.Application.Context.FilesDir.Path;

        public static string CacheDirectory => Android.App.Application.Context.CacheDir.Path;
    }
}
