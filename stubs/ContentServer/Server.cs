// Stand-in for the customer's backend and content host: a small HTTP/1.1 server on port 80 of a
// loopback address. The API ({address}/api/?request=NAME&cid=GUID...) answers with the file
// api/{GUID}/NAME.xml of the content folder; every other path is a file of the content folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ContentServer
{
    public class Server : IDisposable
    {
        #region Constants

        public const int Port = 80;

        /// <summary>
        /// The path of the API; the request name and the customer id are in the query.
        /// </summary>
        public const string ApiPath = "/api/";

        const int MaxHeaderBytes = 16 * 1024;

        /// <summary>
        /// Marks an API request for a customer id that has no folder: the backend answers with an error document.
        /// </summary>
        const string ApiUnknownCustomer = "<unknown customer>";

        static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".xml", "text/xml; charset=utf-8" },
            { ".txt", "text/plain; charset=utf-8" },
            { ".srt", "application/x-subrip; charset=utf-8" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".mp4", "video/mp4" },
            { ".mp3", "audio/mpeg" },
            { ".tbe", "application/octet-stream" },
        };

        #endregion

        #region Fields

        private readonly IPAddress address;
        private readonly string contentFolder;
        private TcpListener listener;
        private CancellationTokenSource cancellation;
        private Task acceptLoop;
        private readonly object clientsLock = new object();
        private readonly HashSet<TcpClient> clients = new HashSet<TcpClient>();

        #endregion

        #region Properties

        /// <summary>
        /// Print one line for each request to standard output.
        /// </summary>
        public bool Verbose { get; set; }

        /// <summary>
        /// Sends the media files (not the XML documents) at most this fast, a tenth of it every tenth of a second, as a slow
        /// network does (0: at once).
        /// </summary>
        public int BytesPerSecond { get; set; }

        public string Address
        {
            get { return address.ToString(); }
        }

        public string ContentFolder
        {
            get { return contentFolder; }
        }

        /// <summary>
        /// The static content host, as the app's Settings.BaseURL: http://{address}/
        /// </summary>
        public string BaseURL
        {
            get { return "http://" + Address + "/"; }
        }

        /// <summary>
        /// The API, as the app's Settings.WebRequestURL: http://{address}/api/?request=
        /// </summary>
        public string WebRequestURL
        {
            get { return "http://" + Address + ApiPath + "?request="; }
        }

        #endregion

        #region Constructors

        public Server(string address, string contentFolder)
        {
            this.address = IPAddress.Parse(address);
            this.contentFolder = Path.GetFullPath(contentFolder);
        }

        #endregion

        #region Public Methods

        public void Start()
        {
            if (listener != null)
                return;

            if (!Directory.Exists(contentFolder))
                throw new DirectoryNotFoundException("Content folder not found: " + contentFolder);

            var tcpListener = new TcpListener(address, Port);
            tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            tcpListener.Start();

            listener = tcpListener;
            cancellation = new CancellationTokenSource();
            acceptLoop = Task.Run(() => AcceptLoop(tcpListener, cancellation.Token));
        }

        public void Stop()
        {
            if (listener == null)
                return;

            cancellation.Cancel();
            listener.Stop();

            lock (clientsLock)
            {
                foreach (var client in clients)
                    client.Close();
                clients.Clear();
            }

            try
            {
                acceptLoop.Wait(TimeSpan.FromSeconds(2));
            }
            catch (AggregateException)
            {
            }

            cancellation.Dispose();
            cancellation = null;
            acceptLoop = null;
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        #endregion

        #region Connections

        async Task AcceptLoop(TcpListener tcpListener, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await tcpListener.AcceptTcpClientAsync(token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (token.IsCancellationRequested)
                        return;
                    continue;
                }

                lock (clientsLock)
                    clients.Add(client);

                _ = Task.Run(() => HandleClient(client, token));
            }
        }

        async Task HandleClient(TcpClient client, CancellationToken token)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    stream.ReadTimeout = 10000;
                    string header = await ReadHeader(stream, token);
                    if (header == null)
                        return;

                    await Respond(stream, header, token);
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                lock (clientsLock)
                    clients.Remove(client);
            }
        }

        static async Task<string> ReadHeader(NetworkStream stream, CancellationToken token)
        {
            var buffer = new List<byte>();
            var chunk = new byte[1024];

            while (buffer.Count < MaxHeaderBytes)
            {
                int read = await stream.ReadAsync(chunk, 0, chunk.Length, token);
                if (read == 0)
                    return buffer.Count == 0 ? null : Encoding.ASCII.GetString(buffer.ToArray());

                for (int i = 0; i < read; i++)
                    buffer.Add(chunk[i]);

                int count = buffer.Count;
                for (int i = Math.Max(0, count - read - 3); i + 3 < count; i++)
                {
                    if (buffer[i] == '\r' && buffer[i + 1] == '\n' && buffer[i + 2] == '\r' && buffer[i + 3] == '\n')
                        return Encoding.ASCII.GetString(buffer.ToArray(), 0, i);
                }
            }

            return Encoding.ASCII.GetString(buffer.ToArray());
        }

        #endregion

        #region Requests

        async Task Respond(NetworkStream stream, string header, CancellationToken token)
        {
            string requestLine = header.Split(new[] { "\r\n" }, StringSplitOptions.None)[0];
            string[] parts = requestLine.Split(' ');

            if (parts.Length < 3 || !parts[2].StartsWith("HTTP/", StringComparison.Ordinal))
            {
                await WriteResponse(stream, 400, "Bad Request", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Bad request\n"), true, token);
                Log(requestLine, 400);
                return;
            }

            string method = parts[0];
            string target = parts[1];
            bool sendBody = method != "HEAD";

            if (method != "GET" && method != "HEAD")
            {
                await WriteResponse(stream, 405, "Method Not Allowed", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Method not allowed\n"), sendBody, token);
                Log(method + " " + target, 405);
                return;
            }

            string path = target;
            string query = string.Empty;
            int queryStart = target.IndexOf('?');
            if (queryStart >= 0)
            {
                path = target.Substring(0, queryStart);
                query = target.Substring(queryStart + 1);
            }

            // Absolute-form targets ("GET http://host/path HTTP/1.1")
            Uri absolute;
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(path, UriKind.Absolute, out absolute))
                path = absolute.AbsolutePath;

            string decodedPath;
            try
            {
                decodedPath = Uri.UnescapeDataString(path);
            }
            catch (UriFormatException)
            {
                decodedPath = path;
            }

            string file = (decodedPath == ApiPath || decodedPath == ApiPath.TrimEnd('/')) && query.Length > 0
                ? ApiFile(ParseQuery(query))
                : ContentFile(decodedPath);

            if (file == ApiUnknownCustomer)
            {
                byte[] error = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<data><error>Unknown customer id</error></data>\n");
                await WriteResponse(stream, 200, "OK", ContentTypes[".xml"], error, sendBody, token);
                Log(method + " " + target, 200);
                return;
            }

            if (file == null || !File.Exists(file))
            {
                await WriteResponse(stream, 404, "Not Found", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found\n"), sendBody, token);
                Log(method + " " + target, 404);
                return;
            }

            byte[] body;
            try
            {
                body = File.ReadAllBytes(file);
            }
            catch (IOException)
            {
                await WriteResponse(stream, 500, "Internal Server Error", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Can't read file\n"), sendBody, token);
                Log(method + " " + target, 500);
                return;
            }

            string contentType;
            if (!ContentTypes.TryGetValue(Path.GetExtension(file), out contentType))
                contentType = "application/octet-stream";

            await WriteResponse(stream, 200, "OK", contentType, body, sendBody, token, Path.GetExtension(file) == ".xml" ? 0 : BytesPerSecond);
            Log(method + " " + target, 200);
        }

        /// <summary>
        /// The API's answer for a request: api/{cid}/{request}.xml of the content folder, or
        /// ApiUnknownCustomer when there is no folder for the customer id.
        /// </summary>
        string ApiFile(Dictionary<string, string> query)
        {
            string request, cid;
            if (!query.TryGetValue("request", out request) || !query.TryGetValue("cid", out cid))
                return null;

            if (!IsPlainName(request) || !IsPlainName(cid))
                return null;

            string customerFolder = Path.Combine(contentFolder, "api", cid);
            if (!Directory.Exists(customerFolder))
                return ApiUnknownCustomer;

            return Path.Combine(customerFolder, request + ".xml");
        }

        /// <summary>
        /// The file under the content folder for a URL path; null when the path leaves the folder.
        /// </summary>
        string ContentFile(string urlPath)
        {
            string relative = urlPath.TrimStart('/');
            if (relative.Length == 0)
                return null;

            foreach (string segment in relative.Split('/'))
            {
                if (segment.Length == 0 || segment == "." || segment == ".." || segment.IndexOf('\\') >= 0 || segment.IndexOf('\0') >= 0)
                    return null;
            }

            string full = Path.GetFullPath(Path.Combine(contentFolder, relative));
            string root = contentFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? contentFolder : contentFolder + Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, StringComparison.Ordinal))
                return null;

            return full;
        }

        static bool IsPlainName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                    continue;

                int equals = pair.IndexOf('=');
                string key = equals >= 0 ? pair.Substring(0, equals) : pair;
                string value = equals >= 0 ? pair.Substring(equals + 1) : string.Empty;
                key = WebUtility.UrlDecode(key);
                value = WebUtility.UrlDecode(value);

                if (!result.ContainsKey(key))
                    result[key] = value;
            }
            return result;
        }

        static async Task WriteResponse(NetworkStream stream, int status, string reason, string contentType, byte[] body, bool sendBody, CancellationToken token, int bytesPerSecond = 0)
        {
            var header = new StringBuilder();
            header.Append("HTTP/1.1 ").Append(status).Append(' ').Append(reason).Append("\r\n");
            header.Append("Content-Type: ").Append(contentType).Append("\r\n");
            header.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            header.Append("Cache-Control: no-cache\r\n");
            header.Append("Connection: close\r\n");
            header.Append("\r\n");

            byte[] headerBytes = Encoding.ASCII.GetBytes(header.ToString());
            await stream.WriteAsync(headerBytes, 0, headerBytes.Length, token);
            int chunk = bytesPerSecond > 0 ? Math.Max(1, bytesPerSecond / 10) : body.Length;
            for (int sent = 0; sendBody && sent < body.Length; sent += chunk)
            {
                if (sent > 0)
                    await Task.Delay(100, token);
                await stream.WriteAsync(body, sent, Math.Min(chunk, body.Length - sent), token);
                await stream.FlushAsync(token);
            }
            await stream.FlushAsync(token);
        }

        void Log(string request, int status)
        {
            if (Verbose)
                Console.WriteLine("{0} {1}", status, request);
        }

        #endregion
    }
}
