/*
 * Builds a view from its compiled XAML layout and binds it to the BackupOptionViewModel instance
 * that the caller passes in.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafeNotes.ViewModels.Popups;

namespace SafeNotes.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupOptionView : ContentView
    {
        public BackupOptionView(BackupOptionViewModel context)
        {
            InitializeComponent();

            // Bindings declared in the XAML resolve against this view model, which the caller
            // creates and owns.
            BindingContext = context;
        }
    }
}
