// Stand-in for Plugin.Media.Abstractions (Xam.Plugin.Media is not served here): the options the app passes and the photo file it gets.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        /// <summary>
        /// The plugin's PhotoSize also has Large, Full, Custom and MaxWidthHeight; only Small and
        /// Medium exist here.
        /// </summary>
        Small,
        Medium
    }

    public enum CameraDevice
    {
        Rear
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public CameraDevice DefaultCamera { get; set; }

        public bool RotateImage { get; set; }

        public bool SaveMetaData { get; set; }

        public bool AllowCropping { get; set; }

        public int CompressionQuality { get; set; }

        public int CustomPhotoSize { get; set; }

        public bool SaveToAlbum { get; set; }
    }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; }

        public int CustomPhotoSize { get; set; }
    }

    public class MediaFile
    {
        private readonly string _path;

        internal MediaFile(string path)
        {
            _path = path;
        }

        public Stream GetStream()
        {
            return File.OpenRead(_path);
        }
    }
}
