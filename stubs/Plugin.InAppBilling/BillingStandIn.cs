// Stand-in for the Google Play billing service behind Plugin.InAppBilling: what a test sets, and what the app asked.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Plugin.InAppBilling
{
    public static class BillingStandIn
    {
        /// <summary>What ConnectAsync answers.</summary>
        public static bool CanConnect = true;

        /// <summary>The store's catalogue; GetProductInfoAsync returns those whose ProductId was asked for.</summary>
        public static readonly List<InAppBillingProduct> Products = new List<InAppBillingProduct>();

        /// <summary>What GetPurchasesAsync returns: empty unless a test calls SetPurchase or queues a purchase.</summary>
        public static readonly List<InAppBillingPurchase> Purchases = new List<InAppBillingPurchase>();

        /// <summary>Every call the app made, in order: "Connect", "Disconnect", "GetProductInfo ids", "GetPurchases", "Purchase id", "Finalize token". The app's background work adds to it while a test reads it.</summary>
        public static readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

        // A PurchaseState (the person went through the store sheet) or a PurchaseError (the store failed).
        private static readonly Queue<object> _answers = new Queue<object>();
        private static int _tokens;

        public static void SetProduct(string productId, string localizedPrice)
        {
            lock (Products)
            {
                Products.RemoveAll(p => p.ProductId == productId);
                Products.Add(new InAppBillingProduct { ProductId = productId, LocalizedPrice = localizedPrice });
            }
        }

        /// <summary>The store knows a purchase of this product in this state (as if made earlier).</summary>
        public static InAppBillingPurchase SetPurchase(string productId, PurchaseState state)
        {
            var purchase = new InAppBillingPurchase { ProductId = productId, State = state, TransactionIdentifier = "standin-token-" + ++_tokens };
            lock (Purchases)
            {
                Purchases.RemoveAll(p => p.ProductId == productId);
                Purchases.Add(purchase);
            }
            return purchase;
        }

        /// <summary>The next PurchaseAsync ends in this state; Purchased and Deferred are then known to GetPurchasesAsync.</summary>
        public static void QueuePurchase(PurchaseState state)
        {
            lock (_answers)
            {
                _answers.Enqueue(state);
            }
        }

        /// <summary>The next PurchaseAsync throws InAppBillingPurchaseException with this error.</summary>
        public static void QueuePurchaseError(PurchaseError error)
        {
            lock (_answers)
            {
                _answers.Enqueue(error);
            }
        }

        internal static InAppBillingPurchase NextPurchase(string productId)
        {
            object answer;
            lock (_answers)
            {
                answer = _answers.Count > 0 ? _answers.Dequeue() : PurchaseError.BillingUnavailable;
            }
            if (answer is PurchaseError error)
                throw new InAppBillingPurchaseException(error);
            var state = (PurchaseState)answer;
            if (state == PurchaseState.Purchased || state == PurchaseState.Deferred)
                return SetPurchase(productId, state);
            return new InAppBillingPurchase { ProductId = productId, State = state, TransactionIdentifier = "standin-token-" + ++_tokens };
        }

        public static void Reset()
        {
            CanConnect = true;
            lock (Products)
            {
                Products.Clear();
            }
            lock (Purchases)
            {
                Purchases.Clear();
            }
            lock (_answers)
            {
                _answers.Clear();
            }
            while (Calls.TryDequeue(out _))
            {
            }
        }
    }
}
