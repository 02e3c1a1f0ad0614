/*
 * Saves the user's answer on personalized ads from a popup: each button stores 1 or 0 in settings,
 * passes it to the AdMob plugin where supported, then closes the popup.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class AskConsent
    {
        public AskConsent()
        {
            InitializeComponent();

        }

        private void ButtonYes_OnClicked(object sender, EventArgs e)
        {
            Helpers.Settings.UsePersonalizedAds = 1;
            // The plugin flag is read back from the stored setting, so plugin and settings agree;
            // here it becomes true.
            if (MarcTron.Plugin.CrossMTAdmob.IsSupported) MarcTron.Plugin.CrossMTAdmob.Current.UserPersonalizedAds = Helpers.Settings.UsePersonalizedAds == 1;

            PopupNavigation.Instance.PopAsync(true);

        }

        private void ButtonNo_OnClicked(object sender, EventArgs e)
        {
            Helpers.Settings.UsePersonalizedAds = 0;
            // Same derivation as the Yes handler; storing 0 makes the plugin flag false.
            if (MarcTron.Plugin.CrossMTAdmob.IsSupported) MarcTron.Plugin.CrossMTAdmob.Current.UserPersonalizedAds = Helpers.Settings.UsePersonalizedAds == 1;
            PopupNavigation.Instance.PopAsync(true);

        }
    }
}
