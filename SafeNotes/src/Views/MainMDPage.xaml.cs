using Xamarin.Forms.Xaml;
using SafeNotes.ViewModels;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMDPage : FlyoutPage
    {
        public MainMDPage()
        {
            InitializeComponent();

            Flyout = PageFactory.GetMenuPage();
            // Reads tags from the flyout assigned above, passing null when its context isn't a
            // MenuViewModel.
            Detail = new NavigationPage(PageFactory.GetNotesPage((Flyout.BindingContext as MenuViewModel)?.AvailableTags, (Flyout.BindingContext as MenuViewModel)?.SelectedTags));
            // The flyout appears only once, so the menu reads its state again each time it is opened.
            IsPresentedChanged += (sender, e) =>
            {
                if (IsPresented)
                    (Flyout.BindingContext as MenuViewModel)?.OnAppearing();
            };
        }
    }
}
