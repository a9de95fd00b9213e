// Shared part of the local stand-in servers (the game's messages and receipt validation servers can't be had here): a
// small HTTP server on this machine's loopback address that answers one request at a time.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Servers
{
    public abstract class LocalHttpServer : IDisposable
    {
        const int MaxStartAttempts = 5;

        HttpListener listener;
        Task serving;

        /// <summary>The port listened on, once started.</summary>
        public int Port { get; private set; }

        /// <summary>The server's root address, e.g. http://127.0.0.1:PORT/, once started.</summary>
        public string Url { get { return "http://" + IPAddress.Loopback + ":" + Port + "/"; } }

        public bool IsRunning { get { return listener != null && listener.IsListening; } }

        /// <summary>Starts listening on the loopback address, on the given port or (0) a free one.</summary>
        public void Start(int port = 0)
        {
            if (IsRunning) throw new InvalidOperationException("The server is already running on port " + Port);
            for (int attempt = 1; ; attempt++)
            {
                int chosen = port != 0 ? port : FreePort();
                HttpListener candidate = new HttpListener();
                candidate.Prefixes.Add("http://" + IPAddress.Loopback + ":" + chosen + "/");
                try
                {
                    candidate.Start();
                }
                catch (HttpListenerException)
                {
                    candidate.Close();
                    // A free port can be taken by someone else between finding and binding it.
                    if (port != 0 || attempt >= MaxStartAttempts) throw;
                    continue;
                }
                listener = candidate;
                Port = chosen;
                break;
            }
            serving = Task.Run(Serve);
        }

        /// <summary>Stops listening; a request being answered is finished first.</summary>
        public void Stop()
        {
            HttpListener stopping = listener;
            listener = null;
            if (stopping == null) return;
            stopping.Close();
            try { serving?.Wait(TimeSpan.FromSeconds(5)); }
            catch (AggregateException) { }
            serving = null;
        }

        public void Dispose() { Stop(); }

        /// <summary>Answers one request: the status code and the body (JSON) to send back.</summary>
        protected abstract (int status, string body) Handle(string method, Uri url, string requestBody);

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Serve()
        {
            HttpListener serving = listener;
            while (serving != null && serving.IsListening)
            {
                HttpListenerContext context;
                try { context = await serving.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { break; } // closed by Stop

                try
                {
                    string requestBody;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding ?? Encoding.UTF8))
                        requestBody = reader.ReadToEnd();

                    (int status, string body) answer;
                    try { answer = Handle(context.Request.HttpMethod, context.Request.Url, requestBody); }
                    catch (Exception e) { answer = (500, "{\"error\":" + Quote(e.Message) + "}"); }

                    byte[] bytes = Encoding.UTF8.GetBytes(answer.body ?? "");
                    context.Response.StatusCode = answer.status;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                    // The client went away; nothing to answer.
                }
                finally
                {
                    try { context.Response.Close(); } catch (Exception) { }
                }
            }
        }

        /// <summary>A JSON string literal.</summary>
        protected static string Quote(string text)
        {
            return System.Text.Json.JsonSerializer.Serialize(text ?? "");
        }
    }
}
