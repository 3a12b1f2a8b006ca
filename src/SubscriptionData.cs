/*
 * Holds the result of a subscribe request. ProcessResponse copies the HTTP status and fills
 * success and message from the UTF-8 JSON body only on a successful status. It then invokes
 * subDelegate whether or not the request succeeded.
 */
using System.Text;

using UPlatform;
using Newtonsoft.Json;
using CI.HttpClient;

public class SubscriptionData : ReturnedData
{
    public bool success;
    public string message;
    public SubscriptionDelegate subDelegate;

    public SubscriptionData(SubscriptionDelegate sdd) { subDelegate = sdd; }

    public void ProcessResponse(HttpResponseMessage<byte[]> responseMessage)
    {
        StatusCode = responseMessage.StatusCode;
        IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

        if (IsSuccessStatusCode)
            JsonConvert.PopulateObject(Encoding.UTF8.GetString(responseMessage.Data), this);

        subDelegate(this);
    }
}
