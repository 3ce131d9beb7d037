using System;
using System.IO;
using System.Net;

namespace Licensing {
    /// <summary>
    /// Shared state of the GET and POST requests. ExecuteRequest runs Execute on the caller's
    /// thread; the outcome arrives through SuccessDelegate or FailedDelegate.
    /// </summary>
    public abstract class WebRequestBase {
        private string url;
        private string userAgent;
        private WebHeaderCollection headers = new WebHeaderCollection();
        private HttpWebRequest httpRequest;

        public event Action<Stream, string, HttpStatusCode> SuccessDelegate;
        public event Action<Exception> FailedDelegate;

        public string Url {
            get { return this.url; }
            set { this.url = value; }
        }

        public string UserAgent {
            get { return this.userAgent; }
            set { this.userAgent = value; }
        }

        public WebHeaderCollection Headers {
            get { return this.headers; }
            set { this.headers = value; }
        }

        public HttpWebRequest HttpRequest {
            get { return this.httpRequest; }
            protected set { this.httpRequest = value; }
        }

        public void ExecuteRequest() {
            Execute();
        }

        protected abstract void Execute();

        /// <summary>
        /// A 4xx or 5xx status makes GetResponse throw; the response it carries still holds the
        /// service's body, so it is handed on like any other.
        /// </summary>
        protected static WebResponse GetResponse(HttpWebRequest request) {
            try {
                return request.GetResponse();
            } catch (WebException ex) when (ex.Response != null) {
                return ex.Response;
            }
        }

        protected void OnCompleted(Stream stream, string message, HttpStatusCode status) {
            SuccessDelegate?.Invoke(stream, message, status);
        }

        protected void OnFailed(Exception ex) {
            FailedDelegate?.Invoke(ex);
        }
    }
}
