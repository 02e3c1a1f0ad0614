using SafeNotes.Interfaces;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    /// <summary>
    /// The notes list, bound to NotesViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesPage : BasePage
    {
        public NotesPage(IBaseViewModel context) : base(context)
        {
            InitializeComponent();
        }
    }
}
