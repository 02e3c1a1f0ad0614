// Stand-in for Android.OS.Bundle (Xamarin.Android is not served): the saved state handed to OnCreate.
namespace Android.OS
{
    public class Bundle
    {
    }
}
