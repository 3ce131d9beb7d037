/*
 * Test doubles for the licensing base classes. MemorySaver keeps settings in memory and counts
 * saves. TextIdentifier and TextComponent return fixed strings from the abstract properties they
 * override. TestActivator and the two clients point at a given service URL with fixed product
 * values, and each has its own MemorySaver, which tests can preset and inspect. TestKeys creates
 * the RSA key and the stored licence document, and Der encodes the keys and signatures the tests
 * need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Common.Core.Serialization;
using Licensing;

namespace FolderColorPicker.Tests.Licensing
{
    /// <summary>Settings storage in memory; counts saves.</summary>
    internal sealed class MemorySaver : SettingsSaverBase
    {
        /// <summary>
        /// One field serves both sides: a save replaces it and a load hands it back.
        /// </summary>
        public object Stored;
        public int Saves;

        public override object LoadSettings(Type settingsType, string path = null)
        {
            // It is returned only when it is of the requested type. A null Stored fails the type
            // check and yields null.
            return settingsType.IsInstanceOfType(Stored) ? Stored : null;
        }

        public override bool SaveSettings(object settingsObject, string path = null)
        {
            // Every save is counted and reported as successful.
            Saves++;
            Stored = settingsObject;
            return true;
        }
    }

    internal sealed class TextIdentifier : IdentifierBase
    {
        private readonly string text;
        public TextIdentifier(string text) { this.text = text; }
        /// <summary>
        /// Returns the text given to the constructor unchanged.
        /// </summary>
        public override string Identifier { get { return text; } }
    }

    internal sealed class TextComponent : ComponentBase
    {
        private readonly string text;
        public TextComponent(string text) { this.text = text; }
        /// <summary>
        /// Returns the text given to the constructor unchanged.
        /// </summary>
        public override string Label { get { return text; } }
    }

    /// <summary>The activator as a product subclass builds it: Activate sends the key.</summary>
    internal sealed class TestActivator : LicenseActivatorBase
    {
        private readonly string serviceUrl;
        /// <summary>
        /// Public so tests can preset a stored licence and read the save count.
        /// </summary>
        public readonly MemorySaver Saver = new MemorySaver();

        public TestActivator(string serviceUrl) : base(@"SOFTWARE\FolderColorPicker.Tests") { this.serviceUrl = serviceUrl; }

        /// <summary>
        /// Forwards straight to the base request, with no key or email checks added here.
        /// </summary>
        public override void Activate(string activationCode, string email = null) { SendActivationRequest(activationCode, email); }

        public string Details(out DateTime? expiration, out Version version)
        {
            string type;
            // Wraps the base call so a test gets the type as the return value, with expiration and
            // version through out parameters.
            GetLicenseDetails(out type, out expiration, out version, true);
            return type;
        }

        /// <summary>The Hash a licence bound to this machine carries.</summary>
        public string MachineHash(string randValue)
        {
            // SHA-1 over the UTF-8 bytes of MachineId, Salt and randValue joined with no
            // separator, returned as Base64. With "r4nd", the input ends in "test-saltr4nd".
            using (var sha1 = SHA1.Create())
                return Convert.ToBase64String(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(HardwareId.MachineId + Salt + randValue)));
        }

        protected override SettingsSaverBase SettingsSaver { get { return Saver; } }
        /// <summary>
        /// The service URL is returned as ProductName, the only override that carries it.
        /// </summary>
        protected override string ProductName { get { return serviceUrl; } }
        protected override string ProductId { get { return "test-authorization"; } }
        protected override string ProductSecret { get { return "FolderColorPicker.Tests"; } }
        protected override Version ProductVersion { get { return new Version(1, 0); } }
        protected override string ProductGuid { get { return "v1"; } }
        protected override string ProductPrefix { get { return "fcp"; } }
        /// <summary>
        /// The RSA public key is built as PEM text and handed over as an Identifier.
        /// </summary>
        protected override IdentifierBase PublicKeyHolder { get { return new TextIdentifier(Der.RsaPublicKeyPem(TestKeys.Rsa)); } }
        protected override string Salt { get { return "test-salt"; } }
    }

    internal sealed class TestActivationClient : ActivationClientBase
    {
        private readonly string serviceUrl;
        /// <summary>
        /// StoredLicenses builds a new document on each call, so each client instance has a
        /// document of its own.
        /// </summary>
        public readonly MemorySaver Store = new MemorySaver { Stored = TestKeys.StoredLicenses() };
        public TestActivationClient(string serviceUrl) : base("fcp") { this.serviceUrl = serviceUrl; }
        protected override string TargetDomain { get { return serviceUrl; } }
        protected override string ApiVersion { get { return "v1"; } }
        protected override string RequestUserAgent { get { return "FolderColorPicker.Tests"; } }
        protected override string AuthorizationHeader { get { return "test-authorization"; } }
        protected override SettingsSaverBase SettingsStore { get { return Store; } }
    }

    internal sealed class TestUserInfoClient : UserInfoClient
    {
        private readonly string serviceUrl;
        public readonly MemorySaver Store = new MemorySaver { Stored = TestKeys.StoredLicenses() };
        public TestUserInfoClient(string serviceUrl) : base("fcp") { this.serviceUrl = serviceUrl; }
        protected override string TargetDomain { get { return serviceUrl; } }
        protected override string ApiVersion { get { return "v1"; } }
        protected override string RequestUserAgent { get { return "FolderColorPicker.Tests"; } }
        protected override string AuthorizationHeader { get { return "test-authorization"; } }
        protected override SettingsSaverBase SettingsStore { get { return Store; } }
    }

    internal static class TestKeys
    {
        /// <summary>A key the test makes for encrypting requests; the service holds no private key for it.</summary>
        public static readonly RSAParameters Rsa = new RSACryptoServiceProvider(2048).ExportParameters(false);

        public static LicenseDocument StoredLicenses()
        {
            // One customer with one licence. The service does not know its bundle, which is why
            // the client tests expect code 302.
            return new LicenseDocument
            {
                Metadata = new CustomerInfo { CustomerId = "42", CustomerEmail = "user@example.com" },
                LicenseList = new[] { new LicenseInstance { Metadata = new CustomerToken { Bundle = "com.example.unknown", Serial = "ABCDE-FGHIJ-KLMNO-PQRST" } } }
            };
        }
    }

    /// <summary>Minimal DER writer for the test's own keys and signatures.</summary>
    internal static class Der
    {
        /// <summary>
        /// Writes tag, length and content. A length below 0x80 takes one byte. Up to 0xFF it is
        /// 0x81 and one byte, so 200 becomes 81 C8. Larger lengths are 0x82 and two bytes, so 300
        /// becomes 82 01 2C.
        /// </summary>
        public static byte[] Tlv(byte tag, byte[] content)
        {
            var length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        /// <summary>
        /// Concatenates the already-encoded items in order under the SEQUENCE tag.
        /// </summary>
        public static byte[] Seq(params byte[][] items) { return Tlv(0x30, items.SelectMany(i => i).ToArray()); }

        /// <summary>
        /// Encodes an unsigned big-endian number as a DER INTEGER. Leading zeros are stripped, and
        /// then one zero is prefixed when the value is empty or its top bit is set, so it stays
        /// non-negative: 00 00 becomes 00 and 80 becomes 00 80.
        /// </summary>
        public static byte[] Int(byte[] unsigned)
        {
            var value = unsigned.SkipWhile(b => b == 0).ToArray();
            if (value.Length == 0 || value[0] >= 0x80) value = new byte[] { 0 }.Concat(value).ToArray();
            return Tlv(0x02, value);
        }

        /// <summary>
        /// The leading zero byte says that no bits of the last content byte are unused.
        /// </summary>
        public static byte[] BitString(byte[] content) { return Tlv(0x03, new byte[] { 0 }.Concat(content).ToArray()); }

        public static string RsaPublicKeyPem(RSAParameters key)
        {
            var oid = Tlv(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 });
            // The algorithm SEQUENCE holds the identifier and a DER NULL (05 00). The BIT STRING
            // wraps a SEQUENCE of modulus and exponent.
            var der = Seq(Seq(oid, new byte[] { 0x05, 0x00 }), BitString(Seq(Int(key.Modulus), Int(key.Exponent))));
            // The PEM header and footer lines enclose Base64 broken into lines.
            return "-----BEGIN PUBLIC KEY-----\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\n-----END PUBLIC KEY-----";
        }

        public static byte[] DsaPublicKey(DSAParameters key)
        {
            var oid = Tlv(0x06, new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x38, 0x04, 0x01 });
            // The algorithm SEQUENCE carries P, Q and G as parameters, and the BIT STRING holds
            // the public value Y as one INTEGER.
            return Seq(Seq(oid, Seq(Int(key.P), Int(key.Q), Int(key.G))), BitString(Int(key.Y)));
        }
    }
}
