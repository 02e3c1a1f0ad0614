using System.Threading.Tasks;
using Xamarin.Forms;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// Navigation of the page that shows the view model; BasePage sets it.
    /// </summary>
    public class NavigationViewModelBase
    {
        public INavigation Navigation { get; set; }

        public Task PushAsync(Page page)
        {
            return Navigation.PushAsync(page);
        }
    }
}
