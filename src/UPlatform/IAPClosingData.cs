namespace UPlatform
{
    /// <summary>
    /// Tells the server that a store transaction is finished, and on which store.
    /// </summary>
    [System.Serializable]
    public class IAPClosingData
    {
        public string transactionId;
        public bool amazon;
        public bool android;
    }
}
