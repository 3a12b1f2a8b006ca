using System.Collections.Generic;
using UPlatform;

namespace CatCafe.Interfaces
{
    /// <summary>
    /// The shop as the store sees it: the SKUs to register, and the answers to initialising and
    /// to each purchase.
    /// </summary>
    public interface IRunawayStorefront
    {
        List<string> GetConsumableSkus();
        List<string> GetNonConsumableSkus();
        List<string> GetSubscriptionSkus();
        void OnInitialiseFailed(IAPErrors error);
        void OnPurchaseCompleted(string sku);
        void OnPurchaseFailed(string sku, IAPErrors error);
    }
}
