// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity (Xamarin.Android is not served): hosts the app headless.
using System;
using System.ComponentModel;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Runs the loaded Application without rendering: LoadApplication makes it current, starts it
    /// and gives MainPage to a headless navigation that also gets later MainPage changes; pause and
    /// resume send sleep and resume once per switch.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        private Application _application;
        private HeadlessNavigation _navigation;
        private bool _sleeping;

        // The app becomes current, starts (OnStart) and shows its MainPage.
        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            if (_application != null)
            {
                _application.PropertyChanged -= OnApplicationPropertyChanged;
            }
            Application.SetCurrentApplication(application);
            _application = application;
            _navigation = new HeadlessNavigation();
            application.NavigationProxy.Inner = _navigation;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.SendStart();
            _navigation.ShowMainPage(application.MainPage);
        }

        // The app goes to the background: Application.OnSleep.
        protected override void OnPause()
        {
            base.OnPause();
            if (_application != null && !_sleeping)
            {
                _sleeping = true;
                _application.SendSleep();
            }
        }

        // The app comes back: Application.OnResume.
        protected override void OnResume()
        {
            base.OnResume();
            if (_application != null && _sleeping)
            {
                _sleeping = false;
                _application.SendResume();
            }
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                _navigation.ShowMainPage(_application.MainPage);
            }
        }
    }
}
