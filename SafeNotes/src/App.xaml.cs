/*
 * Builds the Xamarin.Forms application and its startup state: the constructor prepares settings,
 * the database, screen-scaled size resources, ads, language, theme and services, then chooses the
 * first page. Sizes in the shared resource dictionary come from ResizeValue, which mixes the
 * user's font setting with the display density and height read once at startup. The interstitial
 * handlers and OnSleep share MyController.ControlledMinimization and NeedToAskPassCode. Together
 * they decide whether OnResume pushes the PIN page again. Services are registered as singletons in
 * a static ServiceProvider that other code reads through App.
 */
using Acr.UserDialogs;
using MarcTron.Plugin;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SafeNotes.Helpers;
using SafeNotes.Interfaces;
using SafeNotes.Resources;
using SafeNotes.Services;
using SafeNotes.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace SafeNotes
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Set by OnSleep after a minimization not marked as controlled, and cleared by OnResume
        /// when it pushes the sign-in page.
        /// </summary>
        public static bool NeedToAskPassCode = false;
        public static bool DelayNotification = false;
        public static CancellationTokenSource CancellationSource;
        /// <summary>
        /// The culture as it was at startup, captured before Utils.LoadLanguage runs.
        /// </summary>
        public static CultureInfo SystemCultureInfo;

        /// <summary>
        /// Read once when the type initializes, so later resizing keeps using the density and
        /// height from that moment. It is declared before FontResizeMultiplier, so it is set first.
        /// </summary>
        public static Xamarin.Essentials.DisplayInfo MainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        public static double FontResizeMultiplier = GetFontResizeMultiplier();

        public static IServiceProvider ServiceProvider { get; set; }
        /// <summary>
        /// JSON of a Models.Notification when the app is opened from a reminder, otherwise null.
        /// </summary>
        public static string Payload { get; set; }

        /// <summary>
        /// Delegates with no reminder payload.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(string payload = null)
        {
            Payload = payload;

            // On Android the window shrinks for the soft keyboard instead of panning, so inputs
            // stay visible.
            Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            // Generated only when empty, so the same ID persists across launches.
            if (string.IsNullOrEmpty(Settings.UniqueID))
                Settings.UniqueID = Guid.NewGuid().ToString();

            // Must run before the VersionTracking first-launch checks further down.
            Xamarin.Essentials.VersionTracking.Track();

            SqlHelper.InitializeDb();

            // Runs after InitializeComponent because it overwrites size and thickness resources
            // that the XAML dictionary must already contain.
            LoadCorrectFontSize();

            if (CrossMTAdmob.IsSupported)
            {
                // The setting is stored as an int. Only 1 turns personalized ads on.
                CrossMTAdmob.Current.UserPersonalizedAds = Settings.UsePersonalizedAds == 1;
                CrossMTAdmob.Current.IsEnabled = !Settings.HasBoughtNoAdsInAppProduct;
                CrossMTAdmob.Current.AdsId = Logic.GetBannerId();

                // While an interstitial is shown, the app going to the background is marked as
                // controlled, so OnSleep does not demand the PIN.
                CrossMTAdmob.Current.OnInterstitialOpened += Current_OnInterstitialOpened;
                CrossMTAdmob.Current.OnInterstitialClosed += Current_OnInterstitialClosed;

                CrossMTAdmob.Current.TestDevices = new List<string>
                {
					#region test devices
					"B69AD850B04414843A5F9DD128DBE871",
                    "F6DFFF75E619BA58597CAE4D4A4ED454",
                    "28F4E64F22DBCAD1D9C078925C5BA83E",
                    "D1ED3868CC9220EB325EF03BEC72EEFC",
                    "8D6E2ECBF4F532DC1AC4BF9BAF80E494",
                    "0EB3E09F26C31286957EF0BF27B58A4E",
                    "4355CA633C7FF1AD4D136B827C7B2BE1",
                    "D86A2272E21D5B094E7D75188C42A90B",
                    "7ba48e926aa8a1956a4ad3018d40c5ad",
                    "83856B81DC78E64883EDC7A62B12DD86",
                    "C44999673C1A6EDCE0DA791B8E5436C1",
                    "49E42D5003F5E727CEC61F684517CDFC"
					#endregion
				};

                // The interstitial is preloaded only for people who have not bought ad removal.
                if (!Settings.HasBoughtNoAdsInAppProduct)
                {
                    CrossMTAdmob.Current.LoadInterstitial(Logic.GetInterstitialId());
                }
            }

            // Subscribed before Init and the culture assignment, so AppResources.Culture follows
            // the culture set just below and any later change.
            LocalizationResourceManager.Current.PropertyChanged += (_, _) => AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture;
            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);
            LocalizationResourceManager.Current.CurrentCulture = CultureInfo.CurrentCulture;
            SystemCultureInfo = CultureInfo.CurrentCulture;
            Utils.LoadLanguage(false);

            // Unspecified lets the system theme decide. Only the dark-mode setting forces a theme.
            Current.UserAppTheme = Settings.UseDarkMode ? OSAppTheme.Dark : OSAppTheme.Unspecified;

            // The Forms color resource is converted explicitly to System.Drawing.Color, the type
            // the toast config uses.
            ToastConfig.DefaultBackgroundColor = (System.Drawing.Color)(Xamarin.Forms.Color)Current.Resources["Primary"];

            // The null-conditional call skips platforms that register no ISecurity implementation.
            DependencyService.Get<ISecurity>()?.SetScreenshotsCapability(Settings.AllowToTakeScreenshots);

            // ServiceProvider is filled before the first page is created.
            SetupServices();

            CancellationSource = new CancellationTokenSource();

            // The help page wins if enabled. Otherwise the PIN page is shown unless PIN is
            // disabled. For example, ShowHelpPageAtStartup false and DisablePIN false give the
            // sign-in page.
            MainPage = new NavigationPage(Settings.ShowHelpPageAtStartup
                ? PageFactory.GetHelpPage(skipAdsAllowed: true)
                : !Settings.DisablePIN
                ? PageFactory.GetSignIn()
                : new MainMDPage());

            // Opened from a tapped reminder: the notes or note page shows it when it appears after
            // sign-in. Pages of an earlier App still listening are not told, or they would show it
            // over the PIN page.
            if (!string.IsNullOrEmpty(Payload))
                MyController.TmpNotification = JsonConvert.DeserializeObject<Models.Notification>(Payload);

            // Analytics failures are swallowed so they cannot break startup.
            try
            {
                if (Xamarin.Essentials.VersionTracking.IsFirstLaunchEver)
                {
                    Analytics.TrackEvent("FirstLaunchEver", new Dictionary<string, string> {
                { "Version", Xamarin.Essentials.VersionTracking.CurrentVersion }
                        });
                }
                else if (Xamarin.Essentials.VersionTracking.IsFirstLaunchForCurrentVersion)
                {
                    Analytics.TrackEvent("IsFirstLaunchForCurrentVersion", new Dictionary<string, string> {
                { "Version", Xamarin.Essentials.VersionTracking.CurrentVersion }
                        });
                }
            }
            catch (Exception) { }

            LinkerPleaseInclude.AddGlobalization();
        }

        /// <summary>
        /// Ends the controlled state, so a later minimization asks for the PIN again.
        /// </summary>
        private void Current_OnInterstitialClosed(object sender, EventArgs e)
        {
            MyController.ControlledMinimization = false;
        }

        private void Current_OnInterstitialOpened(object sender, EventArgs e)
        {
            MyController.ControlledMinimization = true;
        }

        /// <summary>
        /// All keys share one try, so an exception stops the keys after it and leaves earlier ones
        /// updated. Every key is recomputed from its fixed base number, not from its current value,
        /// so repeated calls do not compound.
        /// </summary>
        private static void LoadCorrectFontSize()
        {
            try
            {
                Current.Resources["Size3"] = ResizeValue(3);
                Current.Resources["Size5"] = ResizeValue(5);
                Current.Resources["Size10"] = ResizeValue(10);
                Current.Resources["Size12"] = ResizeValue(12);
                Current.Resources["Size14"] = ResizeValue(14);
                Current.Resources["Size15"] = ResizeValue(15);
                Current.Resources["Size16"] = ResizeValue(16);
                Current.Resources["Size18"] = ResizeValue(18);
                Current.Resources["Size20"] = ResizeValue(20);
                Current.Resources["Size22"] = ResizeValue(22);
                Current.Resources["Size24"] = ResizeValue(24);
                Current.Resources["Size25"] = ResizeValue(25);
                Current.Resources["Size26"] = ResizeValue(26);
                Current.Resources["Size30"] = ResizeValue(30);
                Current.Resources["Size32"] = ResizeValue(32);
                Current.Resources["Size35"] = ResizeValue(35);
                Current.Resources["Size40"] = ResizeValue(40);
                Current.Resources["Size45"] = ResizeValue(45);
                Current.Resources["Size50"] = ResizeValue(50);
                Current.Resources["Size60"] = ResizeValue(60);
                Current.Resources["Size70"] = ResizeValue(70);
                Current.Resources["Size75"] = ResizeValue(75);
                Current.Resources["Size85"] = ResizeValue(85);
                Current.Resources["Size100"] = ResizeValue(100);
                Current.Resources["Size120"] = ResizeValue(120);
                Current.Resources["Size130"] = ResizeValue(130);
                Current.Resources["Size140"] = ResizeValue(140);
                Current.Resources["Size150"] = ResizeValue(150);
                Current.Resources["Size160"] = ResizeValue(160);
                Current.Resources["Size165"] = ResizeValue(165);
                Current.Resources["Size180"] = ResizeValue(180);
                Current.Resources["Size200"] = ResizeValue(200);
                Current.Resources["Size240"] = ResizeValue(240);
                Current.Resources["Size270"] = ResizeValue(270);
                Current.Resources["Size300"] = ResizeValue(300);
                Current.Resources["Size350"] = ResizeValue(350);
                Current.Resources["Size400"] = ResizeValue(400);
                Current.Resources["IconSize16"] = ResizeValue(18);

                ResizeThicknessResource("CheckboxPadding", new Thickness(5, 1));
                ResizeThicknessResource("ContentThickness", new Thickness(20, 10));
                ResizeThicknessResource("PlusButtonThickness", new Thickness(15, 30));
                ResizeThicknessResource("PlusButtonThicknessAds", new Thickness(15, 70));
                ResizeThicknessResource("ToDoButtonsThickness", new Thickness(0, 6));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The base thickness passed in, not the stored one, supplies all four sides. Thickness is
        /// a struct, so the unboxed copy must be written back to the dictionary. A missing or
        /// non-Thickness resource throws on the cast and is silently skipped. For example, new
        /// Thickness(5, 1) gives 5 left and right and 1 top and bottom before scaling.
        /// </summary>
        private static void ResizeThicknessResource(string name, Thickness thickness)
        {
            try
            {
                var resource = (Thickness)Current.Resources[name];
                resource.Left = ResizeValue(thickness.Left);
                resource.Top = ResizeValue(thickness.Top);
                resource.Right = ResizeValue(thickness.Right);
                resource.Bottom = ResizeValue(thickness.Bottom);

                Current.Resources[name] = resource;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Scales against a reference screen of density 2.625 and height 1980, and the cast
        /// truncates. With multiplier 1.0, density 3.0 and height 2400: 14 × 1.0 × 0.875 × 1.2121 ≈
        /// 14.85, which gives 14. On the reference screen with multiplier 1.0 the value is
        /// unchanged.
        /// </summary>
        public static int ResizeValue(double value)
        {
            return (int)((value * FontResizeMultiplier) * (2.625 / MainDisplayInfo.Density) * (MainDisplayInfo.Height / 1980));
        }

        private static double GetFontResizeMultiplier()
        {
            // FontSize 2 gives 1.0. Each step changes the scale by 0.1, so FontSize 0 gives 0.8.
            return (8 + Settings.FontSize) / 10d;
        }

        /// <summary>
        /// Call this after the font setting changes. The multiplier must be updated before the
        /// resources are rewritten.
        /// </summary>
        public static void UpdateFontResizeMultiplier()
        {
            FontResizeMultiplier = GetFontResizeMultiplier();
            LoadCorrectFontSize();
        }

        protected override void OnStart()
        {
            AppCenter.Start("android={Your Android App secret here};" +
                  "uwp={Your UWP App secret here};" +
                  "ios={Your iOS App secret here};",
                  typeof(Analytics), typeof(Crashes));

            // The account MSAL already knows is taken without a prompt, before the automatic backup
            // looks for it; with none the app stays signed out.
            _ = AzureSignIn.Instance.SignIn(false);
        }

        protected override void OnSleep()
        {
            // Minimizations flagged as controlled, such as an open interstitial, do not arm the
            // PIN prompt.
            if (!MyController.ControlledMinimization)
            {
                NeedToAskPassCode = true;
            }
        }

        /// <summary>
        /// After an uncontrolled minimization the PIN is asked again over the open page, when the
        /// settings ask for it and the person had signed in: not over the help page or a PIN page.
        /// </summary>
        protected override async void OnResume()
        {
            if (NeedToAskPassCode && Settings.AskPinAfterAppIsMinimized && !Settings.DisablePIN
                && (MainPage as NavigationPage)?.RootPage is MainMDPage && MainPage.Navigation.ModalStack.Count == 0)
            {
                // Cleared before the awaited push, so a second resume during the push does not
                // stack another sign-in page. The empty modal stack check also guards against
                // this.
                NeedToAskPassCode = false;
                await MainPage.Navigation.PushModalAsync(PageFactory.GetSignIn());
            }
        }

        /// <summary>
        /// Each interface maps to one shared instance for the lifetime of this provider. A new App
        /// builds a new provider and replaces the static one.
        /// </summary>
        void SetupServices()
        {
            var services = new ServiceCollection();

            services.AddSingleton<IInAppPurchaseService, InAppPurchaseService>();
            services.AddSingleton<INotesService, NotesService>();
            services.AddSingleton<INoteService, NoteService>();
            services.AddSingleton<IAudioService, AudioService>();

            ServiceProvider = services.BuildServiceProvider();
        }
    }
}
