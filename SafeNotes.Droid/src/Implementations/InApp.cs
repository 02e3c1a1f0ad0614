using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Plugin.InAppBilling;
using SafeNotes.Droid.Implementations;
using SafeNotes.Interfaces;
using SafeNotes.Services;

[assembly: Xamarin.Forms.Dependency(typeof(InApp))]
namespace SafeNotes.Droid.Implementations
{
    /// <summary>
    /// Watches a purchase that the store left pending while the app runs, and finishes it through
    /// the purchase service once the store reports it paid. One still pending when the app closes
    /// is finished at the next start (NotesViewModel.CheckInAppItemsAndBackups).
    /// </summary>
    public class InApp : IInApp
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(2);

        public async void CheckPendingPayment()
        {
            var app = Xamarin.Forms.Application.Current;
            var billing = CrossInAppBilling.Current;
            var state = PurchaseState.Deferred;
            while (state == PurchaseState.Deferred)
            {
                await Task.Delay(CheckInterval);
                if (app != Xamarin.Forms.Application.Current)
                    return;
                try
                {
                    if (await billing.ConnectAsync(true))
                    {
                        var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                        // A purchase gone from the store's list was cancelled: nothing is left to watch.
                        if (purchases != null)
                            state = purchases.FirstOrDefault(p => p.ProductId == MyController.ProVersionItem)?.State ?? PurchaseState.Canceled;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    await billing.DisconnectAsync();
                }
            }

            if (state == PurchaseState.Purchased)
                await App.ServiceProvider.GetService<IInAppPurchaseService>().RestoreInApp(MyController.ProVersionItem, true);
            else if (state == PurchaseState.Canceled || state == PurchaseState.Purchasing)
                Helpers.Settings.PendingPurchase = null;
        }
    }
}
