/*
 * Turns PEM or Base64 public-key text into an RSACryptoServiceProvider. DecodePEMKey strips the
 * text down to DER bytes. DecodeDERKey walks the nested elements with ReadElement, reading each
 * level through a new BinaryReader over its parent's contents. TrimLeadingZeros shapes the two
 * integers before import. Format faults surface as CryptographicException, and DecodeDERKey
 * converts end-of-data errors into one.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Common.WinInterop.Cryptography
{
    /// <summary>
    /// Reads an RSA public key given as a PEM (or bare Base64 DER) X.509 SubjectPublicKeyInfo:
    /// SEQUENCE { SEQUENCE { OID 1.2.840.113549.1.1.1, NULL }, BIT STRING { SEQUENCE { INTEGER n, INTEGER e } } }.
    /// </summary>
    public class RSAKeyDecoder
    {
        private static readonly byte[] RsaEncryptionOid = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };

        /// <exception cref="CryptographicException">The text is not an RSA SubjectPublicKeyInfo.</exception>
        public RSACryptoServiceProvider DecodePEMKey(string pemKey)
        {
            byte[] der;
            try
            {
                // Removes every -----...----- armour line and all whitespace before decoding; a
                // null key becomes empty text, yields no bytes and then fails in DecodeDERKey as
                // truncated.
                der = Convert.FromBase64String(Regex.Replace(pemKey ?? "", "-----[^-]*-----|\\s", ""));
            }
            catch (FormatException e)
            {
                throw new CryptographicException("The key is not Base64 text.", e);
            }
            return DecodeDERKey(der);
        }

        private static RSACryptoServiceProvider DecodeDERKey(byte[] der)
        {
            try
            {
                var reader = new BinaryReader(new MemoryStream(der));
                // Each level reads from its own reader over its parent's contents, so a length
                // running past its parent ends as EndOfStreamException instead of reading into the
                // next element.
                var info = new BinaryReader(new MemoryStream(ReadElement(reader, 0x30)));
                var algorithm = new BinaryReader(new MemoryStream(ReadElement(info, 0x30)));
                var oid = ReadElement(algorithm, 0x06);
                if (!oid.SequenceEqual(RsaEncryptionOid))
                    throw new CryptographicException("The key is not an RSA key.");

                // The first byte of a BIT STRING counts unused trailing bits; it must be zero, and
                // the check also guards the offset-1 reader below.
                var bits = ReadElement(info, 0x03);
                if (bits.Length == 0 || bits[0] != 0)
                    throw new CryptographicException("The key bit string has unused bits.");
                var keyReader = new BinaryReader(new MemoryStream(bits, 1, bits.Length - 1));
                var key = new BinaryReader(new MemoryStream(ReadElement(keyReader, 0x30)));

                var parameters = new RSAParameters
                {
                    Modulus = TrimLeadingZeros(ReadElement(key, 0x02)),
                    Exponent = TrimLeadingZeros(ReadElement(key, 0x02))
                };
                var rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(parameters);
                return rsa;
            }
            catch (EndOfStreamException e)
            {
                throw new CryptographicException("The key is truncated.", e);
            }
        }

        /// <summary>
        /// Reads one DER element of the expected tag and returns its contents.
        /// </summary>
        private static byte[] ReadElement(BinaryReader reader, byte tag)
        {
            var actualTag = reader.ReadByte();
            if (actualTag != tag)
                throw new CryptographicException(string.Format("Expected DER tag 0x{0:X2}, found 0x{1:X2}.", tag, actualTag));

            // In short form the byte is the length (0x1F gives 31); above 0x80 the low seven bits
            // count the big-endian length bytes that follow, at most three, so 0x82 0x01 0x0A
            // gives 266.
            int length = reader.ReadByte();
            if (length > 0x80)
            {
                int count = length & 0x7F;
                if (count > 3)
                    throw new CryptographicException("DER length too large.");
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | reader.ReadByte();
            }
            else if (length == 0x80)
                throw new CryptographicException("Indefinite DER length.");

            // A short read means the data ended early, which DecodeDERKey reports as a truncated
            // key.
            var content = reader.ReadBytes(length);
            if (content.Length != length)
                throw new EndOfStreamException();
            return content;
        }

        private static byte[] TrimLeadingZeros(byte[] value)
        {
            int start = 0;
            // Stops before the last byte, so an all-zero value keeps one zero byte; {0x00, 0xC3,
            // 0x51} becomes {0xC3, 0x51}.
            while (start < value.Length - 1 && value[start] == 0)
                start++;
            var result = new byte[value.Length - start];
            Array.Copy(value, start, result, 0, result.Length);
            return result;
        }
    }
}
