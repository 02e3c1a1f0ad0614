// Stand-in for Xamarin.Essentials.DeviceDisplay and Connectivity (off a device the package throws): set by DeviceStandIn.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => DeviceStandIn.Display;
    }

    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        // In pixels.
        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceStandIn.NetworkAccess;
    }

    /// <summary>
    /// The Essentials enum also has Local and ConstrainedInternet, which are missing here, so only
    /// Unknown, None and Internet can be reported.
    /// </summary>
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Internet = 4
    }
}
