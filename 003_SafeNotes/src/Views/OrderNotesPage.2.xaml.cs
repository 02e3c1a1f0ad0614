using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Strings;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderNotesPage : BasePage
    {
        public OrderNotesPage()
        {
            // Builds the XAML-declared controls, which stay null until this call, so it must come
            // first.
            InitializeComponent();
        }
    }
}
