/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.TemplateView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClassicColorView2 : ContentView
    {
        public ClassicColorView2()
        {
            // Builds the child elements declared in the view's XAML.
            InitializeComponent();
        }
    }
}
