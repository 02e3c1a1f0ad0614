using SafeNotes.Helpers;
using SafeNotes.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// The help page. Going on stops it showing at start-up; at start-up it goes on to the PIN or
    /// the main page as App chooses, otherwise back to the page that opened it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class HelpViewModel : BaseViewModel
    {
        private readonly bool _isStartup;

        public Command ContinueCommand { get; }

        public HelpViewModel(bool isStartup)
        {
            _isStartup = isStartup;
            ContinueCommand = new Command(async () =>
            {
                Settings.ShowHelpPageAtStartup = false;
                if (_isStartup)
                    Application.Current.MainPage = new NavigationPage(!Settings.DisablePIN ? PageFactory.GetSignIn() : new MainMDPage());
                else
                    await Navigation.PopAsync();
            });
        }
    }
}
