using Xamarin.Forms;

namespace SafeNotes.Controls
{
    /// <summary>
    /// The note title entry (NotePage.xaml). Has no behaviour beyond Entry; it exists only as a
    /// distinct type.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
