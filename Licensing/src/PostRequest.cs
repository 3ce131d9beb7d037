/*
 * Sends an HTTP POST with an optional byte body and content type, then reports the response the
 * way a GET does. The buffered bytes, UTF-8 text and status code go to OnCompleted. An empty Url
 * or any exception goes to OnFailed.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Licensing {
    public class PostRequest : WebRequestBase {
        /// <summary>
        /// Applied to the request only when non-empty; otherwise this class sets no Content-Type.
        /// </summary>
        private string contentType;
        /// <summary>
        /// Request body; when null, no request stream is opened and nothing is written.
        /// </summary>
        private byte[] data;

        public PostRequest() {
        }
        public PostRequest(string url) {
            this.Url = url;
        }

        public string ContentType {
            get { return this.contentType; }
            set { this.contentType = value; }
        }

        public byte[] Data {
            get { return this.data; }
            set { this.data = value; }
        }
        protected override void Execute() {
            if (string.IsNullOrEmpty(this.Url)) {
                OnFailed(new Exception("Invalid request URL."));
                return;
            }

            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                this.HttpRequest = (HttpWebRequest)WebRequest.Create(this.Url);
                this.HttpRequest.Method = "POST";
                this.HttpRequest.Headers = this.Headers;

                if (!string.IsNullOrEmpty(this.ContentType)) {
                    this.HttpRequest.ContentType = this.ContentType;
                }

                if (!string.IsNullOrEmpty(this.UserAgent)) {
                    this.HttpRequest.UserAgent = this.UserAgent;
                }

                if (this.Data != null) {
                    // Set before the stream is opened so the Content-Length header matches the
                    // payload, e.g. a 42-byte array sends Content-Length: 42. An empty array still
                    // opens the stream and writes zero bytes.
                    this.HttpRequest.ContentLength = this.Data.Length;

                    using (Stream requestStream = this.HttpRequest.GetRequestStream()) {
                        requestStream.Write(this.Data, 0, this.Data.Length);
                    }
                }

                // The request stream was disposed above, which finishes the body before the
                // response is requested.
                using (WebResponse response = GetResponse(this.HttpRequest)) {
                    using (Stream responseStream = response.GetResponseStream()) {
                        using (MemoryStream buffer = new MemoryStream()) {
                            if (responseStream == null) {
                                OnCompleted(null, string.Empty, ((HttpWebResponse)response).StatusCode);
                                return;
                            }

                            responseStream.CopyTo(buffer);
                            // Rewound so a handler reading the buffer as a stream starts at the
                            // first byte, not at the end position CopyTo left.
                            buffer.Seek(0, SeekOrigin.Begin);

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
