// Stand-in for the app store's billing plugin (namespace Purchasing): billing is not rebuilt. The
// store registers the SKUs it is given, knows no prices, and answers every purchase unpaid
// (declined), so nothing is ever bought.
using System;
using System.Collections.Generic;

namespace Purchasing
{
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        PaymentDeclined
    }

    public static class RunawayIAP
    {
        private static readonly HashSet<string> _skus = new HashSet<string>();

        public static bool IsInitialised { get; private set; }

        public static void Initialise(List<string> consumables, List<string> nonConsumables, List<string> subscriptions,
            Action onInitialised, Action<PurchaseFailureReason> onFailed)
        {
            _skus.UnionWith(consumables);
            _skus.UnionWith(nonConsumables);
            _skus.UnionWith(subscriptions);
            IsInitialised = true;
            onInitialised();
        }

        public static string GetLocalisedPriceString(string sku) { return ""; }

        public static decimal GetLocalisedPrice(string sku) { return 0m; }

        public static string GetLocalisedCurrencyCode(string sku) { return ""; }

        public static void PurchaseProduct(string sku, Action<string, string, string> onPurchased, Action<string, PurchaseFailureReason> onFailed)
        {
            if (!_skus.Contains(sku))
            {
                onFailed(sku, PurchaseFailureReason.ProductUnavailable);
            }
            else
            {
                onFailed(sku, PurchaseFailureReason.PaymentDeclined);
            }
        }

        public static void FinishTransaction(string transactionId) { }
    }
}
