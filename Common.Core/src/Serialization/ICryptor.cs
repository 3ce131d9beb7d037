/*
 * Contract pairing two stream transforms, Encrypt and Decrypt, each returning a Stream.
 */
using System.IO;
namespace Common.Core.Serialization
{
    public interface ICryptor
    {
        Stream Encrypt(Stream original);
        Stream Decrypt(Stream original);
    }
}
