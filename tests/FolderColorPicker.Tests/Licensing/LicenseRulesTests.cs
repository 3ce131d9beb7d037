/*
 * Checks licence rules that need no service reply. A stored licence whose signature does not
 * verify reads as no licence. The tests also cover key format, key normalisation, email format,
 * reading update enclosures from an appcast, and the three text forms of ApiException.
 */
using System;
using System.Xml;
using Licensing;
using Xunit;

namespace FolderColorPicker.Tests.Licensing
{
    public sealed class LicenseRulesTests
    {
        [Fact]
        public void StoredLicense_WithSignatureThatDoesNotVerify_ReadsAsNone()
        {
            var activator = new TestActivator("http://127.0.0.1:1");
            // The seeded random bytes are the same on every run and are not a signature made with
            // the test key.
            var signature = new byte[256];
            new Random(7).NextBytes(signature);
            // The Hash is built for this machine, so only the signature can make the licence fail.
            activator.Saver.Stored = new License
            {
                Type = "Lifetime", RandValue = "r4nd", Hash = activator.MachineHash("r4nd"),
                ExpirationDate = "0", ExpirationVersion = "9.0", Signature = Convert.ToBase64String(signature)
            };

            DateTime? expiration;
            Version version;
            // A licence that fails verification is reported as the type "None", with both out
            // values left null.
            Assert.Equal("None", activator.Details(out expiration, out version));
            Assert.Null(expiration);
            Assert.Null(version);
        }

        [Theory]
        [InlineData("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", true)]
        [InlineData("ABCDE-FGHIJ-KLMNO-PQRST-UVWX", false)]
        [InlineData(null, false)]
        public void IsKeyFormatValid(string key, bool valid)
        {
            Assert.Equal(valid, LicenseActivatorBase.IsKeyFormatValid(key));
        }

#pragma warning disable 618
        [Theory]
        [InlineData(" ab.cd,e:fg;hij klmno_pqrst-\r\n", "ABCDE-FGHIJ-KLMNO-PQRST")]
        [InlineData("ABCDE-FGHIJ-KLMNO-PQRS", "")]
        public void PrepareKey(string key, string prepared)
        {
            Assert.Equal(prepared, LicenseCheckerBase.PrepareKey(key));
        }
#pragma warning restore 618

        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("user.example.com", false)]
        [InlineData(null, false)]
        public void IsValidEmail(string email, bool valid)
        {
            Assert.Equal(valid, LicenseCheckerBase.IsValidEmail(email));
        }

        [Fact]
        public void AppcastItem_ReadsSparkleAttributes()
        {
            var doc = new XmlDocument();
            // The version, signature and type are namespaced attributes on the enclosure, while
            // url and length are plain attributes.
            doc.LoadXml("<rss xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel><item><title>2.1</title>" +
                "<enclosure url=\"http://127.0.0.1/FolderColorPicker-2.1.exe\" sparkle:version=\"2.1.0\" length=\"1234\" " +
                "sparkle:dsaSignature=\"MCwCFQ==\" sparkle:type=\"application/octet-stream\" /></item></channel></rss>");
            var item = new AppcastItem(doc.SelectSingleNode("//enclosure"));

            Assert.Equal("2.1.0", item.Version);
            Assert.Equal("http://127.0.0.1/FolderColorPicker-2.1.exe", item.Url);
            Assert.Equal("1234", item.Length);
            Assert.Equal("MCwCFQ==", item.Signature);
            Assert.Equal("application/octet-stream", item.Type);
            // No tag attribute is present, and Tag reads as an empty string rather than null.
            Assert.Equal(string.Empty, item.Tag);
        }

        [Fact]
        public void ApiException_ToString_HasThreeForms()
        {
            // When ApiMessageText is set it takes over the text, and both the constructor message
            // and ShiningErrorCode 5 are left out.
            Assert.Equal("API Error. Error message = Bad request. Error details = Missing field.",
                new ApiException("ignored") { ApiMessageText = "Bad request", ApiErrorDetails = "Missing field", ShiningErrorCode = 5 }.ToString());
            // With only a service code and text, the form is "Server error (code N). text.".
            Assert.Equal("Server error (code 500). Busy.",
                new ApiException("ignored") { ShiningErrorCode = 500, ShiningMessageText = "Busy" }.ToString());
            // Otherwise the constructor message is returned as given, and an empty message stays
            // empty.
            Assert.Equal("Request is empty.", new ApiException("Request is empty.").ToString());
            Assert.Equal(string.Empty, new ApiException(string.Empty).ToString());
        }
    }
}
