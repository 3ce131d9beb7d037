using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ColorPalette;
using FolderColorPicker.Tests.Licensing;
using Licensing;
using Xunit;

namespace FolderColorPicker.Tests.App
{
    /// <summary>AppUpdater with the product's version rule and key, fed an appcast and a file from 127.0.0.1.</summary>
    public sealed class UpdateTests : IDisposable
    {
        /// <summary>
        /// 50 000 repeatable bytes: i * 13 cut to a byte.
        /// </summary>
        private static readonly byte[] Installer = Enumerable.Range(0, 50000).Select(i => (byte)(i * 13)).ToArray();
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fcp-update-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Read by the server's handler and written by Serve, hence the locks; an unknown path
        /// answers null.
        /// </summary>
        private readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
        private readonly LocalHttpServer server;
        private readonly string root;

        public UpdateTests()
        {
            server = new LocalHttpServer(request =>
            {
                byte[] answer;
                lock (served)
                    served.TryGetValue(request.Url.AbsolutePath, out answer);
                return answer;
            });
            // Serve builds every address as root + path, so appcast and file URLs point at this
            // server.
            root = server.Root;
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(dir, true);
        }

        private string Serve(string path, string signature, params Version[] versions)
        {
            // For version 3.2.1 an item is titled 3.2.1 and its enclosure is root +
            // "files/3.2.1.exe", with the installer's length and the given signature.
            var items = versions.Select(v => "<item><title>" + v + "</title><enclosure url=\"" + root + "files/" + v + ".exe\" sparkle:version=\"" + v +
                "\" length=\"" + Installer.Length + "\" sparkle:dsaSignature=\"" + signature + "\" type=\"application/octet-stream\" /></item>");
            lock (served)
            {
                served["/" + path] = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\" " +
                    "xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>" + string.Concat(items) + "</channel></rss>");
                // Every listed version's file serves the same Installer bytes.
                foreach (var v in versions)
                    served["/files/" + v + ".exe"] = Installer;
            }
            return root + path;
        }

        private static Version Current { get { return AppcastSource.CurrentVersion; } }

        [Fact]
        public void IsNewerVersion_AnswersAgainstTheRunningVersion()
        {
            var source = new AppcastSource();

            Assert.True(source.IsNewerVersion(new Version(Current.Major + 1, 0)));
            // A higher revision alone is enough.
            Assert.True(source.IsNewerVersion(new Version(Current.Major, Current.Minor, Current.Build, Current.Revision + 1)));
            Assert.False(source.IsNewerVersion(Current));
            // new Version(Major, Minor) leaves Build and Revision at -1, which sort below 0 and
            // up, so it counts as older than Current.
            Assert.False(source.IsNewerVersion(new Version(Current.Major, Current.Minor)));
            Assert.False(source.IsNewerVersion(null));
        }

        [Fact]
        public void Check_OffersOnlyANewerItem_AndReportsAnUnreachableAppcast()
        {
            var newer = new Version(Current.Major + 1, 2, 3);
            var older = new Version(Current.Major, Current.Minor);

            // Item order does not matter: the newer item among older and equal ones leads to
            // OnUpdateNeeded, and the empty signature plays no part at this stage.
            Assert.Equal("needed", Check(Serve("both.xml", "", older, newer, Current)));
            Assert.Equal("none", Check(Serve("old.xml", "", older, Current)));
            // When the appcast cannot be fetched, OnErrorOccurred reports reason Failed and no
            // update is offered.
            Assert.Equal("error Failed", Check("http://127.0.0.1:1/appcast.xml"));
        }

        private string Check(string appcastUrl)
        {
            var updater = new AppUpdater("FolderColorizer", new Source(appcastUrl), new Host(dir, null));
            // Stays "none" when neither event fires.
            var outcome = "none";
            updater.OnUpdateNeeded += (sender, e) => outcome = "needed";
            updater.OnErrorOccurred += (error, info) => outcome = "error " + info.Reason;
            Assert.True(updater.RunAsync().Wait(TimeSpan.FromSeconds(30)));
            return outcome;
        }

        [Fact]
        public void Download_ReportsProgress_AndAnInstallerTheProductKeyDidNotSign_IsRefusedAndNotRun()
        {
            using (var dsa = new DSACryptoServiceProvider(1024))
            {
                // The host carries the product's installer key, but the appcast signature is made
                // with a fresh DSA key, so verification must fail with Tampered.
                var host = new Host(dir, new UpdateHost().Installer);
                var progress = new List<double>();
                UpdateErrorInfo refused = null;
                var completed = false;
                Download(Sign(dsa), host, progress, (e, info) => refused = info, ok => completed = true);

                Assert.NotEmpty(progress);
                // PercentDownloaded runs up to 1.0, a fraction rather than a percentage.
                Assert.Equal(1.0, progress.Last());
                Assert.Equal(UpdateResult.UpdateReason.Tampered, refused.Reason);
                Assert.False(completed);
                Assert.Empty(host.Ran);
                // The refused file is neither run nor left in the installer directory.
                Assert.False(File.Exists(Path.Combine(dir, host.InstallerFileName)));
            }
        }

        [Fact]
        public void Download_SignedWithTheHostsKey_IsVerifiedAndRun()
        {
            using (var dsa = new DSACryptoServiceProvider(1024))
            {
                // The host key is the same fresh DSA key's public part, DER-encoded and Base64, so
                // the signature verifies.
                var host = new Host(dir, new TestKey(Convert.ToBase64String(Der.DsaPublicKey(dsa.ExportParameters(false)))));
                Exception error = null;
                bool? completed = null;
                Download(Sign(dsa), host, new List<double>(), (e, info) => error = e, ok => completed = ok);

                Assert.Null(error);
                Assert.True(completed);
                var path = Path.Combine(dir, host.InstallerFileName);
                Assert.Equal(new[] { path }, host.Ran);
                Assert.Equal(Installer, File.ReadAllBytes(path));
            }
        }

        /// <summary>
        /// RunAsync runs first so the updater has found the single newer item before DownloadUpdate
        /// is called.
        /// </summary>
        private void Download(string signature, Host host, List<double> progress, Action<Exception, UpdateErrorInfo> onError, Action<bool> onComplete)
        {
            var updater = new AppUpdater("FolderColorizer", new Source(Serve("appcast.xml", signature, new Version(Current.Major + 1, 0, 0))), host);
            updater.OnDownloadProgressChanged += (sender, e) => progress.Add(e.PercentDownloaded);
            updater.OnErrorOccurred += onError;
            updater.OnDownloadComplete += onComplete;
            Assert.True(updater.RunAsync().Wait(TimeSpan.FromSeconds(30)));
            Assert.True(updater.DownloadUpdate().Wait(TimeSpan.FromSeconds(30)));
        }

        /// <summary>The appcast's DSA signature (DER r,s over SHA-1 of the file's SHA-1) of the served installer.</summary>
        private static string Sign(DSACryptoServiceProvider dsa)
        {
            using (var sha1 = SHA1.Create())
            {
                // DSACryptoServiceProvider signs a 20-byte hash and returns r then s, 20 bytes
                // each, as 40 bytes.
                var rs = dsa.CreateSignature(sha1.ComputeHash(sha1.ComputeHash(Installer)));
                // Each half becomes a DER INTEGER and the pair a SEQUENCE.
                return Convert.ToBase64String(Der.Seq(Der.Int(rs.Take(20).ToArray()), Der.Int(rs.Skip(20).ToArray())));
            }
        }

        /// <summary>The product's AppcastSource rule, read from another address.</summary>
        private sealed class Source : UpdateSourceBase
        {
            /// <summary>
            /// Version checks go to the product's AppcastSource; only the appcast addresses differ,
            /// and both point at the given URL.
            /// </summary>
            private readonly AppcastSource product = new AppcastSource();
            private readonly string url;
            public Source(string url) { this.url = url; }
            public override string AppcastUrl { get { return url; } }
            public override string TestAppcastUrl { get { return url; } }
            public override Version GetCurrentVersion() { return product.GetCurrentVersion(); }
            public override bool IsNewerVersion(Version value) { return product.IsNewerVersion(value); }
        }

        private sealed class Host : UpdateHostBase
        {
            private readonly string dir;
            private readonly UpdateInstaller key;
            public readonly List<string> Ran = new List<string>();
            public Host(string dir, UpdateInstaller key) { this.dir = dir; this.key = key; }
            public override string InstallerDirectory { get { return dir; } }
            public override string InstallerFileName { get { return "FolderColorizerUpdateTemp.exe"; } }
            public override UpdateInstaller Installer { get { return key; } }
            /// <summary>
            /// Records the path instead of starting the installer.
            /// </summary>
            public override void RunInstaller(string path) { Ran.Add(path); }
        }

        private sealed class TestKey : ProductKeyProviderBase
        {
            private readonly string key;
            public TestKey(string key) { this.key = key; }
            public override string PublicKey { get { return key; } }
        }
    }
}
