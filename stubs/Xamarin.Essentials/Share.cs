// Stand-in for Xamarin.Essentials.Share (off a device the package throws): the share sheet records each request in DeviceStandIn.Shares.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike Essentials, there are no RequestAsync(string) or RequestAsync(string, string)
    /// overloads and no request for several files.
    /// </summary>
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // Essentials rejects a text request that has neither Text nor Uri; this stub makes no
            // such check and records any non-null request, even one with no text.
            DeviceStandIn.Shares.Add(request);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (request.File == null)
            {
                throw new ArgumentException("File must not be null.", nameof(request));
            }
            if (!System.IO.File.Exists(request.File.FullPath))
            {
                throw new FileNotFoundException("The file to share does not exist.", request.File.FullPath);
            }
            DeviceStandIn.Shares.Add(request);
            return Task.CompletedTask;
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }

        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Subject { get; set; }

        public string Text { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFileRequest()
        {
        }

        public ShareFileRequest(string title, ShareFile file)
        {
            Title = title;
            File = file;
        }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
            : this(fullPath, null)
        {
        }

        public ShareFile(string fullPath, string contentType)
        {
            if (fullPath == null)
            {
                throw new ArgumentNullException(nameof(fullPath));
            }
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentException("The file path cannot be an empty string.", nameof(fullPath));
            }
            FullPath = fullPath;
            ContentType = contentType;
        }

        public string FullPath { get; }

        public string ContentType { get; }
    }
}
