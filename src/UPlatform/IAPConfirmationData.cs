namespace UPlatform
{
    /// <summary>
    /// A store purchase sent to the server for confirmation before its contents are given.
    /// </summary>
    [System.Serializable]
    public class IAPConfirmationData
    {
        public string sku;
        public string transactionId;
        public string receipt;
    }
}
