/*
 * Handles the in-app product that unlocks the pro version: price lookup, purchase, restore and
 * acknowledgement through CrossInAppBilling. Each public method connects, works, and (except
 * AcknowledgePurchaseAsync) disconnects in finally, so failures never leave the connection open
 * from those paths. A successful unlock always does the same four things: it sends the
 * "AppPurchased" message, sets HasBoughtNoAdsInAppProduct, disables CrossMTAdmob and notifies the
 * user. Settings.PurchaseToken and Settings.PendingPurchase carry state between calls. A deferred
 * payment recorded by BuyInApp is later resolved by RestoreInApp with fromPendingPayment set.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Plugin.InAppBilling;
using SafeNotes.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MarcTron.Plugin;
using SafeNotes.Resources;

namespace SafeNotes.Services
{
    [Preserve(AllMembers = true)]
    public class InAppPurchaseService : IInAppPurchaseService
    {
        /// <summary>
        /// Returns product details for the given ids, or null (default) when the connection fails
        /// or any call throws. The exception is swallowed.
        /// </summary>
        public async Task<IEnumerable<InAppBillingProduct>> GetProductsInfo(string[] productIds)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                    return default;

                return await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
            }
            catch (Exception ex)
            {
                return default;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Runs the purchase flow. An already-purchased product is finalized and unlocked without a
        /// new purchase. A new purchase is finalized when Purchased, or recorded as pending when
        /// Deferred. Errors become toasts and analytics events, never exceptions.
        /// </summary>
        public async Task BuyInApp(string productId)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                Analytics.TrackEvent("Clicked on Remove Ads (Settings)");
                // Both interest events are logged before connecting, so they are recorded even
                // when billing is unreachable.
                DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("remove_ads_request");

                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    UserDialogs.Instance.Toast(AppResources.MenuViewModel_ShowRemoveAds_Cannot_remove_ads_right_now_);
                    return;
                }

                // IsAlreadyPurchased relies on the connection opened just above.
                string purchaseToken = await IsAlreadyPurchased(productId);
                if (purchaseToken != null)
                {
                    // Owned-product path: finalizes with the existing token, unlocks and returns
                    // before PurchaseAsync is ever called.
                    MessagingCenter.Send(Xamarin.Forms.Application.Current, "AppPurchased");
                    await billing.FinalizePurchaseAsync(purchaseToken);
                    Helpers.Settings.HasBoughtNoAdsInAppProduct = true;
                    CrossMTAdmob.Current.IsEnabled = false;
                    UserDialogs.Instance.Toast(AppResources.Thank_you__The_pro_version_is_now_unlocked_);
                    return;
                }

                // A null result and any state other than Purchased or Deferred fall through the
                // chain below. Only null shows a toast.
                InAppBillingPurchase purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, null);

                if (purchase == null)
                {
                    Analytics.TrackEvent("Purchase null");
                    UserDialogs.Instance.Toast(AppResources.MenuViewModel_ShowRemoveAds_Cannot_remove_ads_right_now_);
                }

                else if (purchase.State == PurchaseState.Purchased)
                {
                    // The token is saved before finalizing and cleared only afterwards. If
                    // FinalizePurchaseAsync throws, the token stays in Settings and the general
                    // catch shows the failure toast, with nothing unlocked.
                    Helpers.Settings.PurchaseToken = purchase.TransactionIdentifier;
                    await billing.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                    Helpers.Settings.PurchaseToken = null;
                    MessagingCenter.Send(Xamarin.Forms.Application.Current, "AppPurchased");
                    Analytics.TrackEvent("InApp purchased!");
                    Helpers.Settings.HasBoughtNoAdsInAppProduct = true;
                    CrossMTAdmob.Current.IsEnabled = false;
                    UserDialogs.Instance.Toast(AppResources.Thank_you__The_pro_version_is_now_unlocked_);
                    DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("ads_removed");
                }

                else if (purchase.State == PurchaseState.Deferred)
                {
                    // Payment is not confirmed yet, so nothing is unlocked. PendingPurchase stores
                    // the product id that RestoreInApp(productId, true) later resolves.
                    DependencyService.Get<IInApp>()?.CheckPendingPayment();
                    Analytics.TrackEvent("Payment Pending!");
                    await UserDialogs.Instance.AlertAsync(AppResources.Thank_you_for_starting_the_purchase__The_purchase_is_in_pending_state__the_Pro_version_will_be_enabled_as_soon_as_Google_confirms_the_payment);
                    Helpers.Settings.PendingPurchase = purchase.ProductId;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Stays empty for every case below that does not assign a message, which decides
                // the toast chosen after the switch.
                var error = string.Empty;

                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.BillingUnavailable:
                        error = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.AppStoreUnavailable:
                        error = "Currently the app store seems to be unavailable. Try again later.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        error = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        error = "Payment seems to be invalid, please try again.";
                        break;
                    // Treated as a restore: unlocks the same way as a purchase. error stays empty,
                    // so the generic toast below is also shown.
                    case PurchaseError.AlreadyOwned:
                        Analytics.TrackEvent("Already Owned!");
                        MessagingCenter.Send(Xamarin.Forms.Application.Current, "AppPurchased");
                        Helpers.Settings.HasBoughtNoAdsInAppProduct = true;
                        CrossMTAdmob.Current.IsEnabled = false;
                        DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("ads_restored");
                        break;
                    case PurchaseError.DeveloperError:
                        Analytics.TrackEvent("DeveloperError");
                        break;
                    case PurchaseError.ItemUnavailable:
                        Analytics.TrackEvent("ItemUnavailable");
                        break;
                    case PurchaseError.GeneralError:
                        Analytics.TrackEvent("GeneralError");
                        break;
                    case PurchaseError.UserCancelled:
                        Analytics.TrackEvent("UserCancelled");
                        break;
                    case PurchaseError.InvalidProduct:
                        Analytics.TrackEvent("InvalidProduct");
                        break;
                    case PurchaseError.ProductRequestFailed:
                        Analytics.TrackEvent("ProductRequestFailed");
                        break;
                    case PurchaseError.RestoreFailed:
                        Analytics.TrackEvent("RestoreFailed");
                        break;
                    case PurchaseError.ServiceUnavailable:
                        Analytics.TrackEvent("ServiceUnavailable");
                        break;
                    case PurchaseError.NotOwned:
                        Analytics.TrackEvent("NotOwned");
                        break;
                    case PurchaseError.FeatureNotSupported:
                        Analytics.TrackEvent("FeatureNotSupported");
                        break;
                    case PurchaseError.ServiceDisconnected:
                        Analytics.TrackEvent("ServiceDisconnected");
                        break;
                    case PurchaseError.ServiceTimeout:
                        Analytics.TrackEvent("ServiceTimeout");
                        break;
                    case PurchaseError.AppleTermsConditionsChanged:
                        Analytics.TrackEvent("AppleTermsConditionsChanged");
                        break;
                    default:
                        error = "Cannot complete the purchase. Please try again.";
                        Analytics.TrackEvent("InAppBillingPurchaseException: " + purchaseEx.Message + " " + purchaseEx.PurchaseError);
                        break;
                }

                // A set message is both logged and shown. Otherwise a generic toast is shown and
                // the raw error code is logged.
                if (!string.IsNullOrEmpty(error))
                {
                    Analytics.TrackEvent($"InAppBillingPurchaseException Exception on ShowRemoveAds: {purchaseEx.PurchaseError} - {error}. {purchaseEx.Message ?? ""}");
                    UserDialogs.Instance.Toast(error);
                }
                else
                {
                    Analytics.TrackEvent($"InAppBillingPurchaseException Exception on ShowRemoveAds. Exception {purchaseEx.PurchaseError} - {purchaseEx.Message ?? ""}");
                    UserDialogs.Instance.Toast(AppResources.MenuViewModel_ShowRemoveAds_Cannot_remove_ads_right_now_);
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception on ShowRemoveAds: " + ex.Message);
                UserDialogs.Instance.Toast(AppResources.MenuViewModel_ShowRemoveAds_Cannot_remove_ads_right_now_);
                DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("ads_remove_error");
            }
            finally
            {
                // Disconnect, it is okay if we never connected
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Looks up the product among existing purchases and acts on its state. Only when
        /// fromPendingPayment is true does it finalize the purchase and clear PendingPurchase.
        /// </summary>
        public async Task RestoreInApp(string productId, bool fromPendingPayment)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                var message = fromPendingPayment ? "RestoreInApp from Pending Payment" : "Clicked on Restore Ads (Settings)";
                Analytics.TrackEvent(message);

                var connected = await billing.ConnectAsync(true);
                if (connected)
                {
                    var purchasesList = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                    // Any() has already matched, so the FirstOrDefault below never yields null
                    // here.
                    if (purchasesList != null && purchasesList.Any(p => p.ProductId == productId))
                    {
                        var purchase = purchasesList.FirstOrDefault(p => p.ProductId == productId);
                        // A purchased item unlocks on either path. A manual restore does not
                        // finalize or show the thank-you alert.
                        if (purchase.State == PurchaseState.Purchased)
                        {
                            Helpers.Settings.HasBoughtNoAdsInAppProduct = true;
                            CrossMTAdmob.Current.IsEnabled = false;
                            Analytics.TrackEvent("Ads restored successfully");
                            if (fromPendingPayment)
                            {
                                Helpers.Settings.PendingPurchase = null;
                                // Same save, finalize, clear order as in BuyInApp, so a failed
                                // finalize leaves the token stored.
                                Helpers.Settings.PurchaseToken = purchase?.TransactionIdentifier;
                                await billing.FinalizePurchaseAsync(purchase?.TransactionIdentifier);
                                Helpers.Settings.PurchaseToken = null;
                                await UserDialogs.Instance.AlertAsync(AppResources.Thank_you__The_pro_version_is_now_unlocked_);
                                DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("ads_removed");
                            }
                        }
                        else if (purchase.State == PurchaseState.Deferred)
                        {
                            // PendingPurchase is kept, so a later pending check tries again.
                            Analytics.TrackEvent("Payment Pending");
                        }
                        else if (purchase.State == PurchaseState.Canceled || purchase.State == PurchaseState.Purchasing)
                        {
                            // A cancelled or still-purchasing payment ends the pending record. Any
                            // other state changes nothing.
                            if (fromPendingPayment)
                            {
                                Helpers.Settings.PendingPurchase = null;
                            }
                        }
                    }
                    else
                    {
                        // Shown when the list is null or holds no entry for productId.
                        UserDialogs.Instance.Toast(AppResources.Utils_RestoreInApp_Product_never_purchased);
                    }
                }
                else
                {
                    UserDialogs.Instance.Toast(AppResources.MenuViewModel_ShowRemoveAds_Cannot_remove_ads_right_now_);
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                //Something bad has occurred, question user to try again
                Analytics.TrackEvent("InAppBillingPurchaseException: " + purchaseEx.Message + " " + purchaseEx.PurchaseError);
                UserDialogs.Instance.Toast(AppResources.MenuViewModel_ShowRemoveAds_Cannot_remove_ads_right_now_);
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception on RestoreInApp: " + ex.Message);
                UserDialogs.Instance.Toast(AppResources.MenuViewModel_ShowRemoveAds_Cannot_remove_ads_right_now_);
            }
            finally
            {
                // Disconnect, it is okay if we never connected
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Returns true only when the connection succeeds and FinalizePurchaseAsync does not throw.
        /// All failures return false after logging.
        /// </summary>
        public async Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (connected)
                {
                    await billing.FinalizePurchaseAsync(purchaseToken);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("AcknowledgePurchaseAsync: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Expects the caller to have connected already. Returns null when the query throws.
        /// </summary>
        static async Task<string> IsAlreadyPurchased(string productId)
        {
            try
            {
                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
                // Returns the token of the first entry for the product that is in the Purchased
                // state. Returns null when there is no such entry or the list itself is null.
                return purchases?.FirstOrDefault(p => p.ProductId == productId && p.State == PurchaseState.Purchased)?.TransactionIdentifier ?? null;
            }
            catch (Exception ex)
            {
                return default;
            }
        }
    }
}
