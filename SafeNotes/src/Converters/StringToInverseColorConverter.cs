using System;
using System.Globalization;
using SafeNotes.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Converters
{
    /// <summary>
    /// Turns a background hex colour string into a text colour that stays readable on it, through
    /// Logic.GetContrast. A null or empty string gives the "PrimaryTextColor" resource, as
    /// Tags.InverseColor does.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class StringToInverseColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string hex) || string.IsNullOrEmpty(hex))
                return (Color)Application.Current.Resources["PrimaryTextColor"];

            return Logic.GetContrast(Color.FromHex(hex), true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
