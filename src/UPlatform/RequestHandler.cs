using System;
using System.Text;
using CI.HttpClient;

namespace UPlatform
{
    /// <summary>
    /// One request to the platform server: headers are set first, then a single GET or JSON POST
    /// is sent and its reply handed to the given callback (a data object's ProcessResponse) on the
    /// main thread.
    /// </summary>
    public class RequestHandler
    {
        private readonly Uri _uri;
        private readonly HttpClient _client;

        public RequestHandler(string url)
        {
            _uri = new Uri(url);
            _client = new HttpClient();
        }

        /// <summary>
        /// Setting a header again replaces its value.
        /// </summary>
        public void SetHeader(string name, string value)
        {
            _client.Headers[name] = value;
        }

        public void PostJson(string json, Action<HttpResponseMessage<byte[]>> responseCallback)
        {
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            _client.Post(_uri, content, HttpCompletionOption.ResponseContentRead, responseCallback);
        }

        public void PerformGet(Action<HttpResponseMessage<string>> responseCallback)
        {
            _client.GetString(_uri, responseCallback);
        }
    }
}
