/*
 * Writes a temporary file and signs it with a DSA key made for the test. It encodes the signature
 * and the public key in the DER and Base64 forms the verifier reads, then checks that the verifier
 * accepts the file as signed and rejects it after a change or with a malformed signature.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Licensing;
using Xunit;

namespace FolderColorPicker.Tests.Licensing
{
    /// <summary>Update files signed the appcast way (DSA over SHA-1 of the file's SHA-1) with a key the test makes.</summary>
    public sealed class SignatureVerifierTests : IDisposable
    {
        /// <summary>
        /// A directory with a unique name for each test instance, removed with its contents in
        /// Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fcp-sig-" + Guid.NewGuid().ToString("N"));

        public SignatureVerifierTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void AcceptsSignedFile_AndRefusesChangedFile()
        {
            var file = Path.Combine(dir, "update.exe");
            File.WriteAllBytes(file, Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());

            using (var dsa = new DSACryptoServiceProvider(1024))
            using (var sha1 = SHA1.Create())
            {
                // CreateSignature returns r and s concatenated, 20 bytes each for this key. They
                // are split at 20 and rewrapped as a DER SEQUENCE of two INTEGERs.
                var rs = dsa.CreateSignature(sha1.ComputeHash(sha1.ComputeHash(File.ReadAllBytes(file))));
                var signature = Convert.ToBase64String(Der.Seq(Der.Int(rs.Take(20).ToArray()), Der.Int(rs.Skip(20).ToArray())));
                // Only the public parameters are exported and encoded as DER. The result is Base64
                // with line breaks and is handed over as a TextComponent, whose Label carries the
                // text.
                var publicKey = new TextComponent(Convert.ToBase64String(Der.DsaPublicKey(dsa.ExportParameters(false)), Base64FormattingOptions.InsertLineBreaks));

                Assert.True(SignatureVerifier.VerifyFileSignature(file, signature, publicKey));

                // One extra byte changes the file's hash, so the same signature no longer
                // verifies.
                File.AppendAllText(file, "x");
                Assert.False(SignatureVerifier.VerifyFileSignature(file, signature, publicKey));
                // A signature that is not valid Base64 is rejected with false rather than an
                // exception.
                Assert.False(SignatureVerifier.VerifyFileSignature(file, "not base64!", publicKey));
            }
        }
    }
}
