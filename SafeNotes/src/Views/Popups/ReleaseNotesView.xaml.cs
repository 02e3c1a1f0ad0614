/*
 * Popup content view that builds its compiled XAML layout, then binds it to the release-notes view
 * model supplied by the caller.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafeNotes.ViewModels.Popups;

namespace SafeNotes.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReleaseNotesView : ContentView
    {
        public ReleaseNotesView(ReleaseNotesViewModel context)
        {
            InitializeComponent();
			// Bindings declared in the XAML resolve against this caller-supplied view model.
			BindingContext = context;
        }
    }
}
