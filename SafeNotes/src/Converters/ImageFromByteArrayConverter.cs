using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Converters
{
    /// <summary>
    /// Turns a stored photo into an ImageSource. The value is the Base64 text that
    /// NoteImage.LazyDataImage returns, or the raw bytes. Null, empty or text that is not Base64
    /// gives null, so the image stays empty rather than the binding failing.
    /// The optional parameter (e.g. "60" for the note card thumbnails) is the size the caller shows
    /// the image at; the view's own Width/HeightRequest already scale it, so the full image is
    /// handed on unchanged.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ImageFromByteArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte[] bytes = value as byte[];
            if (value is string base64 && !string.IsNullOrEmpty(base64))
            {
                try
                {
                    bytes = System.Convert.FromBase64String(base64);
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            if (bytes == null || bytes.Length == 0)
                return null;

            // Each load gets its own stream, since the image may read the source more than once.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
