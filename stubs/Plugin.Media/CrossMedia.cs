// Stand-in for Plugin.Media (Xam.Plugin.Media is not served here): camera and gallery give blank PNG photos; MediaStandIn says whether the person takes, picks or cancels.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        public bool IsCameraAvailable => MediaStandIn.HasCamera;

        public bool IsTakePhotoSupported => MediaStandIn.HasCamera;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        // null when the person closes the camera without a photo.
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(MediaStandIn.NextPhotos("camera").FirstOrDefault());
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(MediaStandIn.NextPhotos("gallery").FirstOrDefault());
        }

        public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null)
        {
            var photos = MediaStandIn.NextPhotos("gallery");
            return Task.FromResult(photos.Count == 0 ? null : photos);
        }
    }
}
