/*
 * Content view that builds its compiled XAML layout and binds it to the SafeCodeViewModel it is
 * given.
 */
using SafeNotes.ViewModels.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SafeCodeView : ContentView
    {
        public SafeCodeView(SafeCodeViewModel context)
        {
            InitializeComponent();
            // Child controls inherit this context for their bindings.
            BindingContext = context;
        }
    }
}
