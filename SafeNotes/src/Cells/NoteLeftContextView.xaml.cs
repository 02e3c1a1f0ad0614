/*
 * Code-behind for a ContentView whose layout lives in XAML compiled at build time; it adds no
 * logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafeNotes.ViewModels;

namespace SafeNotes.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoteLeftContextView : ContentView
    {
        public NoteLeftContextView()
        {
            // Builds the controls declared in the paired XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
