/*
 * Runs InternetHelper against a local HTTP server that each test instance creates and disposes.
 * The server serves a fixed 5000-byte body at /files/data. At /echo it answers with the method,
 * content type, user agent and request body joined by spaces. Any other path gets null, which the
 * failure test sees as 404. The tests cover base-domain resolution, progress events, asynchronous
 * POST, cancellation partway through a download, errors returned in the result, and URL encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common.Core.Helpers;
using Xunit;

namespace FolderColorPicker.Tests.Core
{
    public sealed class InternetHelperTests : IDisposable
    {
        /// <summary>
        /// The values cycle every 251 bytes, so a chunk written at the wrong offset changes the
        /// bytes being compared.
        /// </summary>
        static readonly byte[] Body = Enumerable.Range(0, 5000).Select(i => (byte)(i % 251)).ToArray();
        readonly LocalHttpServer server = new LocalHttpServer(request =>
            request.Url.AbsolutePath == "/files/data" ? Body
            : request.Url.AbsolutePath == "/echo" ? Encoding.UTF8.GetBytes(request.HttpMethod + " " + request.ContentType + " " + request.UserAgent + " "
                + new StreamReader(request.InputStream).ReadToEnd())
            : null);
        /// <summary>
        /// Callers append paths directly, such as root + "echo", so Root carries its own trailing
        /// slash.
        /// </summary>
        string root => server.Root;

        public void Dispose() { server.Dispose(); }

        [Fact]
        public void GetResolvesAgainstBaseDomainAndReportsProgress()
        {
            // "data" resolves against BaseDomain. With BufferSize 1000 the 5000 bytes arrive in
            // five reads, and with the opening 0-of-5000 event that makes at least six progress
            // events.
            var helper = new InternetHelper { BaseDomain = root + "files/", BufferSize = 1000 };
            var progress = new List<long[]>();
            helper.DownloadProgressChanged += (s, e) => progress.Add(new[] { e.DownloadedSize, e.TotalSize });
            var result = helper.SendGETRequestWithResponse("data");
            Assert.True(result.Successful, result.Error?.ToString());
            Assert.Equal(Body, ((MemoryStream)result.Data).ToArray());
            // The first event reports nothing downloaded against the announced total of 5000. The
            // last event reports the whole body.
            Assert.Equal(new long[] { 0, 5000 }, progress.First());
            Assert.Equal(new long[] { 5000, 5000 }, progress.Last());
            Assert.True(progress.Count >= 6);
        }

        [Fact]
        public void PostAsyncSendsFormBodyAndRaisesCompleted()
        {
            var helper = new InternetHelper { UserAgent = "tester" };
            RequestCompletedEventArgs result = null;
            var done = new ManualResetEventSlim();
            helper.RequestCompleted += (s, e) => { result = e; done.Set(); };
            // The call returns at once and RequestCompleted fires later, so the test waits on the
            // event for up to ten seconds. The echo shows that the body goes out with the
            // form-urlencoded content type and the configured user agent.
            helper.SendPOSTRequestWithResponseAsync(root + "echo", Encoding.ASCII.GetBytes("a=1&b=2"));
            Assert.True(done.Wait(10000));
            Assert.True(result.Successful, result.Error?.ToString());
            Assert.Equal("POST application/x-www-form-urlencoded tester a=1&b=2", new StreamReader(result.Data).ReadToEnd());
        }

        [Fact]
        public void CancelStopsDownloadAndRaisesCanceled()
        {
            // BufferSize 500 caps the first non-zero progress value, which is why atCancel must
            // fall in 1..500.
            var helper = new InternetHelper { BufferSize = 500 };
            long atCancel = -1;
            bool canceled = false;
            helper.DownloadProgressChanged += (s, e) =>
            {
                // Cancels from inside the first progress event that reports data. The guard keeps
                // it to one cancel even if more events arrive.
                if (e.DownloadedSize > 0 && atCancel < 0) { atCancel = e.DownloadedSize; helper.CancelDownload(); }
            };
            helper.DownloadCanceled += (s, e) => canceled = true;
            var output = new MemoryStream();
            var result = helper.SendGETRequestWithResponse(root + "files/data", output);
            // A cancelled download still counts as successful. The output stream holds exactly the
            // bytes read before the cancel.
            Assert.True(result.Successful, result.Error?.ToString());
            Assert.True(canceled);
            Assert.InRange(atCancel, 1, 500);
            Assert.Equal(atCancel, output.Length);

            canceled = false;
            // Reusing the same helper shows that a new request clears the cancelled state, so the
            // second download completes in full.
            var next = helper.SendGETRequestWithResponse(root + "files/data");
            Assert.False(canceled);
            Assert.False(helper.IsDownloadCanceled);
            Assert.Equal(Body, ((MemoryStream)next.Data).ToArray());
        }

        [Fact]
        public void FailedRequestsReturnTheErrorInsteadOfThrowing()
        {
            var helper = new InternetHelper();
            // A 404 comes back as a WebException in Error, with the response still attached,
            // rather than being thrown. With no output stream given, Data stays null.
            var missing = helper.SendGETRequestWithResponse(root + "nothing");
            Assert.False(missing.Successful);
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)Assert.IsType<WebException>(missing.Error).Response).StatusCode);
            Assert.Null(missing.Data);

            var output = new MemoryStream();
            var post = helper.SendPOSTRequestWithResponse(root + "nothing", new byte[] { 1 }, output);
            Assert.False(post.Successful);
            // When the caller supplies an output stream, it is returned as Data even on failure.
            Assert.Same(output, post.Data);

            // Without a BaseDomain a relative address cannot form a URI, and the resulting error
            // is returned in the same way. The plain SendGETRequest variant still reports success
            // for a reachable URL.
            Assert.IsType<UriFormatException>(helper.SendGETRequest("relative/only").Error);
            Assert.True(helper.SendGETRequest(root + "files/data").Successful);
        }

        [Fact]
        public void UrlEncodeEscapesUnsafeBytesOfUtf8()
        {
            // A space becomes '+'. Other unsafe characters become lowercase %xx of their UTF-8
            // bytes, so é turns into two escapes, c3 and a9, and '~' is escaped as well.
            Assert.Equal("a+b%26%3d%2b%2c%c3%a9%7e", InternetHelper.UrlEncode("a b&=+,é~"));
            // Letters, digits and -_.!*'() pass through unchanged.
            Assert.Equal("Az09-_.!*'()", InternetHelper.UrlEncode("Az09-_.!*'()"));
            // The byte overload escapes raw bytes directly, and a null string gives null.
            Assert.Equal("%00%ff", InternetHelper.UrlEncode(new byte[] { 0, 255 }));
            Assert.Null(InternetHelper.UrlEncode((string)null));
        }
    }
}
