/*
 * Code-behind for a content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class NoteContextView : ContentView
    {
        public NoteContextView()
        {
            // Builds the XAML-defined children; call it before touching them.
            InitializeComponent();
        }
    }
}
