/*
 * Code-behind for a XAML-compiled content view whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.TemplateView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClassicColorView : ContentView
    {
        public ClassicColorView()
        {
            InitializeComponent();
        }
    }
}
