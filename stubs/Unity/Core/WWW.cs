// Stand-in for UnityEngine.WWW handed on to System.Net.Http: a real GET request; the coroutine waits until it is done;
// texture loads the downloaded bytes into a Texture2D.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly Task m_Task;
        byte[] m_Bytes;
        string m_Error;

        public WWW(string url)
        {
            m_Task = Fetch(url);
        }

        async Task Fetch(string url)
        {
            try
            {
                using (var r = await s_Client.GetAsync(url).ConfigureAwait(false))
                {
                    m_Bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!r.IsSuccessStatusCode) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e) { m_Error = e.InnerException?.Message ?? e.Message; m_Bytes = Array.Empty<byte>(); }
        }

        public bool isDone => m_Task.IsCompleted;
        /// <summary>
        /// The value jumps from 0 straight to 1 when the request ends, whereas Unity's WWW reports
        /// the fraction downloaded while the request runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public override bool keepWaiting => !isDone;
        public string error { get { m_Task.Wait(); return m_Error; } }
        public string text { get { m_Task.Wait(); return System.Text.Encoding.UTF8.GetString(m_Bytes ?? Array.Empty<byte>()); } }
        public Texture2D texture { get { m_Task.Wait(); var t = new Texture2D(2, 2); t.LoadImage(m_Bytes ?? Array.Empty<byte>(), false); return t; } }

        public void Dispose() { }
    }
}
