/*
 * Handles a login reply by copying the HTTP status. On success it caches the raw JSON under the
 * login cache file name, then fills userAccount, access_token and any other matching fields from
 * it.
 */
using System.Text;
using CI.HttpClient;

namespace UPlatform
{
    [System.Serializable]
    public class LoginData : ReturnedData
    {
        public UserAccountStruct userAccount;
        public string access_token;

        public ProcessLoginDelegate loginDelegate;

        public LoginData(ProcessLoginDelegate ld)
        {
            loginDelegate = ld;

            cacheFileName = Constants.CacheFileNames["LOGIN_DATA"];
        }

        internal void ProcessResponse(HttpResponseMessage<byte[]> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            if (IsSuccessStatusCode)
            {
                var response = Encoding.UTF8.GetString(responseMessage.Data);
                // Caching happens before PopulateObject, so the stored copy is the unmodified
                // response text.
                ReturnedDataSerialiser drs = new ReturnedDataSerialiser(true);
                drs.Serialise(response, cacheFileName);
               
                Newtonsoft.Json.JsonConvert.PopulateObject(response, this);
            }

            // The delegate runs on failure too; callers check IsSuccessStatusCode.
            loginDelegate(this);
        }
    }
}
