/*
 * Xamarin.Forms view whose content is defined entirely in compiled XAML, adding no code-side
 * behavior.
 */
using SafeNotes.Converters;
using SafeNotes.Helpers;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.ViewParts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AudioRecorderView : ContentView
	{
		public AudioRecorderView()
		{
			// Builds the XAML-declared child elements; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
