/*
 * Starts a local licence service that refuses every request, on a port of its own for each test
 * instance. It checks that the activator and both clients turn each refusal into their failure
 * event with the service's code and text, save nothing and raise no success event. The service's
 * RequestCount shows whether a request was sent at all, so checks made before any request can be
 * told apart from service refusals.
 */
using System;
using System.Net;
using Licensing;
using LicenseService;
using Xunit;

namespace FolderColorPicker.Tests.Licensing
{
    /// <summary>The clients against the refusing licence-service stand-in, each on its own port.</summary>
    public sealed class LicenseServiceTests : IDisposable
    {
        private readonly LicenseServiceStandIn service = new LicenseServiceStandIn();
        private readonly string url;

        public LicenseServiceTests()
        {
            // Start(0) binds the service, and reading Port back afterwards gives the address that
            // was actually bound.
            service.Start(0);
            url = "http://127.0.0.1:" + service.Port;
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own service, stopped
        /// here.
        /// </summary>
        public void Dispose() { service.Stop(); }

        [Fact]
        public void KeyActivation_IsRefusedWithServiceReason_AndSavesNothing()
        {
            var activator = new TestActivator(url);
            ApiException failure = null;
            var activated = false;
            activator.ActivationFailed += e => failure = e;
            activator.Activated += (s, e) => activated = true;

            // Activate sends the key in one request. The refusal arrives through ActivationFailed
            // and Activated is never raised.
            activator.Activate("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", "user@example.com");

            Assert.False(activated);
            Assert.NotNull(failure);
            Assert.Equal(202, failure.ShiningErrorCode);
            Assert.Equal(0, failure.ShiningResult);
            // The service text already ends with a period, and the "Server error" form adds
            // another, giving two.
            Assert.Equal("Server error (code 202). The activation code cannot be accepted..", failure.ToString());
            // A refused activation saves nothing to the settings storage.
            Assert.Equal(0, activator.Saver.Saves);
            Assert.Equal(1, service.RequestCount);
        }

        [Fact]
        public void Trial_IsRefused_AndEmptyEmailFailsBeforeAnyRequest()
        {
            var activator = new TestActivator(url);
            ApiException failure = null;
            var granted = false;
            activator.TrialFailed += e => failure = e;
            activator.TrialActivated += (s, e) => granted = true;

            // An empty email fails inside the activator, so the ApiException has no service code
            // and RequestCount stays 0.
            activator.StartTrial("");
            Assert.Equal("Trial error. Provided email is empty", failure.Message);
            Assert.Null(failure.ShiningErrorCode);
            Assert.Equal(0, service.RequestCount);

            // With an email present, one request goes out. The refusal carries code 103 and a
            // message naming that email.
            activator.StartTrial("user@example.com");
            Assert.False(granted);
            Assert.Equal(103, failure.ShiningErrorCode);
            Assert.Equal("No trial is available for user@example.com.", failure.ShiningMessageText);
            Assert.Equal(1, service.RequestCount);
        }

        [Fact]
        public void SubscriptionUpgrade_EndsInErrorOccurredWithServiceCodeAndText()
        {
            // The client builds its request from the licences preloaded in its Store. The service
            // does not know that bundle and answers 302.
            var client = new TestActivationClient(url);
            ApiException failure = null;
            var received = false;
            client.ErrorOccurred += e => failure = e;
            client.ResultReceived += r => received = true;

            client.Activate();

            Assert.False(received);
            Assert.Equal(302, failure.ShiningErrorCode);
            Assert.Equal("Unknown bundle 'com.example.unknown'.", failure.ShiningMessageText);
        }

        [Fact]
        public void CustomerInfo_EndsInErrorOccurredWithServiceCodeAndText()
        {
            var client = new TestUserInfoClient(url);
            ApiException failure = null;
            var received = false;
            client.ErrorOccurred += e => failure = e;
            client.ResultReceived += r => received = true;

            client.RequestUserInfo();

            Assert.False(received);
            Assert.Equal(302, failure.ShiningErrorCode);
            Assert.Equal("Unknown bundle 'com.example.unknown'.", failure.ShiningMessageText);
        }

        [Fact]
        public void Clients_WithoutStoredLicenses_SendNothing()
        {
            var client = new TestActivationClient(url);
            // With nothing stored, LoadSettings yields null, so the client sends no request and
            // raises neither event.
            client.Store.Stored = null;
            var raised = false;
            client.ErrorOccurred += e => raised = true;
            client.ResultReceived += r => raised = true;

            client.Activate();

            Assert.False(raised);
            Assert.Null(client.GetLicenseSettings());
            Assert.Equal(0, service.RequestCount);
        }

        [Fact]
        public void Requests_HandOnTheBodyOfAnErrorStatus()
        {
            // Both request kinds treat a 404 reply as a response. They pass its status code and
            // body text to SuccessDelegate, which is why status changes from OK.
            foreach (WebRequestBase request in new WebRequestBase[] { new PostRequest(url + "/unknown") { Data = new byte[0] }, new GetRequest(url + "/unknown") })
            {
                var status = HttpStatusCode.OK;
                string message = null;
                request.SuccessDelegate += (stream, text, code) => { status = code; message = text; };
                request.FailedDelegate += e => message = e.Message;
                request.ExecuteRequest();
                Assert.Equal(HttpStatusCode.NotFound, status);
                Assert.Contains("Unknown endpoint", message);
            }
        }

        [Fact]
        public void UnreachableService_EndsInActivationFailed()
        {
            // No service answers at this address, so the transport error ends in ActivationFailed
            // without a service code but with a message.
            var activator = new TestActivator("http://127.0.0.1:1");
            ApiException failure = null;
            activator.ActivationFailed += e => failure = e;

            activator.Activate("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", "user@example.com");

            Assert.NotNull(failure);
            Assert.Null(failure.ShiningErrorCode);
            Assert.False(string.IsNullOrEmpty(failure.Message));
        }
    }
}
