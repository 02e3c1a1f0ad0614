using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Converters
{
    /// <summary>
    /// Negates a bool in both directions. A value that is not a bool (null) counts as false, so
    /// it gives true.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class BoolInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
