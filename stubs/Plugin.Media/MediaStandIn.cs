// Stand-in for the device camera and gallery behind Plugin.Media: the person's choices come from a queue; photos are 64x64 white PNGs in $SAFENOTES_DATA/cache.
using System;
using System.Collections.Generic;
using System.IO;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class MediaStandIn
    {
        /// <summary>The device has a camera (IsCameraAvailable, IsTakePhotoSupported).</summary>
        public static bool HasCamera = true;

        /// <summary>Each camera or gallery visit takes the next number: how many photos the person takes or picks; 0 = cancels.
        /// Taking or picking one photo counts any number above 0 as one.</summary>
        public static readonly Queue<int> Photos = new Queue<int>();

        /// <summary>Paths of the placeholder photos handed to the app, in order.</summary>
        public static readonly List<string> Files = new List<string>();

        private static int _count;

        public static void Reset()
        {
            HasCamera = true;
            lock (Photos)
            {
                Photos.Clear();
                Files.Clear();
            }
        }

        internal static List<MediaFile> NextPhotos(string source)
        {
            var result = new List<MediaFile>();
            lock (Photos)
            {
                if (Photos.Count == 0)
                    throw new InvalidOperationException("MediaStandIn.Photos is empty: nothing says what the person does in the " + source + ".");
                var count = Photos.Dequeue();
                var cache = Directory.CreateDirectory(Path.Combine(Android.AndroidStandIn.DataFolder, "cache")).FullName;
                for (var i = 0; i < count; i++)
                {
                    var path = Path.Combine(cache, $"{source}-{DateTime.Now.Ticks}-{++_count}.png");
                    File.WriteAllBytes(path, WhitePng);
                    Files.Add(path);
                    result.Add(new MediaFile(path));
                }
            }
            return result;
        }

        // A 64x64 grey-scale 8-bit PNG, every pixel white.
        private static readonly byte[] WhitePng =
        {
            137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 64, 0, 0, 0, 64, 8, 0, 0, 0, 0, 143, 2, 46,
            2, 0, 0, 0, 41, 73, 68, 65, 84, 120, 218, 237, 204, 65, 17, 0, 0, 12, 2, 32, 251, 151, 214, 16, 251, 237, 32, 0,
            233, 81, 4, 2, 129, 64, 32, 16, 8, 4, 2, 129, 64, 32, 16, 124, 15, 6, 167, 11, 240, 226, 170, 240, 12, 50, 0, 0,
            0, 0, 73, 69, 78, 68, 174, 66, 96, 130
        };
    }
}
