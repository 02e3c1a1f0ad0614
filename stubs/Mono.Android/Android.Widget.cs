// Stand-in for Android.Widget (Xamarin.Android is not served): imported by 004's files, none of its widgets is used.
namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }
}
