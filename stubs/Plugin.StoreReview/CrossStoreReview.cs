// Stand-in for Plugin.StoreReview (not served here): no store opens; the requests are recorded.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    /// <summary>What the app asked of the store, in order.</summary>
    public static class StoreReviewStandIn
    {
        /// <summary>App ids passed to OpenStoreListing.</summary>
        public static readonly List<string> StoreListings = new List<string>();

        /// <summary>testMode of each RequestReview call.</summary>
        public static readonly List<bool> ReviewRequests = new List<bool>();

        public static void Reset()
        {
            StoreListings.Clear();
            ReviewRequests.Clear();
        }
    }

    public class CrossStoreReview
    {
        public static CrossStoreReview Current { get; } = new CrossStoreReview();

        public void OpenStoreListing(string appId)
        {
            StoreReviewStandIn.StoreListings.Add(appId);
        }

        public Task RequestReview(bool testMode)
        {
            StoreReviewStandIn.ReviewRequests.Add(testMode);
            return Task.CompletedTask;
        }
    }
}
