/*
 * Builds a data template that yields a zero-margin MTAdView with smart banner sizing and auto-size
 * enabled.
 */
using MarcTron.Plugin.Controls;
using MarcTron.Plugin.Extra;

using Rg.Plugins.Popup.Extensions;

using SafeNotes.Services;

using Xamarin.Forms;

#pragma warning disable 1591

namespace SafeNotes.Views
{
    public partial class OrderNotesPage : BasePage
    {
        private static DataTemplate CreateAdViewTemplate()
        {
            // The lambda runs each time the template creates content, so every templated item gets
            // its own ad view instead of sharing one.
            return new DataTemplate(() =>
            {
                var adView = new MTAdView
                {
                    Margin = new Thickness(0)
                };
                adView.SetValue(MTAdView.AdSizeProperty, BannerSize.Smart);
                adView.SetValue(MTAdView.AutoSizeProperty, true);
                return adView;
            });
        }
    }
}
