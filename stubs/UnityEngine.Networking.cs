// Stand-in for UnityEngine.Networking: a real HTTP GET over HttpClient.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequest
    {
        static readonly HttpClient sClient = new HttpClient();
        string mUrl;
        Task mTask;

        public DownloadHandler downloadHandler = new DownloadHandler();
        // Set on a failed connection or a non-success status, else null.
        public string error { get; private set; }
        public bool isDone { get { return mTask != null && mTask.IsCompleted; } }

        public static UnityWebRequest Get(string uri)
        {
            UnityWebRequest request = new UnityWebRequest();
            request.mUrl = uri;
            return request;
        }

        /// <summary>
        /// Returns nothing in this stub, unlike Unity, which returns a
        /// UnityWebRequestAsyncOperation.
        /// </summary>
        public void SendWebRequest()
        {
            mTask = Task.Run(Receive);
        }

        async Task Receive()
        {
            try
            {
                using (HttpResponseMessage response = await sClient.GetAsync(mUrl))
                {
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}
