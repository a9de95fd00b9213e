using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briteto
{
    /// <summary>
    /// One HTTP request to the game's servers, sent on a background task so that a coroutine can
    /// wait for it without blocking the frame: yield null until isDone, then read queryFailed,
    /// text and error.
    /// A request fails when it cannot be sent, times out, or gets a status other than 2xx.
    /// Requests to this machine (a loopback address) never go through a proxy.
    /// </summary>
    public class BritetoWebRequest
    {
        #region Constants
        public const float DEFAULT_TIME_OUT_DURATION = 15.0f;
        #endregion

        #region Variables/Properties
        private static HttpClient client;
        private static HttpClient loopbackClient;
        private static readonly object clientLock = new object();

        private readonly Task task;

        public string url { get; private set; }

        /// <summary>
        /// True once the request has an answer or has failed; the other fields are final then.
        /// </summary>
        public bool isDone
        {
            get { return task.IsCompleted; }
        }

        public bool queryFailed { get; private set; }
        public string text { get; private set; }
        public string error { get; private set; }
        #endregion

        #region Constructors
        private BritetoWebRequest(string url, HttpMethod method, string body, string contentType, float timeOutDuration)
        {
            this.url = url;
            text = string.Empty;
            error = string.Empty;

            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                queryFailed = true;
                error = "Invalid URL: " + url;
                task = Task.CompletedTask;
                return;
            }

            task = Task.Run(() => Send(uri, method, body, contentType, timeOutDuration));
        }

        public static BritetoWebRequest Get(string url, float timeOutDuration = DEFAULT_TIME_OUT_DURATION)
        {
            return new BritetoWebRequest(url, HttpMethod.Get, null, null, timeOutDuration);
        }

        public static BritetoWebRequest Post(string url, string body, string contentType, float timeOutDuration = DEFAULT_TIME_OUT_DURATION)
        {
            return new BritetoWebRequest(url, HttpMethod.Post, body, contentType, timeOutDuration);
        }
        #endregion

        #region Request
        /// <summary>
        /// Marks a finished request as failed, e.g. when its answer cannot be read.
        /// </summary>
        public void Fail(string reason)
        {
            queryFailed = true;
            error = reason;
        }

        private async Task Send(Uri uri, HttpMethod method, string body, string contentType, float timeOutDuration)
        {
            try
            {
                using (CancellationTokenSource timeOut = new CancellationTokenSource(TimeSpan.FromSeconds(Math.Max(0.1f, timeOutDuration))))
                using (HttpRequestMessage request = new HttpRequestMessage(method, uri))
                {
                    if (null != body)
                    {
                        request.Content = new StringContent(body, Encoding.UTF8, contentType ?? "text/plain");
                    }

                    using (HttpResponseMessage response = await GetClient(uri).SendAsync(request, timeOut.Token).ConfigureAwait(false))
                    {
                        text = await response.Content.ReadAsStringAsync(timeOut.Token).ConfigureAwait(false);

                        if (!response.IsSuccessStatusCode)
                        {
                            queryFailed = true;
                            error = string.Format("HTTP {0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                queryFailed = true;
                error = "Timed out after " + timeOutDuration + " seconds";
            }
            catch (Exception e)
            {
                queryFailed = true;
                error = e.GetBaseException().Message;
            }
        }

        private static HttpClient GetClient(Uri uri)
        {
            lock (clientLock)
            {
                if (uri.IsLoopback)
                {
                    if (null == loopbackClient)
                    {
                        HttpClientHandler handler = new HttpClientHandler();
                        handler.UseProxy = false;
                        loopbackClient = new HttpClient(handler);
                        loopbackClient.Timeout = Timeout.InfiniteTimeSpan;
                    }
                    return loopbackClient;
                }

                if (null == client)
                {
                    client = new HttpClient();
                    client.Timeout = Timeout.InfiniteTimeSpan;
                }
                return client;
            }
        }
        #endregion
    }
}
