// Stand-in for Plugin.InAppBilling's types (not served here): products, purchases, states and errors as the app reads them.
using System;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        /// <summary>
        /// The plugin's ItemType also has Subscription; only InAppPurchase exists here.
        /// </summary>
        InAppPurchase
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Purchasing,
        Deferred
    }

    public enum PurchaseError
    {
        BillingUnavailable,
        AppStoreUnavailable,
        PaymentNotAllowed,
        PaymentInvalid,
        AlreadyOwned,
        DeveloperError,
        ItemUnavailable,
        GeneralError,
        UserCancelled,
        InvalidProduct,
        ProductRequestFailed,
        RestoreFailed,
        ServiceUnavailable,
        NotOwned,
        FeatureNotSupported,
        ServiceDisconnected,
        ServiceTimeout,
        AppleTermsConditionsChanged
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }

        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }

        public PurchaseState State { get; set; }

        public string TransactionIdentifier { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error)
            : base("Purchase failed: " + error)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
