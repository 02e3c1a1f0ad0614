/*
 * Android launcher activity for the app. It initialises Essentials, the dialog and popup plugins
 * and Xamarin.Forms in turn, then starts the shared App with any reminder request carried by the
 * launching intent. Because of the listed configuration changes, Android does not recreate the
 * activity on rotation, resizing or a UI mode switch, so the Forms application keeps running.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.LocalNotification;
using Xamarin.Forms.Platform.Android;

namespace SafeNotes.Droid
{
    [Activity(Label = "Safe Notes", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            UserDialogs.Init(this);
            Rg.Plugins.Popup.Popup.Init(this);
            // Forms must be initialised before LoadApplication constructs App.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // A start from a tapped reminder carries the reminder for the app to show.
            LoadApplication(new App(Intent?.GetStringExtra(NotificationCenter.ReturnRequest)));
        }
    }
}
