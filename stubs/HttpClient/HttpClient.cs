// Replacement for CI.HttpClient's HttpClient (CI.HttpClient is not available here): requests really go
// out through System.Net.Http, and each response callback is queued and run on the frame loop
// (UnityEngine.EngineStandIn.FrameTick), as the Unity main thread would receive it. With the device's network off
// (Application.internetReachability), a request gets no connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CI.HttpClient
{
    public class HttpClient
    {
        private static readonly System.Net.Http.HttpClient Sender = new System.Net.Http.HttpClient();
        private static readonly ConcurrentQueue<Action> Arrived = new ConcurrentQueue<Action>();
        private static int _pending;

        /// <summary>Requests gone out to the network whose response callback has not run yet (the stand-in's own, for tests to wait on).</summary>
        public static int Pending { get { return _pending; } }

        static HttpClient()
        {
            UnityEngine.EngineStandIn.FrameTick += DeliverArrived;
        }

        /// <summary>Headers sent with every request made by this client.</summary>
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public void GetString(Uri uri, Action<HttpResponseMessage<string>> responseCallback)
        {
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, uri);
            Send(request, bytes => bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes), responseCallback);
        }

        public void Post(Uri uri, IHttpContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback)
        {
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri);
            var body = new System.Net.Http.ByteArrayContent(content.ReadAsByteArray());
            body.Headers.TryAddWithoutValidation("Content-Type", content.ContentType);
            request.Content = body;
            Send(request, bytes => bytes, responseCallback);
        }

        private void Send<T>(System.Net.Http.HttpRequestMessage request, Func<byte[], T> read, Action<HttpResponseMessage<T>> responseCallback)
        {
            foreach (var header in Headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
            {
                // The device has no network: no connection, as CI.HttpClient reports it.
                request.Dispose();
                Arrived.Enqueue(() => responseCallback(new HttpResponseMessage<T>(default(HttpStatusCode), false, read(null))));
                return;
            }
            System.Threading.Interlocked.Increment(ref _pending);
            Task.Run(async () =>
            {
                HttpResponseMessage<T> response;
                try
                {
                    using (var reply = await Sender.SendAsync(request))
                    {
                        byte[] bytes = await reply.Content.ReadAsByteArrayAsync();
                        response = new HttpResponseMessage<T>(reply.StatusCode, reply.IsSuccessStatusCode, read(bytes));
                    }
                }
                catch (Exception)
                {
                    // No connection: no status and no body, as CI.HttpClient reports it.
                    response = new HttpResponseMessage<T>(default(HttpStatusCode), false, read(null));
                }
                finally
                {
                    request.Dispose();
                }
                Arrived.Enqueue(() =>
                {
                    System.Threading.Interlocked.Decrement(ref _pending);
                    responseCallback(response);
                });
            });
        }

        private static void DeliverArrived()
        {
            Action callback;
            while (Arrived.TryDequeue(out callback))
            {
                // An exception in a callback is logged and the frame loop goes on, as in Unity.
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
