using System.Collections.Generic;

namespace Licensing
{
    /// <summary>
    /// Reads a DER-encoded DSA signature, SEQUENCE { INTEGER r, INTEGER s }, and hands out r and
    /// s in turn as hex, each padded to the same byte count.
    /// </summary>
    internal class SignatureReader
    {
        // r and s of a DSA signature with a 160-bit q (the SHA-1 DSA the CSP verifies).
        private const int MinimumBytesCount = 20;

        private readonly List<byte[]> integers = new List<byte[]>();
        private int next;

        public SignatureReader(byte[] der)
        {
            int position = 0;
            int end = DerKeyReader.ReadTag(der, ref position, 0x30) + position;
            while (position < end)
                integers.Add(DerKeyReader.ReadInteger(der, ref position));
        }

        /// <summary>
        /// Bytes per value: the longest value, at least 20.
        /// </summary>
        public int GetHexBytesCount()
        {
            int count = MinimumBytesCount;
            foreach (var value in integers)
                if (value.Length > count)
                    count = value.Length;
            return count;
        }

        /// <summary>
        /// The next value as hex, left-padded with zeros; null when all were read.
        /// </summary>
        public string ReadNextHexBytes()
        {
            if (next >= integers.Count)
                return null;
            return DerKeyReader.ByteArrayToHex(DerKeyReader.PadLeft(integers[next++], GetHexBytesCount()));
        }
    }
}
