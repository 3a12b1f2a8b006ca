using CatCafe.Interfaces;
using Purchasing;
using UPlatform;
using UnityEngine;

namespace CatCafe.Managers
{
    /// <summary>
    /// Store purchases for the shop through the maker's store plugin (RunawayIAP): it registers
    /// the storefront's SKUs with the store, opens the store's purchase for a SKU, and has every
    /// receipt the store gives confirmed by the platform server before the storefront is told the
    /// purchase completed. A purchase the store or the server refuses reaches the storefront as
    /// failed, so nothing is given for it.
    /// </summary>
    public class IAPManager
    {
        private IRunawayStorefront _storefront;
        private IPlatformServer _platformServer;

        public bool IsInitialised()
        {
            return RunawayIAP.IsInitialised;
        }

        /// <summary>
        /// Safe to call again (the shop does so on every game start): the store is only set up
        /// once.
        /// </summary>
        public void InitialisePurchasing(IRunawayStorefront storefront, IPlatformServer platformServer)
        {
            _storefront = storefront;
            _platformServer = platformServer;

            if (RunawayIAP.IsInitialised)
            {
                return;
            }

            RunawayIAP.Initialise(storefront.GetConsumableSkus(), storefront.GetNonConsumableSkus(), storefront.GetSubscriptionSkus(),
                () => Debug.Log("Store initialised."),
                reason => _storefront.OnInitialiseFailed(ToIAPError(reason)));
        }

        public string getLocalisedPriceString(string sku)
        {
            return RunawayIAP.GetLocalisedPriceString(sku);
        }

        public decimal getLocalisedPrice(string sku)
        {
            return RunawayIAP.GetLocalisedPrice(sku);
        }

        public string getLocalisedCurrencyCode(string sku)
        {
            return RunawayIAP.GetLocalisedCurrencyCode(sku);
        }

        public void PurchaseProduct(string sku)
        {
            if (!RunawayIAP.IsInitialised)
            {
                _storefront.OnPurchaseFailed(sku, IAPErrors.StoreNotInitialised);
                return;
            }

            RunawayIAP.PurchaseProduct(sku, ConfirmPurchase, (failedSku, reason) => _storefront.OnPurchaseFailed(failedSku, ToIAPError(reason)));
        }

        /// <summary>
        /// Dev setting FreePurchases: the pack is given as if the store and the server had
        /// accepted it.
        /// </summary>
        public void _debugGiveFreePurchase(string sku)
        {
            _storefront.OnPurchaseCompleted(sku);
        }

        /// <summary>
        /// The store took the payment; the server checks the receipt. Only a confirmed purchase
        /// completes, and the store transaction is closed on both the store and the server.
        /// </summary>
        private void ConfirmPurchase(string sku, string transactionId, string receipt)
        {
            IAPConfirmationData purchase = new IAPConfirmationData { sku = sku, transactionId = transactionId, receipt = receipt };
            _platformServer.ConfirmIAP(purchase, data =>
            {
                if (data.HasErrors())
                {
                    Debug.LogFormat("Purchase of {0} refused by the server: {1}", sku, string.Join(",", data.errors));
                    _storefront.OnPurchaseFailed(sku, data.IsSuccessStatusCode ? IAPErrors.InvalidReceipt : IAPErrors.TransportError);
                    return;
                }

                RunawayIAP.FinishTransaction(transactionId);
                _platformServer.CloseIAPTransaction(transactionId);
                _storefront.OnPurchaseCompleted(sku);
            });
        }

        private static IAPErrors ToIAPError(PurchaseFailureReason reason)
        {
            switch (reason)
            {
                case PurchaseFailureReason.PurchasingUnavailable:
                    return IAPErrors.PurchasingUnavailable;
                case PurchaseFailureReason.ExistingPurchasePending:
                    return IAPErrors.PurchasePending;
                case PurchaseFailureReason.ProductUnavailable:
                    return IAPErrors.ProductUnavailable;
                case PurchaseFailureReason.SignatureInvalid:
                    return IAPErrors.InvalidReceipt;
                default:
                    return IAPErrors.UnknownError;
            }
        }
    }
}
