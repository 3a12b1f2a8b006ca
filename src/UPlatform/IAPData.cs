/*
 * ProcessResponse copies the status of the server's purchase confirmation reply, fills the fields
 * from the UTF-8 JSON body only on success, and then passes the object to the stored callback.
 */
using System.Text;
using CI.HttpClient;

namespace UPlatform
{
    /// <summary>
    /// Server reply to a purchase confirmation. A refused purchase comes back with errors.
    /// </summary>
    [System.Serializable]
    public class IAPData : ReturnedData
    {
        public ConfirmIAPDelegate iapDelegate;

        public IAPData(ConfirmIAPDelegate cd)
        {
            iapDelegate = cd;
        }

        internal void ProcessResponse(HttpResponseMessage<byte[]> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            if (IsSuccessStatusCode)
            {
                Newtonsoft.Json.JsonConvert.PopulateObject(Encoding.UTF8.GetString(responseMessage.Data), this);
            }

            // This runs on failure too, so the callback must check the status before using the
            // fields.
            iapDelegate(this);
        }
    }
}
