// Replacement for CI.HttpClient's HttpResponseMessage<T>: the status and body of a reply received
// through System.Net.Http (see HttpClient.cs).
using System.Net;

namespace CI.HttpClient
{
    public class HttpResponseMessage<T>
    {
        public HttpStatusCode StatusCode { get; private set; }
        public bool IsSuccessStatusCode { get; private set; }
        /// <summary>The body; null when no reply arrived.</summary>
        public T Data { get; private set; }

        public HttpResponseMessage(HttpStatusCode statusCode, bool isSuccessStatusCode, T data)
        {
            StatusCode = statusCode;
            IsSuccessStatusCode = isSuccessStatusCode;
            Data = data;
        }
    }
}
