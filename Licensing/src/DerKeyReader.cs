using System;
using System.Security.Cryptography;

namespace Licensing
{
    /// <summary>
    /// Reads a DER-encoded DSA public key (SubjectPublicKeyInfo, the body of a PEM
    /// "PUBLIC KEY") into DSAParameters.
    /// </summary>
    internal class DerKeyReader
    {
        private static readonly byte[] DsaOid = { 0x2A, 0x86, 0x48, 0xCE, 0x38, 0x04, 0x01 }; // 1.2.840.10040.4.1

        private readonly byte[] data;

        public DerKeyReader(byte[] der)
        {
            data = der;
        }

        /// <summary>
        /// SEQUENCE { SEQUENCE { OID dsa, SEQUENCE { p, q, g } }, BIT STRING { INTEGER y } }.
        /// Throws CryptographicException when the data has another form.
        /// </summary>
        public DSAParameters GetParameters()
        {
            int position = 0;
            ReadTag(data, ref position, 0x30);
            ReadTag(data, ref position, 0x30);
            int oidLength = ReadTag(data, ref position, 0x06);
            if (oidLength != DsaOid.Length)
                throw new CryptographicException("Not a DSA public key.");
            for (int i = 0; i < oidLength; i++)
                if (data[position + i] != DsaOid[i])
                    throw new CryptographicException("Not a DSA public key.");
            position += oidLength;

            ReadTag(data, ref position, 0x30);
            byte[] p = ReadInteger(data, ref position);
            byte[] q = ReadInteger(data, ref position);
            byte[] g = ReadInteger(data, ref position);

            ReadTag(data, ref position, 0x03);
            // The first byte of a BIT STRING counts the unused bits of its last byte.
            if (data[position++] != 0)
                throw new CryptographicException("Unexpected DSA key bit string.");
            byte[] y = ReadInteger(data, ref position);

            // The CSP wants G and Y as long as P.
            return new DSAParameters { P = p, Q = q, G = PadLeft(g, p.Length), Y = PadLeft(y, p.Length) };
        }

        /// <summary>
        /// Hex text (two digits per byte, either case) to bytes.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new ArgumentException("Hex text must have an even number of digits.");

            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = (byte)((HexValue(hex[2 * i]) << 4) + HexValue(hex[2 * i + 1]));
            return result;
        }

        public static string ByteArrayToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            throw new ArgumentException("Not a hex digit: " + c);
        }

        /// <summary>
        /// Checks the tag at position, moves past tag and length, and returns the content length.
        /// </summary>
        internal static int ReadTag(byte[] der, ref int position, byte tag)
        {
            if (position >= der.Length || der[position] != tag)
                throw new CryptographicException("Unexpected DER tag.");
            position++;

            int length = der[position++];
            if (length > 0x80)
            {
                int count = length & 0x7F;
                if (count > 4)
                    throw new CryptographicException("DER length too large.");
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | der[position++];
            }
            else if (length == 0x80)
                throw new CryptographicException("Indefinite DER length.");

            if (length > der.Length - position)
                throw new CryptographicException("DER length past the end of data.");
            return length;
        }

        /// <summary>
        /// Reads an INTEGER as unsigned big-endian bytes, without leading zero bytes.
        /// </summary>
        internal static byte[] ReadInteger(byte[] der, ref int position)
        {
            int length = ReadTag(der, ref position, 0x02);
            int start = position;
            position += length;
            while (length > 1 && der[start] == 0)
            {
                start++;
                length--;
            }

            byte[] value = new byte[length];
            Array.Copy(der, start, value, 0, length);
            return value;
        }

        internal static byte[] PadLeft(byte[] value, int length)
        {
            if (value.Length >= length)
                return value;
            byte[] padded = new byte[length];
            Array.Copy(value, 0, padded, length - value.Length, value.Length);
            return padded;
        }
    }
}
