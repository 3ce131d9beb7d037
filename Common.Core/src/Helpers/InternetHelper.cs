/*
 * Performs HTTP GET and POST requests through HttpWebRequest, either on the calling thread or on a
 * new background thread. The outcome is returned or raised through RequestCompleted as a
 * RequestCompletedEventArgs. Each Send method builds its request with GenerateGETRequest or
 * GeneratePOSTRequest, which apply the instance's base URI, user agent and timeout. It then
 * discards the response, buffers it in memory, or copies it into a caller stream through
 * WriteHttpWebResponseToStream. That copy loop obeys the shared pause object and cancel flag, so
 * Suspend, Resume and CancelDownload can act from another thread while a download runs.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using Common.Core.Synchronization;
using System.Threading;
using System.Collections.Generic;
namespace Common.Core.Helpers
{
    public class InternetHelper
    {
        const string InternetTestDomain = "www.google.com";
        /// <summary>
        /// Seed for the UserAgent of instances created afterwards; changing it does not alter
        /// instances already constructed, since each copies the value in its field initializer.
        /// </summary>
        static string defaultUserAgent = "";
        /// <summary>
        /// Opens a TCP connection to InternetTestDomain on port 80 and closes it at once; any
        /// exception, such as a failed name lookup or a refused connection, yields false. Each read
        /// makes a new connection and blocks the caller until the connect succeeds or fails.
        /// </summary>
        public static bool ConnectionExists
        {
            get
            {
                try
                {
                    var client = new System.Net.Sockets.TcpClient(InternetTestDomain, 80);
                    client.Close();
                    return true;
                }
                catch { return false; }
            }
        }
        public static string DefaultUserAgent
        {
            get { return defaultUserAgent; }
            set { defaultUserAgent = value; }
        }
        /// <summary>
        /// Copied from DefaultUserAgent when the instance is constructed; later changes to the
        /// static value are not seen here.
        /// </summary>
        string userAgent = defaultUserAgent;
        /// <summary>
        /// When non-null, every requestString is resolved relative to this absolute URI; when null,
        /// requestString must itself be an absolute URI or the Uri constructor throws.
        /// </summary>
        string baseDomain;
        /// <summary>
        /// Applied to both Timeout and ReadWriteTimeout of each request as whole milliseconds, so
        /// the 30-second default becomes 30000.
        /// </summary>
        TimeSpan timeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Used as the read buffer length in the copy loop and as the initial capacity of the
        /// MemoryStream that buffers responses; with 0 the first Read returns 0 and the body comes
        /// back empty.
        /// </summary>
        int bufferSize = 2048;
        public string BaseDomain
        {
            get { return baseDomain; }
            set { baseDomain = value; }
        }
        public string UserAgent
        {
            get { return userAgent; }
            set { userAgent = value; }
        }
        public TimeSpan Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; }
        }
        /// <summary>
        /// Shared between the copy loop, which blocks in WaitForResumeIfPause while it is set, and
        /// the Suspend, Resume and CancelDownload calls, which may come from another thread.
        /// </summary>
        PauseObject downloadPausedObj = new PauseObject();
        public bool IsDownloadPaused
        {
            get { return downloadPausedObj.Pause; }
            set { downloadPausedObj.Pause = value; }
        }
        public void Suspend() { downloadPausedObj.Pause = true; }
        public void Resume() { downloadPausedObj.Pause = false; }
        /// <summary>
        /// Checked by the copy loop before each read and again after each pause wait.
        /// </summary>
        bool isDownloadCanceled = false;
        public bool IsDownloadCanceled { get { return isDownloadCanceled; } }
        public void CancelDownload()
        {
            // The flag holds until the next request on this instance is built, so IsDownloadCanceled
            // still tells the caller that the last download was cancelled.
            isDownloadCanceled = true;
            // Lifting the pause wakes a loop blocked in WaitForResumeIfPause so it can see the
            // cancel flag and stop rather than stay blocked.
            downloadPausedObj.Pause = false;
        }
        /// <summary>
        /// Builds a GET request that uses the system proxy and default credentials; it clears the
        /// cancel flag first, so a CancelDownload issued before this point has no effect on the new
        /// download.
        /// </summary>
        HttpWebRequest GenerateGETRequest(string requestString)
        {
            isDownloadCanceled = false;
            // This is a process-wide ServicePointManager setting, so it applies to every later
            // request in the process, not just this one.
            ServicePointManager.Expect100Continue = false;
            var uri = baseDomain != null ? new Uri(new Uri(baseDomain), requestString) : new Uri(requestString);

            HttpWebRequest result = (HttpWebRequest)WebRequest.Create(uri);

            result.Proxy = WebRequest.GetSystemWebProxy();
            result.Credentials = CredentialCache.DefaultCredentials;
            result.UserAgent = userAgent;

            result.Method = "GET";
            // A timeout too large for int makes Convert throw an OverflowException, which the Send
            // methods return as a failed result.
            result.ReadWriteTimeout = result.Timeout = Convert.ToInt32(timeout.TotalMilliseconds);

            return result;
        }
        /// <summary>
        /// Builds a POST request like GenerateGETRequest but also sends the body: ContentLength is
        /// set from data, and the bytes are written and the request stream closed before returning,
        /// so callers only call GetResponse. A null data throws here and surfaces as a failed
        /// result.
        /// </summary>
        HttpWebRequest GeneratePOSTRequest(string requestString, byte[] data)
        {
            isDownloadCanceled = false;
            ServicePointManager.Expect100Continue = false;
            var uri = baseDomain != null ? new Uri(new Uri(baseDomain), requestString) : new Uri(requestString);

            HttpWebRequest result = (HttpWebRequest)WebRequest.Create(uri);

            result.Proxy = WebRequest.GetSystemWebProxy();
            result.Credentials = CredentialCache.DefaultCredentials;
            result.UserAgent = UserAgent;

            result.Method = "POST";
            result.ReadWriteTimeout = result.Timeout = Convert.ToInt32(timeout.TotalMilliseconds);
            // The body is sent exactly as given and not encoded here, so data should already be in
            // form-encoded shape, such as name=value pairs escaped with UrlEncode.
            result.ContentType = "application/x-www-form-urlencoded";
            result.ContentLength = data.Length;

            using (Stream requestStream = result.GetRequestStream())
                requestStream.Write(data, 0, data.Length);
            return result;
        }
        /// <summary>
        /// Buffers the whole response body in memory and rewinds it to position 0 so the consumer
        /// reads from the start; after a cancel it holds only the bytes received before it.
        /// </summary>
        Stream GetStreamFromHttpWebResponse(HttpWebResponse response)
        {
            MemoryStream result = new MemoryStream(this.bufferSize);
            WriteHttpWebResponseToStream(response, result);
            result.Seek(0, SeekOrigin.Begin);
            return result;
        }
        /// <summary>
        /// Copies the response body to outputStream in bufferSize chunks and closes the response
        /// stream and the response even when reading or writing throws; outputStream itself is left
        /// open at its end position.
        /// </summary>
        void WriteHttpWebResponseToStream(HttpWebResponse response, Stream outputStream)
        {
            // ContentLength is -1 when the server sends no length, and that value is passed
            // unchanged as the total in every progress event.
            var contentLength = response.ContentLength;
            try
            {
                Stream recvStream = response.GetResponseStream();
                try
                {
                    byte[] buffer = new byte[bufferSize];
                    int lastReadLen = 0;
                    long receivedTotal = 0;

                    // A pause set before the transfer begins holds back even the first progress
                    // event, which reports 0 received before any byte is read.
                    downloadPausedObj.WaitForResumeIfPause();
                    RaiseDownloadProgressChanged(receivedTotal, contentLength);

                    // Cancel is tested before each Read so a cancelled download stops without
                    // another blocking read, and a Read returning 0 marks the end of the body.
                    // Example: a 5000-byte body with the default 2048 buffer, if each read fills
                    // the buffer, reads 2048, 2048 and 904 bytes and reports 0, 2048, 4096 and
                    // 5000.
                    while (!isDownloadCanceled && (lastReadLen = recvStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        downloadPausedObj.WaitForResumeIfPause();
                        // A CancelDownload during a pause also unpauses, so this second check
                        // drops the chunk already read instead of writing it.
                        if (isDownloadCanceled) break;

                        outputStream.Write(buffer, 0, lastReadLen);

                        receivedTotal += lastReadLen;
                        RaiseDownloadProgressChanged(receivedTotal, contentLength);
                    }
                    // Cancellation ends the copy without throwing, so the calling Send method
                    // still reports Successful; only this event and IsDownloadCanceled tell a
                    // cancel apart from a complete body.
                    if (isDownloadCanceled) RaiseDownloadCanceled();
                }
                finally { recvStream.Close(); }
            }
            finally { response.Close(); }
        }

        /// <summary>
        /// With async true the request runs on a new background thread, which does not keep the
        /// process alive, and RequestCompleted is raised on that thread; with false both happen on
        /// the caller's thread before returning. The other Async methods follow the same pattern.
        /// </summary>
        public void SendGETRequestAsync(string requestString, bool async = true)
        {
            if (async)
            {
                new Thread(() => { RaiseRequestCompleted(SendGETRequest(requestString)); }) { IsBackground = true }.Start();
                return;
            }

            RaiseRequestCompleted(SendGETRequest(requestString));
        }
        /// <summary>
        /// Closes the response without reading its body, so Data is always null; any exception,
        /// including the WebException GetResponse throws for an error status, becomes a result with
        /// Successful false and Error set.
        /// </summary>
        public RequestCompletedEventArgs SendGETRequest(string requestString)
        {
            try
            {
                var request = GenerateGETRequest(requestString);
                request.GetResponse().Close();

                return new RequestCompletedEventArgs(null, true);
            }
            catch (Exception ex)
            {
                return new RequestCompletedEventArgs(null, ex);
            }
        }

        public void SendGETRequestWithResponseAsync(string requestString, bool async = true)
        {
            if (async)
            {
                new Thread(() => { RaiseRequestCompleted(SendGETRequestWithResponse(requestString)); }) { IsBackground = true }.Start();
                return;
            }

            RaiseRequestCompleted(SendGETRequestWithResponse(requestString));
        }
        /// <summary>
        /// Returns the whole body in a rewound MemoryStream that the caller owns; on failure Data
        /// is null.
        /// </summary>
        public RequestCompletedEventArgs SendGETRequestWithResponse(string requestString)
        {
            try
            {
                var request = GenerateGETRequest(requestString);
                var response = (HttpWebResponse)request.GetResponse();
                var result = GetStreamFromHttpWebResponse(response);
                return new RequestCompletedEventArgs(result, true);
            }
            catch (Exception ex)
            {
                return new RequestCompletedEventArgs(null, ex);
            }
        }
        public RequestCompletedEventArgs SendGETRequestWithResponse(string requestString, Dictionary<string, string> headers)
        {
            try
            {
                var request = GenerateGETRequest(requestString);
                // A restricted header name such as User-Agent, or a name with invalid characters,
                // makes Headers.Add throw, and that is returned as a failed result.
                if (headers != null && headers.Count > 0)
                    foreach (var kvp in headers)
                        request.Headers.Add(kvp.Key, kvp.Value);

                var response = (HttpWebResponse)request.GetResponse();
                var result = GetStreamFromHttpWebResponse(response);
                return new RequestCompletedEventArgs(result, true);
            }
            catch (Exception ex)
            {
                return new RequestCompletedEventArgs(null, ex);
            }
        }
        public void SendGETRequestWithResponseAsync(string requestString, Stream outputStream, Dictionary<string, string> headers, bool async = true)
        {
            if (async)
            {
                new Thread(() => { RaiseRequestCompleted(SendGETRequestWithResponse(requestString, outputStream, headers)); }) { IsBackground = true }.Start();
                return;
            }

            RaiseRequestCompleted(SendGETRequestWithResponse(requestString, outputStream, headers));
        }
        public void SendGETRequestWithResponseAsync(string requestString, Dictionary<string, string> headers, bool async = true)
        {
            if (async)
            {
                new Thread(() => { RaiseRequestCompleted(SendGETRequestWithResponse(requestString, headers)); }) { IsBackground = true }.Start();
                return;
            }

            RaiseRequestCompleted(SendGETRequestWithResponse(requestString, headers));
        }
        /// <summary>
        /// Streams the body into the caller's stream instead of memory; Data is that same stream,
        /// not rewound, and on failure it is still returned with Error, possibly holding part of
        /// the body.
        /// </summary>
        public RequestCompletedEventArgs SendGETRequestWithResponse(string requestString, Stream outputStream, Dictionary<string, string> headers)
        {
            try
            {
                var request = GenerateGETRequest(requestString);
                if (headers != null && headers.Count > 0)
                    foreach (var kvp in headers)
                        request.Headers.Add(kvp.Key, kvp.Value);

                var response = (HttpWebResponse)request.GetResponse();
                WriteHttpWebResponseToStream(response, outputStream);
                return new RequestCompletedEventArgs(outputStream, true);
            }
            catch (Exception ex)
            {
                return new RequestCompletedEventArgs(outputStream, ex);
            }
        }

        public void SendGETRequestWithResponseAsync(string requestString, Stream outputStream, bool async = true)
        {
            if (async)
            {
                new Thread(() => { RaiseRequestCompleted(SendGETRequestWithResponse(requestString, outputStream)); }) { IsBackground = true }.Start();
                return;
            }

            RaiseRequestCompleted(SendGETRequestWithResponse(requestString, outputStream));
        }
        public RequestCompletedEventArgs SendGETRequestWithResponse(string requestString, Stream outputStream)
        {
            try
            {
                var request = GenerateGETRequest(requestString);
                var response = (HttpWebResponse)request.GetResponse();
                WriteHttpWebResponseToStream(response, outputStream);
                return new RequestCompletedEventArgs(outputStream, true);
            }
            catch (Exception ex)
            {
                return new RequestCompletedEventArgs(outputStream, ex);
            }
        }

        public void SendPOSTRequestAsync(string requestString, byte[] data, bool async = true)
        {
            if (async)
            {
                new Thread(() => { RaiseRequestCompleted(SendPOSTRequest(requestString, data)); }) { IsBackground = true }.Start();
                return;
            }

            RaiseRequestCompleted(SendPOSTRequest(requestString, data));
        }
        /// <summary>
        /// The body is sent while the request is generated and the response is closed unread, so
        /// Data is null in both outcomes.
        /// </summary>
        public RequestCompletedEventArgs SendPOSTRequest(string requestString, byte[] data)
        {
            try
            {
                var request = GeneratePOSTRequest(requestString, data);
                request.GetResponse().Close();

                return new RequestCompletedEventArgs(null, true);
            }
            catch (Exception ex)
            {
                return new RequestCompletedEventArgs(null, ex);
            }
        }
        public void SendPOSTRequestWithResponseAsync(string requestString, byte[] data, bool async = true)
        {
            if (async)
            {
                new Thread(() => { RaiseRequestCompleted(SendPOSTRequestWithResponse(requestString, data)); }) { IsBackground = true }.Start();
                return;
            }

            RaiseRequestCompleted(SendPOSTRequestWithResponse(requestString, data));
        }
        public RequestCompletedEventArgs SendPOSTRequestWithResponse(string requestString, byte[] data)
        {
            try
            {
                var request = GeneratePOSTRequest(requestString, data);
                var response = (HttpWebResponse)request.GetResponse();
                var result = GetStreamFromHttpWebResponse(response);
                return new RequestCompletedEventArgs(result, true);
            }
            catch (Exception ex)
            {
                return new RequestCompletedEventArgs(null, ex);
            }
        }

        public void SendPOSTRequestWithResponseAsync(string requestString, byte[] data, Stream outputStream, bool async = true)
        {
            if (async)
            {
                new Thread(() => { RaiseRequestCompleted(SendPOSTRequestWithResponse(requestString, data, outputStream)); }) { IsBackground = true }.Start();
                return;
            }

            RaiseRequestCompleted(SendPOSTRequestWithResponse(requestString, data, outputStream));
        }
        /// <summary>
        /// A failure while sending the body happens inside GeneratePOSTRequest, before anything is
        /// written to outputStream.
        /// </summary>
        public RequestCompletedEventArgs SendPOSTRequestWithResponse(string requestString, byte[] data, Stream outputStream)
        {
            try
            {
                var request = GeneratePOSTRequest(requestString, data);
                var response = (HttpWebResponse)request.GetResponse();
                WriteHttpWebResponseToStream(response, outputStream);
                return new RequestCompletedEventArgs(outputStream, true);
            }
            catch (Exception ex)
            {
                return new RequestCompletedEventArgs(outputStream, ex);
            }
        }
        /// <summary>
        /// Form-encodes a string by converting it to UTF-8 and escaping the bytes; null returns
        /// null. Letters, digits and ! ' ( ) * - . _ pass through, a space becomes +, and every
        /// other byte becomes % plus two lowercase hex digits, so "a b&amp;c" gives "a+b%26c".
        /// </summary>
        public static string UrlEncode(string str)
        {
            if (str == null) return null;

            byte[] bytes = Encoding.UTF8.GetBytes(str);
            // The escaped bytes are all ASCII, so decoding them as ASCII reproduces the encoded
            // text exactly.
            return Encoding.ASCII.GetString(UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false));
        }
        public static string UrlEncode(byte[] bytes)
        {
            if (bytes == null)
                return null;

            return Encoding.ASCII.GetString(UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false));
        }
        static byte[] UrlEncodeBytesToBytesInternal(byte[] bytes, int offset, int count, bool alwaysCreateReturnValue)
        {
            // The first pass only counts spaces and bytes that need escaping, so the second pass
            // can write into an exactly sized array.
            int blanks = 0;
            int unsafeCount = 0;
            for (int i = 0; i < count; i++)
            {
                // Each byte is widened to a char, so UTF-8 bytes of 0x80 and above fall outside
                // the safe ranges and are always escaped.
                char ch = (char)bytes[offset + i];
                if (ch == ' ')
                {
                    blanks++;
                }
                else if (!IsSafe(ch))
                {
                    unsafeCount++;
                }
            }
            // With nothing to escape, the input array itself is returned rather than a copy;
            // alwaysCreateReturnValue forces a fresh array instead.
            if (!alwaysCreateReturnValue && (blanks == 0) && (unsafeCount == 0))
            {
                return bytes;
            }
            // Spaces keep one byte each and escaped bytes grow to three, so "a b&" (4 bytes, 1
            // blank, 1 unsafe) needs 4 + 1*2 = 6 bytes and yields "a+b%26".
            byte[] buffer = new byte[count + (unsafeCount * 2)];
            int position = 0;
            for (int j = 0; j < count; j++)
            {
                byte value = bytes[offset + j];
                char ch = (char)value;
                if (IsSafe(ch))
                {
                    buffer[position++] = value;
                }
                else if (ch == ' ')
                {
                    // A space is written as '+', the form-encoding convention, rather than %20;
                    // IsSafe rejects the space, so this branch is reached.
                    buffer[position++] = 0x2b;
                }
                else
                {
                    // Writes '%' and then the high and low nibble as hex, so the byte 0x26 becomes
                    // '%', '2', '6'.
                    buffer[position++] = 0x25;
                    buffer[position++] = (byte)IntToHex((value >> 4) & 15);
                    buffer[position++] = (byte)IntToHex(value & 15);
                }
            }
            return buffer;
        }
        /// <summary>
        /// Letters, digits, '!' and the seven listed punctuation marks are safe; everything else,
        /// including ',', '+' and the space, is not.
        /// </summary>
        static Boolean IsSafe(char ch)
        {
            if (((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z')) || (ch >= '0' && ch <= '9'))
            {
                return true;
            }
            if (ch != '!')
            {
                switch (ch)
                {
                    case '\'':
                    case '(':
                    case ')':
                    case '*':
                    case '-':
                    case '.':
                    case '_':
                        return true;

                    case ',':
                    case '+':
                        return false;
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Maps 0 to 15 to one hex digit: 0-9 add 0x30 to give '0'-'9', and 10-15 count up from
        /// 'a', so 11 gives 'b'; the output is always lowercase.
        /// </summary>
        static char IntToHex(int n)
        {
            if (n <= 9)
            {
                return (char)(n + 0x30);
            }
            else return (char)((n - 10) + 0x61);
        }
        /// <summary>
        /// Validates the range before escaping: null with count 0 returns null, null otherwise
        /// throws, and offset plus count must lie within the array. Unlike UrlEncode, it always
        /// allocates a new array.
        /// </summary>
        static byte[] UrlEncodeToBytes(byte[] bytes, int offset, int count)
        {
            if ((bytes == null) && (count == 0))
            {
                return null;
            }
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            if ((offset < 0) || (offset > bytes.Length))
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            if ((count < 0) || ((offset + count) > bytes.Length))
            {
                throw new ArgumentOutOfRangeException("count");
            }
            return UrlEncodeBytesToBytesInternal(bytes, offset, count, true);
        }

        public event EventHandler<RequestCompletedEventArgs> RequestCompleted;
        /// <summary>
        /// The delegate is copied to a local so a handler removed by another thread between the
        /// null test and the call cannot cause a NullReferenceException; handlers run on whichever
        /// thread finished the request.
        /// </summary>
        void RaiseRequestCompleted(RequestCompletedEventArgs e)
        {
            var d = RequestCompleted;
            if (d != null)
                d(this, e);
        }
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        /// <summary>
        /// Called from inside the copy loop, so handlers run on the download thread and a slow
        /// handler slows the transfer.
        /// </summary>
        void RaiseDownloadProgressChanged(long downloaded, long totalSize)
        {
            var d = DownloadProgressChanged;
            if (d != null)
                d(this, new DownloadProgressChangedEventArgs(downloaded, totalSize));
        }
        public event EventHandler<DownloadCanceledEventArgs> DownloadCanceled;
        void RaiseDownloadCanceled()
        {
            var d = DownloadCanceled;
            if (d != null)
                d(this, new DownloadCanceledEventArgs());
        }
    }
    /// <summary>
    /// Data is null for requests that discard the body and for failed buffered requests, but holds
    /// the caller's stream for streaming requests even on failure.
    /// </summary>
    public class RequestCompletedEventArgs : EventArgs
    {
        bool successful;
        Exception error;
        Stream data;
        public bool Successful { get { return successful; } }
        public Exception Error { get { return error; } }
        public Stream Data { get { return data; } }
        public RequestCompletedEventArgs(Stream data, bool successful)
        {
            this.data = data;
            this.successful = successful;
        }
        /// <summary>
        /// Successful is derived from whether ex is null, so passing a null exception yields a
        /// successful result.
        /// </summary>
        public RequestCompletedEventArgs(Stream data, Exception ex) : this(data, ex == null) { error = ex; }
    }
    /// <summary>
    /// TotalSize is the response ContentLength and is -1 when the server sent none, so a percentage
    /// can only be computed when it is positive.
    /// </summary>
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        long downloadedSize;
        long totalSize;
        public long DownloadedSize { get { return downloadedSize; } }
        public long TotalSize { get { return totalSize; } }
        public DownloadProgressChangedEventArgs(long downloaded, long totalSize)
        {
            this.downloadedSize = downloaded;
            this.totalSize = totalSize;
        }
    }
    public class DownloadCanceledEventArgs : EventArgs
    {
    }
}
