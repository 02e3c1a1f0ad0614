/*
 * Each command of the about page is built once in the constructor and delegates to app logic or
 * the Xamarin.Essentials e-mail composer.
 */
using SafeNotes.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// The about page: rate the app, open its store page, write an e-mail.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AboutUsViewModel : BaseViewModel
    {
        public Command RateCommand { get; }
        public Command OpenStoreCommand { get; }
        public Command WriteMeCommand { get; }

        public AboutUsViewModel()
        {
            RateCommand = new Command(async () => await Logic.OpenRatingUrl(true));
            OpenStoreCommand = new Command(Logic.OpenStore);
            // Sets no recipient, only a subject of "Safe Notes " followed by the version string.
            WriteMeCommand = new Command(async () => await Email.ComposeAsync(new EmailMessage { Subject = "Safe Notes " + AppInfo.VersionString }));
        }
    }
}
