/*
 * Checks RSAKeyDecoder.DecodePEMKey on the product's public key and on a PEM key built here from a
 * fresh RSA key pair. Der, Integer and Pem assemble that PEM by hand as a DER
 * SubjectPublicKeyInfo. This lets the second test check that signatures made with the matching
 * private key verify and altered ones do not.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common.WinInterop.Cryptography;
using Xunit;

namespace FolderColorPicker.Tests.WinInterop
{
    public class RSAKeyDecoderTests
    {
        static readonly string ProductKey = new ColorPalette.PublicKeyProvider().PublicKey;

        static readonly byte[] RsaOid = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };

        /// <summary>
        /// Encodes one DER element as tag, length, then the joined parts. A length below 0x80 takes
        /// one byte, below 0x100 it takes the prefix 0x81 plus one byte, and otherwise 0x82 plus
        /// two bytes; a 200-byte body therefore gets 0x81 0xC8.
        /// </summary>
        static byte[] Der(byte tag, params byte[][] parts)
        {
            var body = parts.SelectMany(p => p).ToArray();
            var length = body.Length < 0x80 ? new[] { (byte)body.Length }
                : body.Length < 0x100 ? new byte[] { 0x81, (byte)body.Length }
                : new byte[] { 0x82, (byte)(body.Length >> 8), (byte)body.Length };
            return new[] { tag }.Concat(length).Concat(body).ToArray();
        }

        static byte[] Integer(byte[] value)
        {
            // DER integers are signed, so a leading 0 keeps a value whose top bit is set from
            // reading as negative.
            return Der(0x02, value[0] >= 0x80 ? new byte[] { 0 } : new byte[0], value);
        }

        static string Pem(byte[] oid, RSAParameters key)
        {
            // The outer SEQUENCE holds the algorithm SEQUENCE (OID plus NULL parameters) and a BIT
            // STRING. The BIT STRING's first byte, 0, counts its unused bits, and it wraps the
            // SEQUENCE of modulus and exponent.
            var spki = Der(0x30, Der(0x30, Der(0x06, oid), new byte[] { 0x05, 0x00 }),
                Der(0x03, new byte[] { 0 }, Der(0x30, Integer(key.Modulus), Integer(key.Exponent))));
            var base64 = Convert.ToBase64String(spki, Base64FormattingOptions.InsertLineBreaks);
            return "-----BEGIN PUBLIC KEY-----\r\n" + base64 + "\r\n-----END PUBLIC KEY-----\r\n";
        }

        [Fact]
        public void DecodesTheProductKey()
        {
            var rsa = new RSAKeyDecoder().DecodePEMKey(ProductKey);
            var key = rsa.ExportParameters(false);
            // 256 bytes is a 2048-bit modulus.
            Assert.Equal(256, key.Modulus.Length);
            Assert.Equal(0xA4, key.Modulus[0]);
            Assert.Equal(new byte[] { 1, 0, 1 }, key.Exponent);
        }

        [Fact]
        public void DecodedKeyVerifiesSignaturesOfItsPrivateKeyOnly()
        {
            using (var signer = new RSACryptoServiceProvider(1024))
            {
                var rsa = new RSAKeyDecoder().DecodePEMKey(Pem(RsaOid, signer.ExportParameters(false)));
                var hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("license data"));
                var sha1 = CryptoConfig.MapNameToOID("SHA1");   // Mono takes only the OID here
                var signature = signer.SignHash(hash, sha1);

                Assert.True(rsa.VerifyHash(hash, sha1, signature));
                // Flipping one bit of the signature must make verification fail.
                signature[5] ^= 1;
                Assert.False(rsa.VerifyHash(hash, sha1, signature));
            }
        }
    }
}
