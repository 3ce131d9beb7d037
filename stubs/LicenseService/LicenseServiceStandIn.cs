// STAND-IN: replaces the licensing web service (POST .../license, .../license/trial,
// .../subscription/upgrade, .../customer/info) for tests and local runs. It ALWAYS REFUSES:
// it holds no product key, makes no licence or signature, and never answers result 1.
// It listens on 127.0.0.1 only and answers any Host header and absolute request URI, so a client
// can reach it through WebRequest.DefaultWebProxy without changing its URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace LicenseService
{
    public sealed class LicenseServiceStandIn
    {
        private TcpListener listener;
        private int requestCount;

        /// <summary>The port it listens on (the one chosen by the system when started with 0).</summary>
        public int Port { get; private set; }

        /// <summary>Requests answered since Start.</summary>
        public int RequestCount { get { return requestCount; } }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var accepting = new Thread(AcceptLoop) { IsBackground = true, Name = "LicenseServiceStandIn" };
            accepting.Start(listener);
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
        }

        private void AcceptLoop(object state)
        {
            var tcp = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try { client = tcp.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    stream.ReadTimeout = 10000;
                    var head = ReadHead(stream);
                    if (head == null) return;
                    var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var requestLine = lines[0].Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0) headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                    }

                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    int length = headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0;
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0) return;
                        read += n;
                    }

                    Interlocked.Increment(ref requestCount);
                    var path = requestLine.Length > 1 ? requestLine[1] : "/";
                    Uri absolute;
                    if (Uri.TryCreate(path, UriKind.Absolute, out absolute)) path = absolute.AbsolutePath;
                    HttpStatusCode status;
                    var reply = new JavaScriptSerializer().Serialize(Answer(requestLine[0], path.TrimEnd('/'), headers, Encoding.UTF8.GetString(body), out status));
                    var replyBytes = Encoding.UTF8.GetBytes(reply);
                    Write(stream, string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                        (int)status, status, replyBytes.Length));
                    stream.Write(replyBytes, 0, replyBytes.Length);
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// The refusal for one request. A well-formed request gets 202 with a shining_message
        /// whose result is 0 and whose errorCode/errorMessage say why; a malformed one gets 200
        /// with result/message/details (the clients read those on any status but 202).
        /// </summary>
        private static object Answer(string method, string path, IDictionary<string, string> headers, string body, out HttpStatusCode status)
        {
            status = HttpStatusCode.OK;
            if (!path.EndsWith("/license") && !path.EndsWith("/license/trial") && !path.EndsWith("/subscription/upgrade") && !path.EndsWith("/customer/info"))
            {
                status = HttpStatusCode.NotFound;
                return Malformed("Unknown endpoint", path);
            }
            if (method != "POST")
                return Malformed("Method not allowed", method + " " + path);
            string authorization;
            if (!headers.TryGetValue("Authorization", out authorization) || authorization.Length == 0)
                return Malformed("Not authorized", "The Authorization header is missing.");

            Dictionary<string, object> request;
            try { request = new JavaScriptSerializer().DeserializeObject(body) as Dictionary<string, object>; }
            catch (ArgumentException) { request = null; }
            if (request == null)
                return Malformed("Malformed request", "The body is not a JSON object.");

            status = HttpStatusCode.Accepted;
            if (path.EndsWith("/license/trial"))
            {
                var email = Text(request, "email");
                if (email.Length == 0) return Refusal(101, "Email is empty.");
                if (email.IndexOf('@') <= 0) return Refusal(102, "Email '" + email + "' is not valid.");
                return Refusal(103, "No trial is available for " + email + ".");
            }
            if (path.EndsWith("/license"))
            {
                if (Text(request, "hddserial").Length == 0) return Refusal(201, "Activation data is missing.");
                return Refusal(202, "The activation code cannot be accepted.");
            }

            // subscription/upgrade and customer/info: { "customer": "...", "licenses": [ { "bundle_id", "data" } ] }
            status = HttpStatusCode.OK;
            if (Text(request, "customer").Length == 0)
                return Malformed("Malformed request", "The customer field is missing.");
            var licenses = request.ContainsKey("licenses") ? request["licenses"] as object[] : null;
            if (licenses == null)
                return Malformed("Malformed request", "The licenses field is missing.");
            status = HttpStatusCode.Accepted;
            if (licenses.Length == 0) return Refusal(301, "No license was given.");
            var bundle = licenses[0] is Dictionary<string, object> first ? Text(first, "bundle_id") : string.Empty;
            return Refusal(302, "Unknown bundle '" + bundle + "'.");
        }

        private static object Refusal(int errorCode, string errorMessage)
        {
            return new Dictionary<string, object>
            {
                { "shining_message", new Dictionary<string, object> { { "result", 0 }, { "errorCode", errorCode }, { "errorMessage", errorMessage } } }
            };
        }

        private static object Malformed(string message, string details)
        {
            return new Dictionary<string, object> { { "result", "error" }, { "message", message }, { "details", details } };
        }

        private static string Text(Dictionary<string, object> values, string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value != null ? value.ToString().Trim() : string.Empty;
        }

        private static string ReadHead(Stream stream)
        {
            var head = new MemoryStream();
            int matched = 0, b;
            while (matched < 4 && (b = stream.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                matched = (b == (matched % 2 == 0 ? '\r' : '\n')) ? matched + 1 : (b == '\r' ? 1 : 0);
                if (head.Length > 65536) return null;
            }
            return matched == 4 ? Encoding.ASCII.GetString(head.ToArray(), 0, (int)head.Length - 4) : null;
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
