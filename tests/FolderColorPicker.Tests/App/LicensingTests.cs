/*
 * Checks the program's LicenseManager in three states: a fresh manager with no stored licence, an
 * activation sent over HTTP to a local licence service that refuses the code, and a stored licence
 * bound to this machine whose signature fails. The activation test points the process-wide
 * WebRequest.DefaultWebProxy at the local service and puts it back in finally, so later requests
 * in the process go out as before. The stored-licence test uses StoredLicenceManager, which keeps
 * the product's key and domain but holds the licence in a MemorySaver.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ColorPalette;
using Common.Core.Serialization;
using FolderColorPicker.Tests.Licensing;
using LicenseService;
using Licensing;
using Xunit;

namespace FolderColorPicker.Tests.App
{
    /// <summary>The program's LicenseManager against the licence-service stand-in and stored licences.</summary>
    public sealed class LicensingTests
    {
        [Fact]
        public void FreshLicenseManager_WithoutLicenceFile_IsNotActivated()
        {
            var manager = new LicenseManager();

            Assert.False(manager.IsProductActivated(true));
            var info = manager.GetLicenseInfo(false);
            // With no licence the info object still exists: its raw type is the text "None" and
            // both expiry values are null.
            Assert.Equal("None", info.RawLicenseType);
            Assert.Null(info.ExpirationData);
            Assert.Null(info.ExpirationVersion);
        }

        [Fact]
        public void QueuedActivation_ReachesLicenceService_AndReportsItsRefusal_SavingNothing()
        {
            var service = new LicenseServiceStandIn();
            service.Start(0);
            // Kept so the finally block can put the process-wide proxy back.
            var proxy = WebRequest.DefaultWebProxy;
            // The product's ActivationUrl stays as it is; only the proxy setting leads it to 127.0.0.1.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + service.Port, true);
            try
            {
                var manager = new LicenseManager();
                ActivationResult result = null;
                string text = null;
                var done = new ManualResetEventSlim();
                // The answer is awaited through done below; the handler reads the error text from
                // the sending manager while the event is being raised.
                manager.ActivationStatusUpdated += (source, e) =>
                {
                    result = e;
                    text = source.ActivationErrorCodeText(source.AppLicenseManagerErrorNo);
                    done.Set();
                };

                manager.QueueRequestForActivation("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", null);

                // Waits at most 30 seconds for the answer, so a hang fails the test instead of
                // blocking it.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                Assert.False(result.ActivationSucceeded);
                // One request only: the refusal is not retried.
                Assert.Equal(1, service.RequestCount);
                Assert.Equal(202, manager.AppLicenseManagerErrorNo);
                Assert.Contains("The activation code cannot be accepted", text);
                // A refused code leaves no License in the manager's settings store.
                Assert.Null(manager.SettingsSaver.LoadSettings(typeof(License)));
                Assert.False(manager.IsProductActivated(true));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                service.Stop();
            }
        }

        [Fact]
        public void StoredLicence_BoundToThisMachine_WithSignatureThatDoesNotVerify_IsNotActivated()
        {
            var manager = new StoredLicenceManager();
            // 256 bytes from a fixed seed: repeatable, and not made with the product's key.
            var signature = new byte[256];
            new Random(11).NextBytes(signature);
            string hash;
            // The hash is Base64 of SHA-1 over machine id + product domain + "r4nd", the same text
            // the licence carries as RandValue, so the machine binding matches and only the
            // signature can fail.
            using (var sha1 = SHA1.Create())
                hash = Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(
                    new HardwareIdentifier(@"SOFTWARE\FolderColorPicker.Tests").MachineId + manager.ProductDomain + "r4nd")));
            manager.Saver.Stored = new License
            {
                Type = "Lifetime", Hash = hash, RandValue = "r4nd", ExpirationDate = "0", ExpirationVersion = "",
                Signature = Convert.ToBase64String(signature)
            };

            Assert.False(manager.IsProductActivated(true));
        }

        /// <summary>The product's key and rules, with the licence kept in memory instead of license.dat.</summary>
        private sealed class StoredLicenceManager : LicenseManagerBase
        {
            /// <summary>
            /// Whatever is put in Stored on this MemorySaver is what the manager reads as its saved
            /// licence.
            /// </summary>
            public readonly MemorySaver Saver = new MemorySaver();
            public override PublicKeyProviderBase KeyProvider { get { return new PublicKeyProvider(); } }
            public override string ActivationUrl { get { return "http://127.0.0.1:1/license-inapp.php"; } }
            public override string ProductDomain { get { return "fcpro.win"; } }
            public override SettingsSaverBase SettingsSaver { get { return Saver; } }
            public override Version AppVersion { get { return new Version(2, 0, 0, 0); } }
        }
    }
}
