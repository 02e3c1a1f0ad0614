// Stand-in for Xamarin.Essentials.FilePicker (off a device the package throws): the person's picks come from DeviceStandIn.FilePicks.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        // Null when the person cancels.
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            if (DeviceStandIn.FilePicks.Count == 0)
            {
                throw new InvalidOperationException("The app opens the file picker, but DeviceStandIn.FilePicks is empty.");
            }
            var path = DeviceStandIn.FilePicks.Dequeue();
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }

    public class PickOptions
    {
    }

    /// <summary>
    /// Unlike the Essentials FileResult, this one exposes no FullPath or ContentType, only FileName
    /// and OpenReadAsync.
    /// </summary>
    public class FileResult
    {
        private readonly string _fullPath;

        internal FileResult(string fullPath)
        {
            _fullPath = fullPath;
        }

        public string FileName => Path.GetFileName(_fullPath);

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(_fullPath));
        }
    }
}
