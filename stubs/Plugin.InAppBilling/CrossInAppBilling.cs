// Stand-in for Plugin.InAppBilling (not served here): a store that answers unpaid; only BillingStandIn can add a purchase.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public class CrossInAppBilling
    {
        public static CrossInAppBilling Current { get; } = new CrossInAppBilling();

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            BillingStandIn.Calls.Enqueue("Connect");
            return Task.FromResult(BillingStandIn.CanConnect);
        }

        public Task DisconnectAsync()
        {
            BillingStandIn.Calls.Enqueue("Disconnect");
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            BillingStandIn.Calls.Enqueue("GetProductInfo " + string.Join(",", productIds));
            lock (BillingStandIn.Products)
            {
                // Products come only from BillingStandIn.Products, matched by id with itemType
                // ignored, rather than from the store. Ids not listed there are left out.
                IEnumerable<InAppBillingProduct> found = BillingStandIn.Products.Where(p => productIds.Contains(p.ProductId)).ToList();
                return Task.FromResult(found);
            }
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            BillingStandIn.Calls.Enqueue("GetPurchases");
            lock (BillingStandIn.Purchases)
            {
                IEnumerable<InAppBillingPurchase> owned = BillingStandIn.Purchases.ToList();
                return Task.FromResult(owned);
            }
        }

        // What the store answers comes from BillingStandIn's queue; with nothing queued, billing is unavailable.
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null)
        {
            BillingStandIn.Calls.Enqueue("Purchase " + productId);
            return Task.FromResult(BillingStandIn.NextPurchase(productId));
        }

        public Task FinalizePurchaseAsync(string transactionIdentifier)
        {
            BillingStandIn.Calls.Enqueue("Finalize " + transactionIdentifier);
            return Task.CompletedTask;
        }
    }
}
