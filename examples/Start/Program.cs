// Does the Android host's part: creates MainActivity, calls OnCreate as Android would, and prints the
// page that is shown. The data folder is SAFENOTES_DATA.
using System;
using Android;
using SafeNotes.Droid;
using Xamarin.Forms;

AndroidStandIn.Launch<MainActivity>();
var page = Application.Current.MainPage;
var shown = page is NavigationPage navigation ? navigation.CurrentPage : page;
Console.WriteLine($"Shown: {shown.GetType().Name} (data folder {AndroidStandIn.DataFolder})");
