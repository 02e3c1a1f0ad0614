// Stand-in control for the Plugin.MtAdmob stand-in: records the interstitials the app asks to load or show.
using System.Collections.Generic;

namespace MarcTron.Plugin
{
    public static class AdsStandIn
    {
        internal static IMTAdmob Admob = new MTAdmobStandIn();

        /// <summary>Ad unit ids passed to LoadInterstitial, in order.</summary>
        public static readonly List<string> InterstitialLoads = new List<string>();

        /// <summary>Number of ShowInterstitial calls.</summary>
        public static int InterstitialShows;

        /// <summary>Clears the records and gives CrossMTAdmob.Current fresh settings and no event handlers.</summary>
        public static void Reset()
        {
            InterstitialLoads.Clear();
            InterstitialShows = 0;
            Admob = new MTAdmobStandIn();
        }
    }
}
