/*
 * Xamarin.Forms page that hands its view model to BasePage, then builds its compiled XAML
 * controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafeNotes.Interfaces;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnlockProPage : BasePage
    {
        public UnlockProPage(IBaseViewModel baseViewModel) : base(baseViewModel)
        {
            InitializeComponent();
        }
    }
}
