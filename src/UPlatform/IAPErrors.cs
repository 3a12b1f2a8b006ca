namespace UPlatform
{
    /// <summary>
    /// Why a store initialisation or purchase failed.
    /// </summary>
    public enum IAPErrors
    {
        UnknownError,
        InvalidReceipt,
        ProductUnavailable,
        PurchasePending,
        PurchasingUnavailable,
        StoreNotInitialised,
        TransportError,
    }
}
