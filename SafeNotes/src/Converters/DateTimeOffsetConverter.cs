using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Converters
{
    /// <summary>
    /// Turns a DateTimeOffset (DriveItem.LastModifiedDateTime) into the same moment as a local
    /// DateTime, which the binding's StringFormat then formats. Anything else passes through.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DateTimeOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTimeOffset offset ? offset.LocalDateTime : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
