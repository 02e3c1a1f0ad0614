// Stand-in for MarcTron.Plugin.Controls.MTAdView (Plugin.MtAdmob, not served here): an empty banner view that never loads an ad.
using System;
using MarcTron.Plugin.Extra;
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    /// <summary>
    /// No ad is ever requested, so none of the events fire.
    /// </summary>
    public class MTAdView : View
    {
        public static readonly BindableProperty AdSizeProperty =
            BindableProperty.Create("AdSize", typeof(BannerSize), typeof(MTAdView), BannerSize.Smart);

        public static readonly BindableProperty AutoSizeProperty =
            BindableProperty.Create("AutoSize", typeof(bool), typeof(MTAdView), false);

        public BannerSize AdSize
        {
            get => (BannerSize)GetValue(AdSizeProperty);
            set => SetValue(AdSizeProperty, value);
        }

        public bool AutoSize
        {
            get => (bool)GetValue(AutoSizeProperty);
            set => SetValue(AutoSizeProperty, value);
        }

        public event EventHandler AdsLoaded;

        public event EventHandler<MTEventArgs> AdsFailedToLoad;

        public event EventHandler AdsOpened;

        public event EventHandler AdsClosed;
    }
}
