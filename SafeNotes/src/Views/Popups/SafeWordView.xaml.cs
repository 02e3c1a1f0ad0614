/*
 * Popup view whose compiled XAML binds to the view model given at construction.
 */
using SafeNotes.ViewModels.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SafeWordView : ContentView
    {
        public SafeWordView(SafeWordViewModel context)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML's bindings resolve against this view
            // model.
            BindingContext = context;
        }
    }
}
