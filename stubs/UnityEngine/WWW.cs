// Stand-in for UnityEngine.WWW: an HTTP GET run in the background.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        volatile bool done;

        public string text { get; private set; } = "";
        public string error { get; private set; }
        public bool isDone { get { return done; } }

        public WWW(string url)
        {
            Task.Run(async () =>
            {
                try
                {
                    text = await client.GetStringAsync(url);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                done = true;
            });
        }

        /// <summary>
        /// Dispose does nothing here, so the request keeps running, unlike Unity, which aborts it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
