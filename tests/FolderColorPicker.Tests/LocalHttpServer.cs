/*
 * Serves test HTTP requests on the loopback address. The constructor picks a free port, starts an
 * HttpListener on it and gives Serve a background thread. Serve passes each request to the given
 * callback and writes the returned bytes back. Dispose closes the listener, which ends that
 * thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FolderColorPicker.Tests
{
    /// <summary>An HTTP server on a free port of 127.0.0.1; a request the answer gives null for gets 404.</summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerRequest, byte[]> answer;

        public LocalHttpServer(Func<HttpListenerRequest, byte[]> answer)
        {
            this.answer = answer;
            // Port 0 lets the system choose an unused port; the probe is stopped again so that
            // HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Root);
            listener.Start();
            // The thread is a background thread, so a listener still waiting for a request does
            // not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Root { get; }

        public void Dispose() { listener.Close(); }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var body = answer(context.Request);
                    // A null body gives 404 with an empty body; the status and length are set
                    // before anything is written to the stream.
                    context.Response.StatusCode = body == null ? 404 : 200;
                    body = body ?? new byte[0];
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { } // listener closed
        }
    }
}
