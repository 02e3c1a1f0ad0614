/*
 * Code-behind for a compiled XAML view, where InitializeComponent builds the controls declared in
 * its markup.
 */
using SafeNotes.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.TemplateView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickColorView : ContentView
    {
        public PickColorView()
        {
            InitializeComponent();
        }
    }
}
