namespace UPlatform
{
    /// <summary>
    /// The platform server without its game data types, for the purchase code.
    /// </summary>
    public interface IPlatformServer
    {
        void ConfirmIAP(IAPConfirmationData purchaseData, ConfirmIAPDelegate iapDelegate);
        void CloseIAPTransaction(string transactionId);
    }
}
