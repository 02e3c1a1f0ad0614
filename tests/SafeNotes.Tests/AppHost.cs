using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Android;
using Rg.Plugins.Popup;
using SafeNotes.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SafeNotes.Tests
{
    /// <summary>
    /// Boots the app as the example does: MainActivity on the stand-in host, each test with its
    /// own data folder.
    /// </summary>
    public static class AppHost
    {
        public static string Start(string dataFolder = null, bool showHelp = true)
        {
            dataFolder ??= Directory.CreateTempSubdirectory("safenotes").FullName;
            System.Environment.SetEnvironmentVariable("SAFENOTES_DATA", dataFolder);
            if (!showHelp)
                Helpers.Settings.ShowHelpPageAtStartup = false;
            DeviceStandIn.Reset();
            DialogStandIn.Reset();
            PopupStandIn.Reset();
            MailService.MailStandIn.Reset();
            // The previous test's app goes to sleep when it is closed; a new process starts clean.
            if (AndroidStandIn.CurrentActivity != null)
                AndroidStandIn.Finish();
            App.NeedToAskPassCode = false;
            // The app's table caches live for a process, which on a phone has one database.
            ClassManagers.DataManager.Tags.ClearList();
            ClassManagers.DataManager.NoteTags.ClearList();
            ClassManagers.DataManager.NoteItem.ClearList();
            ClassManagers.DataManager.NoteImage.ClearList();
            ClassManagers.DataManager.NoteAudio.ClearList();
            ClassManagers.DataManager.Notification.ClearList();
            MyController.IsActionAuthorized = MyController.IsTemporaryUnlocked = MyController.ControlledMinimization = false;
            AndroidStandIn.Launch<MainActivity>();
            return dataFolder;
        }

        /// <summary>
        /// The page on top: the last pushed page of the innermost navigation.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                Page page = Application.Current.MainPage;
                while (true)
                {
                    if (page is NavigationPage navigation)
                        page = navigation.CurrentPage;
                    else if (page is FlyoutPage flyout)
                        page = flyout.Detail;
                    else
                        return page;
                }
            }
        }

        public static T ViewModel<T>() => (T)CurrentPage.BindingContext;

        /// <summary>
        /// Waits for what an async command or an animation finishes a little later.
        /// </summary>
        public static void WaitFor(System.Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                System.Threading.Thread.Sleep(20);
            Assert.True(condition());
        }
    }
}
