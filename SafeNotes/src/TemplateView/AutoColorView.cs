/*
 * A Xamarin.Forms content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.TemplateView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AutoColorView : ContentView
    {
        public AutoColorView()
        {
            // Builds the XAML-declared content; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
