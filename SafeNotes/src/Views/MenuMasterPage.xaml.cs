using SafeNotes.Interfaces;
using SafeNotes.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    /// <summary>
    /// Interaction logic for MenuMasterPage.xaml
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuMasterPage : BasePage
    {
        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public MenuMasterPage(IBaseViewModel context = null) : base(context ?? new MenuViewModel())
        {
            // Builds the menu in code; the null-coalesced context has already reached the
            // base constructor, so a null argument falls back to a new MenuViewModel.
            BuildLayout();
            // A flyout page must have a title.
            this.SetBinding(TitleProperty, nameof(MenuViewModel.Title));
        }
        #endregion
    }
}
