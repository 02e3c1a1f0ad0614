/*
 * Loads this view's compiled XAML, then makes the caller-supplied view model its binding context.
 */
using Rg.Plugins.Popup.Extensions;
using SafeNotes.ViewModels.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerView : ContentView
    {
        public ColorPickerView(ColorPickerViewModel context)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, once the XAML's elements exist.
            BindingContext = context;
        }
    }
}
