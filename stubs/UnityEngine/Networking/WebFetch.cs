// Stand-in for the Unity engine: the transfer behind WWW and UnityWebRequest, over HTTP(S) and file:///.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>One GET request run on a background task; isDone flips once everything else is set.</summary>
    internal sealed class WebFetch
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        // a loopback host is never reached through a proxy
        static readonly HttpClient s_LoopbackClient = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        volatile float m_Progress;

        public readonly string url;
        public byte[] bytes;
        public string error;
        public long responseCode;
        public bool isNetworkError;

        WebFetch(string url)
        {
            this.url = url;
        }

        public bool isDone { get { return m_Done; } }

        public float progress { get { return m_Done ? 1f : m_Progress; } }

        public static WebFetch Start(string url)
        {
            WebFetch fetch = new WebFetch(url);
            Task.Run(() => fetch.Run());
            return fetch;
        }

        public void Abort()
        {
            if (!m_Done)
                m_Cancel.Cancel();
        }

        async Task Run()
        {
            try
            {
                if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    ReadFile();
                else if (url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                                         url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
                    await ReadHttp().ConfigureAwait(false);
                else
                    Fail("<url> malformed");
            }
            catch (OperationCanceledException)
            {
                Fail("Request aborted");
            }
            catch (HttpRequestException e)
            {
                SocketException socket = e.InnerException as SocketException;
                if (socket != null && (socket.SocketErrorCode == SocketError.HostNotFound ||
                                       socket.SocketErrorCode == SocketError.NoData ||
                                       socket.SocketErrorCode == SocketError.TryAgain))
                    Fail("Cannot resolve destination host");
                else
                    Fail("Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            finally
            {
                m_Done = true;
            }
        }

        void Fail(string message)
        {
            error = message;
            isNetworkError = true;
            responseCode = 0;
        }

        void ReadFile()
        {
            string path = LocalPath(url);
            if (!File.Exists(path))
            {
                string unescaped = Uri.UnescapeDataString(path);
                if (File.Exists(unescaped))
                    path = unescaped;
            }
            if (!File.Exists(path))
            {
                Fail("Couldn't open file " + path);
                return;
            }
            bytes = File.ReadAllBytes(path);
        }

        /// <summary>file:///a/b, file:////a/b and file:///C:/a all name a local path.</summary>
        static string LocalPath(string fileUrl)
        {
            string rest = fileUrl.Substring("file:".Length).TrimStart('/');
            if (rest.Length > 1 && rest[1] == ':')
                return rest;
            return "/" + rest;
        }

        async Task ReadHttp()
        {
            Uri uri = new Uri(url);
            HttpClient client = uri.IsLoopback ? s_LoopbackClient : s_Client;
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
            using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token).ConfigureAwait(false))
            {
                long? length = response.Content.Headers.ContentLength;
                using (Stream stream = await response.Content.ReadAsStreamAsync(m_Cancel.Token).ConfigureAwait(false))
                using (MemoryStream memory = new MemoryStream())
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token).ConfigureAwait(false)) > 0)
                    {
                        memory.Write(buffer, 0, read);
                        if (length.HasValue && length.Value > 0)
                            m_Progress = Math.Min(0.99f, (float)memory.Length / length.Value);
                    }
                    bytes = memory.ToArray();
                }
                responseCode = (long)response.StatusCode;
                if (!response.IsSuccessStatusCode)
                {
                    string reason = string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase;
                    error = (int)response.StatusCode + " " + reason;
                }
            }
        }
    }
}
