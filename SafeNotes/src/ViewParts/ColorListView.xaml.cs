/*
 * A reusable Xamarin.Forms content view whose layout comes from its compiled XAML markup.
 */
using SafeNotes.TemplateView;
using SafeNotes.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.ViewParts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorListView : ContentView
    {
        public ColorListView()
        {
            // Builds the elements declared in XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
