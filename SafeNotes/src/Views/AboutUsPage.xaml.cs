/*
 * Sets up the about page by loading its markup, recoloring the navigation bar and hiding one
 * element on iOS.
 */
using SafeNotes.Helpers;
using SafeNotes.Interfaces;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    public partial class AboutUsPage : BasePage
    {
        public AboutUsPage(IBaseViewModel baseViewModel) : base(baseViewModel)
        {
            InitializeComponent();
            Utils.SetNavigationBarColor();

            // UnlimitedOffer is created by InitializeComponent, so this check must come after it.
            if (Device.RuntimePlatform == Device.iOS)
            {
                UnlimitedOffer.IsVisible = false;
            }
        }
    }
}
