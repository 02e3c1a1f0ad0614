// Stand-in for Syncfusion.Licensing (not served here): records the key it is given; it never validates one.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            SyncfusionStandIn.RegisteredLicenseKeys.Add(licenseKey);
        }
    }
}
