// Stand-in for MarcTron.Plugin.Extra (Plugin.MtAdmob, not served here): banner sizes and the failure event arguments.
using System;

namespace MarcTron.Plugin.Extra
{
    public enum BannerSize
    {
        Smart
    }

    public class MTEventArgs : EventArgs
    {
    }
}
