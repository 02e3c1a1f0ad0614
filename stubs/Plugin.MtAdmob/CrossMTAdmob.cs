// Stand-in for MarcTron.Plugin.CrossMTAdmob (Plugin.MtAdmob, not served here): ads are not rebuilt; nothing loads or shows, calls are recorded in AdsStandIn.
using System;
using System.Collections.Generic;

namespace MarcTron.Plugin
{
    public static class CrossMTAdmob
    {
        public static bool IsSupported => true;

        public static IMTAdmob Current => AdsStandIn.Admob;
    }

    /// <summary>
    /// The ads service as the app sees it. No interstitial is ever loaded, so none is shown and the
    /// interstitial events never fire.
    /// </summary>
    public interface IMTAdmob
    {
        bool UserPersonalizedAds { get; set; }

        bool IsEnabled { get; set; }

        string AdsId { get; set; }

        List<string> TestDevices { get; set; }

        event EventHandler OnInterstitialOpened;

        event EventHandler OnInterstitialClosed;

        void LoadInterstitial(string adUnitId);

        void ShowInterstitial();

        bool IsInterstitialLoaded();
    }

    internal class MTAdmobStandIn : IMTAdmob
    {
        public bool UserPersonalizedAds { get; set; }

        public bool IsEnabled { get; set; } = true;

        public string AdsId { get; set; }

        public List<string> TestDevices { get; set; }

        public event EventHandler OnInterstitialOpened;

        public event EventHandler OnInterstitialClosed;

        public void LoadInterstitial(string adUnitId)
        {
            AdsStandIn.InterstitialLoads.Add(adUnitId);
        }

        public void ShowInterstitial()
        {
            AdsStandIn.InterstitialShows++;
        }

        public bool IsInterstitialLoaded()
        {
            return false;
        }
    }
}
