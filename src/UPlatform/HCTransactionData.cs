using System.Text;
using CI.HttpClient;

namespace UPlatform
{
    /// <summary>
    /// Server reply to a hard currency change: the id of the transaction it recorded.
    /// </summary>
    [System.Serializable]
    public class HCTransactionData : ReturnedData
    {
        public long hc_transaction_id;
        public HCTransactionDelegate transactionDelegate;

        public HCTransactionData(HCTransactionDelegate td)
        {
            transactionDelegate = td;
        }

        internal void ProcessResponse(HttpResponseMessage<byte[]> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            if (IsSuccessStatusCode)
            {
                Newtonsoft.Json.JsonConvert.PopulateObject(Encoding.UTF8.GetString(responseMessage.Data), this);
            }

            // Called on failure as well; callers must check for errors.
            transactionDelegate(this);
        }
    }
}
