using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using Android;
using Firebase;
using MarcTron.Plugin;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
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

        private static NotesViewModel SignIn(string data = null)
        {
            if (data == null)
            {
                BillingStandIn.Reset();
                AdsStandIn.Reset();
                StoreReviewStandIn.Reset();
                AppCenterStandIn.Reset();
                FirebaseStandIn.Reset();
            }
            AppHost.Start(data, showHelp: false);
            foreach (var key in new[] { "0", "0", "0", "0" })
                AppHost.ViewModel<PinViewModel>().ButtonPressedCommand.Execute(key);
            AppHost.WaitFor(() => AppHost.CurrentPage is NotesPage);
            return AppHost.ViewModel<NotesViewModel>();
        }

        private static MenuViewModel Menu => (MenuViewModel)((FlyoutPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Flyout.BindingContext;

        private static Page Open(Command command, string pageName)
        {
            command.Execute(null);
            AppHost.WaitFor(() => AppHost.CurrentPage.GetType().Name == pageName);
            return AppHost.CurrentPage;
        }

        private static UnlockProPage OpenUnlockPro()
        {
            SignIn();
            return (UnlockProPage)Open(Menu.ShowRemoveAdsCommand, nameof(UnlockProPage));
        }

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
            BillingStandIn.SetProduct(MyController.ProVersionItem, "1,99 €");
            var page = Open(Menu.ShowRemoveAdsCommand, nameof(UnlockProPage));
            var pro = (UnlockProViewModel)page.BindingContext;
            AppHost.WaitFor(() => pro.PriceText == "Now only 1,99 €");

            Tap(page, "Buy");
            AppHost.WaitFor(() => Told("Billing seems to be unavailable, please try again later."));
            Tap(page, "Restore");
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
            Tap(page, "Buy");
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            Assert.True(Told(AppResources.Thank_you__The_pro_version_is_now_unlocked_));
            Assert.False(CrossMTAdmob.Current.IsEnabled);
            Assert.False(Menu.CanBuyNoAds);
            Assert.False(((UnlockProViewModel)page.BindingContext).CanBuyProVersion);
            Assert.True(Settings.AutoBackup);
            Assert.Contains(BillingStandIn.Calls, c => c.StartsWith("Finalize standin-token-"));
            Assert.Null(Settings.PurchaseToken);
        }

        [Fact]
        public void ACancelledPurchaseIsToldAndAnAlreadyOwnedOneUnlocks()
        {
            var page = OpenUnlockPro();
            BillingStandIn.QueuePurchaseError(PurchaseError.UserCancelled);
            Tap(page, "Buy");
            AppHost.WaitFor(() => DialogStandIn.Shown.Count(d => d.Kind == DialogKind.Toast) == 1);
            Assert.False(Settings.HasBoughtNoAdsInAppProduct);

            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            Tap(page, "Buy");
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            Assert.Single(BillingStandIn.Calls, "Purchase " + MyController.ProVersionItem);
            Assert.False(Menu.CanBuyNoAds);
        }

        [Fact]
        public void APendingPurchaseIsFinishedWhenPaidWhileRunningOrAtTheNextStart()
        {
            var page = OpenUnlockPro();
            BillingStandIn.QueuePurchase(PurchaseState.Deferred);
            Tap(page, "Buy");
            AppHost.WaitFor(() => Settings.PendingPurchase == MyController.ProVersionItem);
            Assert.False(Settings.HasBoughtNoAdsInAppProduct);
            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct && Settings.PendingPurchase == null);

            page = OpenUnlockPro();
            var data = AndroidStandIn.DataFolder;
            BillingStandIn.QueuePurchase(PurchaseState.Deferred);
            Tap(page, "Buy");
            AppHost.WaitFor(() => Settings.PendingPurchase == MyController.ProVersionItem);
            AppHost.Start(data);
            BillingStandIn.Calls.Clear();
            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            SignIn(data);
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct && Settings.PendingPurchase == null);
            Assert.Contains(BillingStandIn.Calls, c => c.StartsWith("Finalize standin-token-"));
        }

        [Fact]
        public void AdsShowOnlyUnpaidAndOnlineAndAnOpenInterstitialAsksNoPin()
        {
            var notes = SignIn();
            Assert.Contains(Logic.GetInterstitialId(), AdsStandIn.InterstitialLoads);
            Assert.True(CrossMTAdmob.Current.IsEnabled);
            Assert.True(notes.CanShowAds);

            AdEvent("OnInterstitialOpened");
            AndroidStandIn.Minimize();
            AndroidStandIn.Restore();
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            AdEvent("OnInterstitialClosed");
            Assert.False(MyController.ControlledMinimization);

            DeviceStandIn.NetworkAccess = NetworkAccess.None;
            Open(Menu.ShowHelpCommand, nameof(HelpPage)).Navigation.PopAsync();
            Assert.False(notes.CanShowAds);
            DeviceStandIn.NetworkAccess = NetworkAccess.Internet;

            BillingStandIn.SetPurchase(MyController.ProVersionItem, PurchaseState.Purchased);
            Tap(Open(Menu.ShowRemoveAdsCommand, nameof(UnlockProPage)), "Restore");
            AppHost.WaitFor(() => Settings.HasBoughtNoAdsInAppProduct);
            AppHost.CurrentPage.Navigation.PopAsync();
            Assert.False(notes.CanShowAds);
            AdsStandIn.Reset();
            AppHost.Start(AndroidStandIn.DataFolder);
            Assert.False(CrossMTAdmob.Current.IsEnabled);
            Assert.Empty(AdsStandIn.InterstitialLoads);
        }
    }
}
