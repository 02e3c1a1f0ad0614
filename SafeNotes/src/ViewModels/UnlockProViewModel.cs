/*
 * Drives the page for buying or restoring the pro version. On each appearance it sets
 * CanBuyProVersion from the stored purchase flag and refreshes both commands. It also starts a
 * price lookup through IInAppPurchaseService that fills ItemPrice, PriceText and CanShowPrice. The
 * buy and restore commands act only on the parameter "ProVersion" and call the service. Afterwards
 * they re-read the purchase flag and turn on AutoBackup once it is set. Both commands are enabled
 * only while not busy and while the product is not yet owned.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using SafeNotes.Services;
using SafeNotes.ViewModels.Popups;
using SafeNotes.Views;
using SafeNotes.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels
{
    [Preserve(AllMembers = true)]
    public class UnlockProViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts true so the commands are usable before OnAppearing computes the real value.
        /// </summary>
        private bool canBuyProVersion = true;
        /// <summary>
        /// Resolved once in the constructor from App.ServiceProvider and reused by the price
        /// lookup, purchase and restore.
        /// </summary>
        private readonly IInAppPurchaseService _inAppService;
        private string itemPrice;
        private bool canShowPrice;
        private string priceText;
        private Command buyInAppCommand;
        private Command restoreInAppCommand;

        public bool CanBuyProVersion
        {
            get => canBuyProVersion;
            set
            {
                if (canBuyProVersion == value) return;
                canBuyProVersion = value;
                OnPropertyChanged(nameof(CanBuyProVersion));
            }
        }

        public string ItemPrice
        {
            get => itemPrice;
            set
            {
                if (string.Equals(itemPrice, value, StringComparison.Ordinal)) return;
                itemPrice = value;
                OnPropertyChanged(nameof(ItemPrice));
            }
        }

        public bool CanShowPrice
        {
            get => canShowPrice;
            set
            {
                if (canShowPrice == value) return;
                canShowPrice = value;
                OnPropertyChanged(nameof(CanShowPrice));
            }
        }
        public string PriceText
        {
            get => priceText;
            set
            {
                if (string.Equals(priceText, value, StringComparison.Ordinal)) return;
                priceText = value;
                OnPropertyChanged(nameof(PriceText));
            }
        }

        public Command BuyInAppCommand
        {
            get => buyInAppCommand;
            set
            {
                if (Equals(buyInAppCommand, value)) return;
                buyInAppCommand = value;
                OnPropertyChanged(nameof(BuyInAppCommand));
            }
        }
        public Command RestoreInAppCommand
        {
            get => restoreInAppCommand;
            set
            {
                if (Equals(restoreInAppCommand, value)) return;
                restoreInAppCommand = value;
                OnPropertyChanged(nameof(RestoreInAppCommand));
            }
        }

        public UnlockProViewModel()
        {
            // The parameter is the CommandParameter from the view, passed to BuyInApp; the
            // canExecute check ignores it.
            BuyInAppCommand = new Command(
                async p => await BuyInApp(p),
                p => !IsBusy && CanBuyProVersion
            );
            RestoreInAppCommand = new Command(
               async p => await RestoreInApp(p),
               p => !IsBusy && CanBuyProVersion
           );
            Utils.SetNavigationBarColor();
            _inAppService = App.ServiceProvider.GetService<IInAppPurchaseService>();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Re-read on every appearance, so a purchase recorded in Settings since the last visit
            // disables both commands.
            CanBuyProVersion = !Settings.HasBoughtNoAdsInAppProduct;
            BuyInAppCommand.ChangeCanExecute();
            RestoreInAppCommand.ChangeCanExecute();
            // Not awaited, because OnAppearing is synchronous; the price properties update later,
            // when the lookup finishes.
            GetPriceInfo();


        }

        private async Task GetPriceInfo()
        {
            // Only the pro item is requested. Each returned product overwrites the properties, so
            // the last one wins. A null or empty result leaves CanShowPrice false. For example, a
            // LocalizedPrice of "$2.99" gives a PriceText of AppResources.NowOnly, a space, then
            // "$2.99".
            var p = await _inAppService.GetProductsInfo(new[] { MyController.ProVersionItem });
            if (p != null)
                foreach (var product in p)
                {
                    ItemPrice = product.LocalizedPrice;
                    CanShowPrice = true;
                    PriceText = AppResources.NowOnly + " " + ItemPrice;
                }
        }

        /// <summary>
        /// Re-queries both commands so their enabled state follows IsBusy and CanBuyProVersion.
        /// </summary>
        public override void OnResetProperty()
        {
            base.OnResetProperty();
            BuyInAppCommand.ChangeCanExecute();
            RestoreInAppCommand.ChangeCanExecute();
        }

        private async Task BuyInApp(object o)
        {
            // A null or non-string parameter does nothing; any other string shows a toast instead
            // of buying.
            var s = o as string;
            if (s != null)
            {
                if (s == "ProVersion")
                {
                    await _inAppService.BuyInApp(MyController.ProVersionItem);
                    // The result is taken from Settings after the call rather than from the call
                    // itself; AutoBackup is switched on only if the flag is now set.
                    CanBuyProVersion = !Settings.HasBoughtNoAdsInAppProduct;
                    if (Settings.HasBoughtNoAdsInAppProduct)
                        Settings.AutoBackup = true;
                }
                else
                    Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.Cannot_proceed_right_now__Try_later_);
            }
        }

        private async Task RestoreInApp(object o)
        {
            var s = o as string;
            if (s != null)
            {
                if (s == "ProVersion")
                {
                    // Same flow as BuyInApp, but restoring an earlier purchase of the pro item
                    // instead of buying it.
                    await _inAppService.RestoreInApp(MyController.ProVersionItem, false);
                    CanBuyProVersion = !Settings.HasBoughtNoAdsInAppProduct;
                    if (Settings.HasBoughtNoAdsInAppProduct)
                        Settings.AutoBackup = true;
                }
                else
                    Acr.UserDialogs.UserDialogs.Instance.Toast(AppResources.Cannot_proceed_right_now__Try_later_);
            }
        }
    }
}
