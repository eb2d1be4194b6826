// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest and WWWForm): real HTTP.
// The setting SERVER_URL, when set, replaces each URL's scheme and host, so that the scripts' servers
// are reached on this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// The error holds only the status code; Unity's also carries the reason phrase after it.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        HttpMethod method;
        string url;
        WWWForm form;

        public int timeout;
        public bool isNetworkError, isHttpError;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { method = HttpMethod.Get, url = uri };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest { method = HttpMethod.Post, url = uri, form = formData };
        }

        // The request lets go of its download handler, as Unity's does when it is disposed
        public void Dispose()
        {
            downloadHandler = null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Send() };
        }

        async Task Send()
        {
            string server = Environment.GetEnvironmentVariable("SERVER_URL");
            string target = string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
            try
            {
                var message = new HttpRequestMessage(method, target);
                if (form != null)
                {
                    message.Content = new FormUrlEncodedContent(form.fields);
                }
                using (var cancel = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan))
                {
                    HttpResponseMessage response = await client.SendAsync(message, cancel.Token);
                    downloadHandler.text = await response.Content.ReadAsStringAsync(cancel.Token);
                    if ((int)response.StatusCode >= 400)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + (int)response.StatusCode;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is OperationCanceledException ? "Request timeout" : e.Message;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;

        public override bool isDone { get { return task.IsCompleted; } }

        internal override void Wait()
        {
            task.Wait();
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
