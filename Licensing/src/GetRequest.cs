/*
 * Sends an HTTP GET to Url and reports the whole response through the base class. OnCompleted
 * receives the body bytes in a rewound memory buffer, the same bytes decoded as UTF-8, and the
 * status code. An empty Url or any thrown exception goes to OnFailed.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Licensing {
    public class GetRequest : WebRequestBase {
        public GetRequest() {
        }
        public GetRequest(string url) {
            this.Url = url;
        }
        protected override void Execute() {
            if (string.IsNullOrEmpty(this.Url)) {
                OnFailed(new Exception("Invalid request URL."));
                return;
            }

            try {
                // This static setting applies to the whole process, so it also sets the protocol
                // for any later request the process makes.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                this.HttpRequest = (HttpWebRequest)WebRequest.Create(this.Url);
                this.HttpRequest.Method = "GET";
                this.HttpRequest.Headers = this.Headers;

                if (!string.IsNullOrEmpty(this.UserAgent)) {
                    this.HttpRequest.UserAgent = this.UserAgent;
                }

                // Non-success status codes reach OnCompleted with the service's body too; only
                // failures without a response go to OnFailed.
                using (WebResponse response = GetResponse(this.HttpRequest)) {
                    using (Stream responseStream = response.GetResponseStream()) {
                        using (MemoryStream buffer = new MemoryStream()) {
                            if (responseStream == null) {
                                OnCompleted(null, string.Empty, ((HttpWebResponse)response).StatusCode);
                                return;
                            }

                            responseStream.CopyTo(buffer);
                            buffer.Seek(0, SeekOrigin.Begin);

                            // GetBuffer exposes the backing array, which can be longer than the
                            // data written, so decoding stops at Length. For example, 300 bytes
                            // held in a 512-byte array decode only the 300. The buffer is disposed
                            // as soon as OnCompleted returns, so handlers must read it inside that
                            // call.
                            OnCompleted(buffer, Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length),
                                ((HttpWebResponse)response).StatusCode);
                        }
                    }
                }
            } catch (Exception ex) {
                OnFailed(ex);
            }
        }
    }
}
