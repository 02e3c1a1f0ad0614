// Stand-in for Android.Runtime (Xamarin.Android is not served): resource ids need no update off a device.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
