using SafeNotes.LifeCycle;
using SafeNotes.Resources;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes
{
    public partial class App : Application
    {
        /// <summary>
        /// Read once at type load, so later rotation or display changes aren't reflected.
        /// </summary>
        public static DisplayInfo MainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        public static double FontResizeMultiplier = GetFontResizeMultiplier();
        public App()
        {
            InitializeComponent();
            // Any property change resets the culture, so resource text follows the language the
            // user picks.
            LocalizationResourceManager.Current.PropertyChanged += (_, __) => AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture;
        }
    }
}
