using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Converters
{
    /// <summary>
    /// Turns a stored hex colour string ("#RRGGBB" or "#AARRGGBB") into a Color. A null or empty
    /// string gives Color.Default, as does a string Color.FromHex cannot read.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string hex && !string.IsNullOrEmpty(hex) ? Color.FromHex(hex) : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
