/*
 * Verifies a file's DSA signature and holds small data types used around updates.
 * VerifyFileSignature decodes a base64 signature and a base64 DER public key taken from the
 * component's Label. It reads the whole file, hashes it with SHA1 twice, and checks the signature
 * against that second digest. SignedFile pairs an AppcastItem with a path, FeedHolder wraps a feed
 * fixed at construction, and UpdateResult reports an outcome with either an error or the final
 * feed item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Licensing
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class TrackedPropertyAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class ValidatedPropertyAttribute : Attribute { }

    public class SignedFile
    {
        AppcastItem _enclosure;
        string _FilePath;

        public AppcastItem Enclosure
        {
            get
            {
                return _enclosure;
            }
            set
            {
                _enclosure = value;
            }
        }
        public string FilePath
        {
            get
            {
                return _FilePath;
            }
            set
            {
                _FilePath = value;
            }
        }
    }

    internal class SignatureVerifier
    {
        /// <summary>
        /// Returns true only when every step succeeds and the signature matches. Any exception,
        /// such as bad base64, a missing file or a failed key import, is caught and reported as
        /// false, so a mismatch and a failure both yield false.
        /// </summary>
        public static bool VerifyFileSignature(string inFileName, string sig, ComponentBase ds)
        {
            try
            {
                byte[] signArray = Convert.FromBase64String(sig);
                // The key text may be wrapped across lines, so newlines, carriage returns and
                // spaces are removed before base64 decoding. The Label must therefore hold only
                // the base64 body.
                DSAParameters publicKey = new DerKeyReader(
                               Convert.FromBase64String(ds.Label.Replace("\n", "").Replace("\r", "").Replace(" ", ""))).GetParameters();
                SignatureReader signatureReader = new SignatureReader(signArray);
                // Two hex strings are read in order from the decoded signature, converted to bytes
                // and concatenated. The deformatter receives them as one array with the first part
                // followed by the second.
                List<byte> rsArray = new List<byte>(DerKeyReader.StringToByteArrayFastest(signatureReader.ReadNextHexBytes()));
                rsArray.AddRange(DerKeyReader.StringToByteArrayFastest(signatureReader.ReadNextHexBytes()));
                byte[] sigBytes = rsArray.ToArray();
                DSACryptoServiceProvider DSA = new DSACryptoServiceProvider(new CspParameters()
                {
                    ProviderType = 3,
                    KeyNumber = 2,
                    KeyContainerName = "DSA Test (OK to Delete)"
                });
                // Not persisting keeps the imported public key from being stored in the named
                // container.
                DSA.PersistKeyInCsp = false;
                DSA.ImportParameters(publicKey);
                byte[] bContents = null;
                using (BinaryReader br = new System.IO.BinaryReader(new System.IO.FileStream(inFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(inFileName);
                    // The file length is cast to int, and the whole file is read into memory in
                    // one call.
                    bContents = br.ReadBytes((int)fi.Length);
                }

                System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                byte[] fData1 = sha1.ComputeHash(bContents);
                sha1.Clear();

                 // The digest passed for verification is SHA1 applied to the SHA1 of the file
                 // contents. A signature only verifies if it was made over that double hash rather
                 // than the single one.
                 System.Security.Cryptography.SHA1CryptoServiceProvider sha2 = new SHA1CryptoServiceProvider();
                 byte[] fData = sha2.ComputeHash(fData1);
                sha2.Clear();
                DSASignatureDeformatter DSADeformatter = new DSASignatureDeformatter(DSA);
                DSADeformatter.SetHashAlgorithm("SHA1");

                bool bVerified = DSADeformatter.VerifySignature(fData, sigBytes);
                DSA.Clear();

                return bVerified;
            }
            catch
            {
                return false;
            }
        }
    }

    public class FeedHolder
    {
        private AppcastItem _Feed;
        public FeedHolder(AppcastItem feed)
        {
            // The setter is private, so the feed cannot be replaced after construction.
            Feed = feed;
        }
        public AppcastItem Feed
        {
            get
            {
                return _Feed;
            }
            private set
            {
                _Feed = value;
            }
        }
    }
    public class UpdateResult
    {
        private UpdateReason reason;
        private AppcastItem _FinalUpdateRss;
        private Exception _Error;
        public enum UpdateReason
        {
            Unknown = 0,
            Verified = 1,
            Tampered = 2,
            Failed = 3,
            Finished = 4
        }
        /// <summary>
        /// Used for outcomes other than Finished. Error defaults to null, and FinalUpdateRss stays
        /// null.
        /// </summary>
        public UpdateResult(UpdateReason reasonStatus, Exception error = null)
            {
            Reason = reasonStatus;
            Error = error;
            }

        /// <summary>
        /// Always marks the result Finished and leaves Error null.
        /// </summary>
        public UpdateResult(AppcastItem finalUpdateRss)
            {
            Reason = UpdateReason.Finished;
            FinalUpdateRss = finalUpdateRss;
            }
        public UpdateReason Reason
        {
            get
            {
                return reason;
            }
            private set
            {
                reason = value;
            }
        }
        public AppcastItem FinalUpdateRss
        {
            get
            {
                return _FinalUpdateRss;
            }
            private set
            {
                _FinalUpdateRss = value;
            }
        }

        public Exception Error
        {
            get
            {
                return _Error;
            }
            private set
            {
                _Error = value;
            }
        }
    }
}
