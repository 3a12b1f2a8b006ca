/*
 * Copies the status from an HTTP response into this object. On success it also merges the UTF-8
 * JSON body into its fields. It then passes itself to the delegate given at construction.
 */
using System.Text;
using CI.HttpClient;

namespace UPlatform
{
    [System.Serializable]
    public class EmptyData : ReturnedData
    {
        public EmptyDataDelegate emptyDataDelegate;

        public EmptyData(EmptyDataDelegate edd)
        {
            emptyDataDelegate = edd;
        }

        internal void ProcessResponse(HttpResponseMessage<byte[]> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            if (IsSuccessStatusCode)
            {
                var response = System.Text.Encoding.UTF8.GetString(responseMessage.Data);
                Newtonsoft.Json.JsonConvert.PopulateObject(response, this);
            }

            // The delegate runs on failure too, so callers check IsSuccessStatusCode.
            emptyDataDelegate(this);
        }
    }
}
