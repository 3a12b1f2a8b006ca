/*
 * ProcessResponse copies the status of the server's session start reply, fills the fields from the
 * JSON text only on success, and then always calls the stored callback.
 */
using CI.HttpClient;

namespace UPlatform
{
    /// <summary>
    /// Server reply to a session start.
    /// </summary>
    [System.Serializable]
    public class SessionData : ReturnedData
    {
        public SessionDelegate sessionDelegate;

        public SessionData(SessionDelegate sd)
        {
            sessionDelegate = sd;
        }

        internal void ProcessResponse(HttpResponseMessage<string> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            if (IsSuccessStatusCode)
            {
                Newtonsoft.Json.JsonConvert.PopulateObject(responseMessage.Data, this);
            }

            // Failures arrive here too, so callers check IsSuccessStatusCode first.
            sessionDelegate(this);
        }
    }
}
