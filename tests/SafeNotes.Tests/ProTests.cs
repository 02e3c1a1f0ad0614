/*
 * Tests the paid Pro version and what depends on it: the store price and purchase flows on the
 * Unlock Pro page, pending purchases settled later, ads shown only when unpaid and online, the
 * rate prompt, personalised ads consent, and the About, release notes and help pages.
 * BillingStandIn, AdsStandIn and StoreReviewStandIn answer with queued or preset results and
 * record each call. SignIn resets them on a fresh start and keeps them on a restart, so a restart
 * sees what the store held before. Buttons are found by their text anywhere in a page's logical
 * tree and clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using Android;
using MarcTron.Plugin;
using Plugin.InAppBilling;
using Plugin.StoreReview;
using Rg.Plugins.Popup;
using SafeNotes.Helpers;
using SafeNotes.Resources;
using SafeNotes.ViewModels;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using SafeNotes.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafeNotes.Tests
{
    public class ProTests : IDisposable
    {
        // The store outlives each app: what a test bought must not reach the next test.
        public void Dispose() => BillingStandIn.Reset();

        /// <summary>
        /// With data null the store, ads and review records are reset for a fresh app; with an
        /// earlier data folder they are kept, so the restart sees the store as it was left.
        /// </summary>
        private static NotesViewModel SignIn(string data = null)
        {
            if (data == null)
            {
                BillingStandIn.Reset();
                AdsStandIn.Reset();
                StoreReviewStandIn.Reset();
            }
            AppHost.Start(data, showHelp: false);
            foreach (var key in new[] { "0", "0", "0", "0" })
                AppHost.ViewModel<PinViewModel>().ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            return AppHost.ViewModel<NotesViewModel>();
        }

        /// <summary>
        /// The flyout page holding the menu, reached through the main navigation page's current
        /// page.
        /// </summary>
        private static Page MenuPage => ((FlyoutPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Flyout;

        private static MenuViewModel Menu => (MenuViewModel)MenuPage.BindingContext;

        /// <summary>
        /// Matches the current page by type name, so callers pass nameof of the page class.
        /// </summary>
        private static Page Open(Command command, string pageName)
        {
            command.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage.GetType().Name == pageName);
            return AppHost.CurrentPage;
        }

        /// <summary>
        /// Starts a fresh signed-in app and opens the Unlock Pro page from the menu.
        /// </summary>
        private static UnlockProPage OpenUnlockPro()
        {
            SignIn();
            return (UnlockProPage)Open(Menu.ShowRemoveAdsCommand, nameof(UnlockProPage));
        }

        /// <summary>
        /// Yields the element and then, depth first, every logical child below it, so buttons and
        /// labels inside layouts and popups are found.
        /// </summary>
        private static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        // A tap on the button showing this text.
        private static void Tap(Element page, string text) => All(page).OfType<Button>().Single(b => b.Text == text).SendClicked();

        private static bool Told(string message) => DialogStandIn.Shown.Any(d => d.Message == message);

        // The ads service opening or closing an interstitial (the stand-in never shows one itself).
        private static void AdEvent(string name) =>
            ((EventHandler)CrossMTAdmob.Current.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CrossMTAdmob.Current))(null, EventArgs.Empty);

        [Fact]
        public void UnlockProShowsTheStorePriceAndAnUnpaidBuyOrRestoreUnlocksNothing()
        {
            SignIn();
            // The price set for MyController.ProVersionItem is what the page wraps into "Now only
            // …".
            BillingStandIn.SetProduct(MyController.ProVersionItem, "1,99 €");
            var page = Open(Menu.ShowRemoveAdsCommand, nameof(UnlockProPage));
            var pro = (UnlockProViewModel)page.BindingContext;
            AppHost.WaitFor(() => pro.PriceText == "Now only 1,99 €");

            // No purchase is queued, so Buy gets the billing-unavailable message and Restore finds
            // nothing bought; Pro stays locked, and both the page and the menu still offer it.
            Tap(page, AppResources.Buy);
            AppHost.WaitFor(() => Told("Billing seems to be unavailable, please try again later."));
            Tap(page, AppResources.Restore);
            AppHost.WaitFor(() => Told(AppResources.Utils_RestoreInApp_Product_never_purchased));
            Assert.False(Settings.HasBoughtNoAdsInAppProduct);
            Assert.True(pro.CanBuyProVersion);
            Assert.True(Menu.CanBuyNoAds);
        }

        [Fact]
        public void ATestsOwnPurchaseUnlocksProSwitchesAdsOffAndHidesTheMenuEntry()
        {
            var page = OpenUnlockPro();
            BillingStandIn.QueuePurchase(PurchaseState.Purchased);
            Tap(page, AppResources.Buy);
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            Assert.True(Told(AppResources.Thank_you__The_pro_version_is_now_unlocked_));
            Assert.False(CrossMTAdmob.Current.IsEnabled);
            Assert.False(All(MenuPage).OfType<Label>().Single(l => l.Text == "Remove ads").IsVisible);
            Assert.False(((UnlockProViewModel)page.BindingContext).CanBuyProVersion);
            // Unlocking Pro also switches automatic backup on.
            Assert.True(Settings.AutoBackup);
            // The purchase is finalized with its token, and no token is left in Settings.
            Assert.Contains(BillingStandIn.Calls, c => c.StartsWith("Finalize standin-token-"));
            Assert.Null(Settings.PurchaseToken);
        }

        [Fact]
        public void ACancelledPurchaseIsToldAndAnAlreadyOwnedOneUnlocks()
        {
            var page = OpenUnlockPro();
            // A user-cancelled error from the store is told as the cannot-remove-ads message.
            BillingStandIn.QueuePurchaseError(PurchaseError.UserCancelled);
            Tap(page, AppResources.Buy);
            AppHost.WaitFor(() => Told(AppResources.MenuViewModel_ShowRemoveAds_Cannot_remove_ads_right_now_));
            Assert.False(Settings.HasBoughtNoAdsInAppProduct);

            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            Tap(page, AppResources.Buy);
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            // Only the first, cancelled Buy made a Purchase call, so the second Buy found the
            // owned item and unlocked without buying again.
            Assert.Single(BillingStandIn.Calls, "Purchase " + MyController.ProVersionItem);
            Assert.False(Menu.CanBuyNoAds);
        }

        [Fact]
        public void APendingPurchaseIsFinishedWhenPaidWhileRunningOrAtTheNextStart()
        {
            var page = OpenUnlockPro();
            // A Deferred answer puts the item in Settings.PendingPurchase and keeps Pro locked;
            // when the store later reports it Purchased, the running app unlocks and clears it
            // without another tap.
            BillingStandIn.QueuePurchase(PurchaseState.Deferred);
            Tap(page, AppResources.Buy);
            AppHost.WaitFor(() => Settings.PendingPurchase == MyController.ProVersionItem);
            Assert.False(Settings.HasBoughtNoAdsInAppProduct);
            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct && Settings.PendingPurchase == null);

            // One that the store cancels, and so drops from its purchases, is no longer pending.
            page = OpenUnlockPro();
            BillingStandIn.QueuePurchase(PurchaseState.Deferred);
            Tap(page, AppResources.Buy);
            AppHost.WaitFor(() => Settings.PendingPurchase == MyController.ProVersionItem);
            // Emptying the store drops the deferred purchase, and the app clears PendingPurchase
            // without unlocking.
            BillingStandIn.Reset();
            AppHost.WaitFor(() => Settings.PendingPurchase == null && !Settings.HasBoughtNoAdsInAppProduct);

            page = OpenUnlockPro();
            var data = AndroidStandIn.DataFolder;
            BillingStandIn.QueuePurchase(PurchaseState.Deferred);
            Tap(page, AppResources.Buy);
            AppHost.WaitFor(() => Settings.PendingPurchase == MyController.ProVersionItem);
            // A restart on the stored pending item; Calls is cleared and the item marked paid
            // before SignIn(data) starts once more without a reset, so the Finalize waited for
            // comes from that start.
            AppHost.Start(data);
            BillingStandIn.Calls.Clear();
            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            SignIn(data);
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct && Settings.PendingPurchase == null);
            AppHost.WaitFor(() => BillingStandIn.Calls.Any(c => c.StartsWith("Finalize standin-token-")));
        }

        [Fact]
        public void AdsShowOnlyUnpaidAndOnlineAndAnOpenInterstitialAsksNoPin()
        {
            var notes = SignIn();
            // A fresh unpaid start loads an interstitial with the id from Logic.GetInterstitialId
            // and enables ads.
            Assert.Contains(Logic.GetInterstitialId(), AdsStandIn.InterstitialLoads);
            Assert.True(CrossMTAdmob.Current.IsEnabled);
            Assert.True(notes.CanShowAds);

            // While an interstitial is open, minimize and restore push no PIN page; closing it
            // leaves ControlledMinimization false.
            AdEvent("OnInterstitialOpened");
            AndroidStandIn.Minimize();
            AndroidStandIn.Restore();
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            AdEvent("OnInterstitialClosed");
            Assert.False(MyController.ControlledMinimization);

            // Without network, CanShowAds is false once the notes page shows again after the help
            // page.
            DeviceStandIn.NetworkAccess = NetworkAccess.None;
            Open(Menu.ShowHelpCommand, nameof(HelpPage)).Navigation.PopAsync();
            Assert.False(notes.CanShowAds);
            DeviceStandIn.NetworkAccess = NetworkAccess.Internet;

            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            // Restore with the item owned unlocks Pro; ads then stay off, the menu entry is hidden
            // with the flyout open, and a restart loads no interstitial.
            Tap(Open(Menu.ShowRemoveAdsCommand, nameof(UnlockProPage)), AppResources.Restore);
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            AppHost.CurrentPage.Navigation.PopAsync();
            Assert.False(notes.CanShowAds);
            ((FlyoutPage)MenuPage.Parent).IsPresented = true;
            Assert.False(All(MenuPage).OfType<Label>().Single(l => l.Text == "Remove ads").IsVisible);
            // The ads records are reset first, so an empty load list belongs to the restart alone.
            AdsStandIn.Reset();
            AppHost.Start(AndroidStandIn.DataFolder);
            Assert.False(CrossMTAdmob.Current.IsEnabled);
            Assert.Empty(AdsStandIn.InterstitialLoads);
        }

        // The rate prompt comes, on a start after the first, when the notes page draws Logic.R.Next(15) == 1. A seeded
        // Random repeats x[n] = x[n-55] - x[n-34] (plus int.MaxValue below 0): 55 draws foretell the next ones, and
        // the test takes those before the next 1 itself, so the notes page's next draw is a 1.
        private static void LeaveAOneForTheNextDraw()
        {
            // Takes 55 real draws from the app's Logic.R; the forecast is built from them.
            var drawn = Enumerable.Range(0, 55).Select(_ => Logic.R.Next()).ToList();
            int Next()
            {
                // With drawn holding n values, ^55 is index n-55 and ^34 is index n-34, the two
                // earlier draws the next one is formed from.
                var x = drawn[^55] - drawn[^34];
                return x < 0 ? x + int.MaxValue : x;
            }
            // Scales the forecast as Next(15) does: a forecast of int.MaxValue / 10 gives 1.5,
            // truncated to 1, and the loop stops. Any other forecast is drawn for real and added,
            // moving the forecast one step on.
            while ((int)(Next() * (1.0 / int.MaxValue) * 15) != 1)
                drawn.Add(Logic.R.Next());
        }

        [Fact]
        public void TheRateUsPromptComesOnALaterStartAndAYesVoteAsksTheStoreOnce()
        {
            // The first start stays at the PIN. On the next, the notes page settles a pending purchase that the store
            // cancelled after it has decided on the prompt.
            StoreReviewStandIn.Reset();
            // The first start returns the data folder and stays at the PIN, so the next start is a
            // later one.
            var data = AppHost.Start(showHelp: false);
            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Canceled);
            // A cancelled purchase in the store with the item still pending gives the notes page
            // something to settle; its clearing shows that the page's start work, prompt included,
            // has run.
            Settings.PendingPurchase = MyController.ProVersionItem;
            LeaveAOneForTheNextDraw();
            SignIn(data);
            AppHost.WaitFor(() => Settings.PendingPurchase == null);
            // Exactly one popup, the AskToVote prompt, and LastTimeRateShowed set to now.
            var vote = PopupStandIn.Stack.Single();
            Assert.IsType<AskToVote>(vote.Content);
            Assert.True((DateTime.Now - Settings.LastTimeRateShowed).TotalMinutes < 1);

            Tap(vote, AppResources.YesVote);
            Assert.Empty(PopupStandIn.Stack);
            Assert.True(Settings.HasVoted);
            // A yes vote closes the prompt, marks HasVoted and records exactly one review request,
            // false.
            Assert.Equal(new[] { false }, StoreReviewStandIn.ReviewRequests);

            // Voted: no prompt any more, even a day later on a 1.
            Settings.LastTimeRateShowed = DateTime.Now.AddDays(-2);
            Settings.PendingPurchase = MyController.ProVersionItem;
            LeaveAOneForTheNextDraw();
            // Coming back to the notes page from the help page runs its start work again, and the
            // pending purchase is settled again as the sign that it ran.
            Open(Menu.ShowHelpCommand, nameof(HelpPage)).Navigation.PopAsync();
            AppHost.WaitFor(() => Settings.PendingPurchase == null);
            Assert.Empty(PopupStandIn.Stack);
        }

        [Fact]
        public void PersonalisedAdsConsentIsAskedFromTheMenu()
        {
            SignIn();
            Menu.ShowGDPRConsentCommand.Execute(null);
            Tap(PopupStandIn.Stack.Single(), AppResources.ConsentYes);
            // Yes stores 1, turns personalised ads on in the ads plugin and closes the popup.
            Assert.Equal(1, Settings.UsePersonalizedAds);
            Assert.True(CrossMTAdmob.Current.UserPersonalizedAds);
            Assert.Empty(PopupStandIn.Stack);

            Menu.ShowGDPRConsentCommand.Execute(null);
            // No is a label with a tap gesture, not a button, so it is tapped through its gesture
            // recognizer.
            var no = All(PopupStandIn.Stack.Single()).OfType<Label>().Single(l => l.Text == AppResources.ConsentNo);
            ((TapGestureRecognizer)no.GestureRecognizers.Single()).SendTapped(no);
            // No stores 0 and turns personalised ads off.
            Assert.Equal(0, Settings.UsePersonalizedAds);
            Assert.False(CrossMTAdmob.Current.UserPersonalizedAds);
            Assert.Empty(PopupStandIn.Stack);
        }

        [Fact]
        public void AboutRatesOpensTheStoreAndWritesAnEmail()
        {
            SignIn();
            var about = Open(Menu.ShowAboutCommand, nameof(AboutUsPage));
            Tap(about, AppResources.RateUs);
            // Rate Us makes one review request, Play Store opens the app's store listing, and
            // Write to me composes one email whose subject carries the app version.
            Assert.Equal(new[] { false }, StoreReviewStandIn.ReviewRequests);
            Tap(about, "Play Store");
            Assert.Equal(new[] { "com.TorraRa.SafeNotes" }, StoreReviewStandIn.StoreListings);
            Tap(about, AppResources.WriteToMe);
            Assert.Equal("Safe Notes " + AppInfo.VersionString, DeviceStandIn.Emails.Single().Subject);
        }

        [Fact]
        public void ReleaseNotesHelpTipsAndTheHelpPageOpenAndClose()
        {
            var notes = SignIn();
            Menu.ShowReleaseNotesCommand.Execute(null);
            ((ReleaseNotesViewModel)PopupStandIn.Stack.Single().Content.BindingContext).CloseCommand.Execute(null);
            Assert.Empty(PopupStandIn.Stack);

            // The help tip for Backup opens an InfoView popup.
            notes.OpenHelpCommand.Execute("Backup");
            Assert.IsType<InfoView>(PopupStandIn.Stack.Single().Content);

            var help = Open(Menu.ShowHelpCommand, nameof(HelpPage));
            ((HelpViewModel)help.BindingContext).ContinueCommand.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
        }
    }
}
