/*
 * Builds a list of other mobile apps from a JSON file embedded in the assembly, keeps only the
 * apps with a link for the running platform, and opens a chosen app's link in the browser through
 * GoToStoreCommand.
 */
using Newtonsoft.Json;
using SafeNotes.Helpers;
using SafeNotes.Models;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Text;
using SafeNotes.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System;

namespace SafeNotes.ViewModels
{
    [Preserve(AllMembers = true)]
    internal class OtherAppsViewModel : BaseViewModel
    {
        private List<MobileApp> m_apps;

        private Command m_goToStoreCommand;

        public List<MobileApp> Apps
        {
            get => m_apps; set
            {
                if (m_apps == value)
                    return;
                m_apps = value;
                OnPropertyChanged(nameof(Apps));
            }
        }

        public Command GoToStoreCommand
        {
            get => m_goToStoreCommand; set
            {
                if (m_goToStoreCommand == value)
                    return;
                m_goToStoreCommand = value;
                OnPropertyChanged(nameof(GoToStoreCommand));
            }
        }

        public OtherAppsViewModel()
        {
            GoToStoreCommand = new Command(async p => await GoToStore(p), p => !IsBusy);

            Apps = new List<MobileApp>();

            // When StreamToBytes returns null, Apps stays an empty list.
            byte[] bytes = Utils.StreamToBytes(Assembly.GetExecutingAssembly().GetManifestResourceStream("SafeNotes.Assets.apps.json"));

            if (bytes != null)
            {
                string input = Encoding.UTF8.GetString(bytes);
                // Drops the first character of the decoded text; the rest, from index 1 to the
                // end, is parsed as the JSON list.
                input = input.Substring(1, input.Length - 1);

                var result = JsonConvert.DeserializeObject<List<MobileApp>>(input);

                // Entries without a link for the running platform are removed; on any platform
                // other than Android and iOS, the whole list is kept.
                if (Device.RuntimePlatform == Device.Android)
                    result.RemoveAll(x => string.IsNullOrEmpty(x.LinkDroid));
                
                if (Device.RuntimePlatform == Device.iOS)
                    result.RemoveAll(x => string.IsNullOrEmpty(x.LinkiOS));

                Apps.AddRange(result);
            }
        }

        public override void OnResetProperty()
        {
            base.OnResetProperty();
            GoToStoreCommand.ChangeCanExecute();
        }

        private async Task GoToStore(object o)
        {
            if (o is MobileApp app)
            {
                // Raised while the browser opens, so the command's !IsBusy check turns false and
                // repeated taps are refused.
                IsBusy = true;
                await Browser.OpenAsync(new Uri(app.Link));
                IsBusy = false;
            }
        }
    }
}
