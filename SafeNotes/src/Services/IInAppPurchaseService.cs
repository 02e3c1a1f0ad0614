using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.InAppBilling;

namespace SafeNotes.Services
{
    /// <summary>
    /// Buying, restoring and acknowledging the Pro purchase through the store.
    /// </summary>
    public interface IInAppPurchaseService
    {
        Task<IEnumerable<InAppBillingProduct>> GetProductsInfo(string[] productIds);
        Task BuyInApp(string productId);
        Task RestoreInApp(string productId, bool fromPendingPayment);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
    }
}
