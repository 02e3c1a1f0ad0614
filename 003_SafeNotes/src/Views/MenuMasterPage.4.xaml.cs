using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafeNotes.ViewModels;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.SfPicker.XForms;
using System.Linq.Expressions;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuMasterPage : BasePage
    {
        public MenuMasterPage()
        {
            // InitializeComponent must run first so the XAML-defined controls exist before
            // bindings resolve against the new context.
            InitializeComponent();

            // Each page instance gets its own view model.
            BindingContext = new MenuMasterViewModel();
        }
    }
}
