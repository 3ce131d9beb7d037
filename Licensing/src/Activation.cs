using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Common.Core.Serialization;
using System.Net.Mail;
using Common.WinInterop.Cryptography;
using System.Net;

namespace Licensing
{
    /// <summary>
    /// Category containing some metadata of the application, not having influence on the activation results.
    /// </summary>
    public class CustomerInfo : CustomerInfoBase
    {
        public string CustomerToken { get; set; }

        public string CustomerFirstName { get; set; }

        public string CustomerLastName { get; set; }

        public string PaymentProvider { get; set; }

        public string BundleId { get; set; }

        public string LicenseType { get; set; }

        public string LicenseExpiration { get; set; }

        /// <summary>
        /// Upgrade type offered by the service (actions.upgrade.type), 0 when none.
        /// </summary>
        public int UpgradeAction { get; set; }

        public string UpgradeRedirectLink { get; set; }
    }

    /// <summary>
    /// Category containing some metadata of the customer, not having influence on the activation results
    /// </summary>
    public class CustomerToken : ProductSerialInfo
    {
        /// <summary>
        /// An arbitrary data, can be set e.g. to customer ID or other reference, as set by software publisher
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// Root category for single license instance data
    /// </summary>
    public class LicenseInstance
    {
        /// <summary>
        /// Category containing actual secrets needed to verify and activate the license.
        /// </summary>
        [XmlElement("Key")]
        public License Key { get; set; }

        /// <summary>
        /// Category containing some metadata of the customer, not having influence on the activation results
        /// </summary>
        [XmlElement("Customer")]
        public CustomerToken Metadata { get; set; }


    }

    /// <summary>
    /// Data contract for a license instance used by already activated application
    /// </summary>
    [XmlRoot(ElementName = "LicenseInstances")]
    public class LicenseDocument
    {
        /// <summary>
        /// Category containing some metadata of the application, not having influence on the activation results.
        /// </summary>
        [XmlElement("Customer")]
        public CustomerInfo Metadata { get; set; }

        [XmlArray(ElementName = "LicenseList")]
        [XmlArrayItem(ElementName = "SingleLicenseInstance")]
        public LicenseInstance[] LicenseList { get; set; }

    }

    /// <summary>
    /// Metadata related to license instance as returned
    /// </summary>
    public class LicenseResult : LicenseCheckResult
    {
        /// <summary>
        /// An arbitrary data, can be set e.g. to customer ID or other reference, as set by software publisher
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// Aplication level data extracted from license instance
    /// </summary>
    public class LicenseResponse : ResponseBase
    {

        #region Public Instance Variables  

        /// <summary>
        /// List of individual license instance data
        /// </summary>
        public List<LicenseResult> LicenseResults { get; set; }

        /// <summary>
        /// An arbitrary data, can be set e.g. to customer ID or other reference, as set by software publisher
        /// </summary>
        public string Token { get; set; }
        #endregion

        public LicenseResponse()
        {
            LicenseResults = new List<LicenseResult>();
        }
    }

    /// <summary>
    /// Processor class for performing validation of secret license material.
    /// </summary>
    public abstract class LicenseCheckerBase
    {
        #region Public Methods
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;
            try
            {
                // Constructing MailAddress serves only as a format check. A FormatException means
                // the address is invalid.
                new MailAddress(email);
                return true;
            }

            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Due to use flexibility - please don't use this and call directly IsKeyValid without key preparation step
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [Obsolete("PrepareKey is deprecated, there is no need for key preparation - better call IsKeyValid to verify key.")]
        public static string PrepareKey(string key)
        {
            key = key.Trim();
            key = key.Replace(" ", string.Empty);
            key = key.Replace("-", string.Empty);
            key = key.Replace("_", string.Empty);
            key = key.Replace(",", string.Empty);
            key = key.Replace(".", string.Empty);
            key = key.Replace(":", string.Empty);
            key = key.Replace(";", string.Empty);
            key = key.Replace("\n", string.Empty);
            key = key.Replace("\r", string.Empty);
            key = key.ToUpper();

            // After the separators are stripped, exactly 20 characters must remain. Any other
            // length returns an empty string and not null.
            if (key.Length != 20)
                return string.Empty;

            // An example: "abcde fghij-klmno_pqrst" becomes "ABCDE-FGHIJ-KLMNO-PQRST".
            key = key.Substring(0, 5) + "-" + key.Substring(5, 5) + "-" + key.Substring(10, 5) + "-" + key.Substring(15, 5);

            return key;
        }
        #endregion // Public Methods

        #region Constructor
        /// <summary>
        /// This class is only instantiable from derived classes
        /// </summary>
        protected LicenseCheckerBase()
        {
            return;
        }

        /// <summary>
        /// Hardware ID object of validated machine
        /// </summary>
        protected HardwareIdentifier HardwareId { get; set; }

        #endregion // Constructor

        #region Protected Methods
        protected virtual bool IsExpired(ref License license)
        {
            int expirationSeconds;
            // A missing or non-integer expiry counts as expired here, while GetLicenseDetails
            // treats the same value as a date before 1970.
            if (string.IsNullOrEmpty(license.ExpirationDate) || !int.TryParse(license.ExpirationDate, out expirationSeconds))
                return true;

            // The date is built without a DateTimeKind and compared with local time. This differs
            // from ConvertUnixTime, which marks the epoch as UTC.
            DateTime expirationDate = new DateTime(1970, 1, 1).AddSeconds(expirationSeconds);

            // Zero seconds means the license never expires.
            if (expirationSeconds != 0)
                return (DateTime.Now.Subtract(expirationDate) > TimeSpan.Zero); // expired!

            else
                return false;
        }

        /// <summary>
        /// Convert Timestamp to DateTime
        /// </summary>
        protected DateTime ConvertUnixTime(long timestamp)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(timestamp);
        }

        /// <summary>
        /// Indicator set when license instance information loaded from settings storage.
        /// </summary>
        protected bool settingsLoaded = false;

        /// <summary>
        /// Reference for settings storage needed for accessing the settings
        /// </summary>
        protected abstract SettingsSaverBase SettingsSaver { get; }

        /// <summary>
        /// Name of the product
        /// </summary>
        protected abstract string ProductName { get; }

        protected abstract string ProductId { get; }

        protected abstract string ProductSecret { get; }

        /// <summary>
        /// Best-fit application version
        /// </summary>
        protected abstract Version ProductVersion { get; }

        protected abstract string ProductGuid { get; }

        /// <summary>
        /// Constant specific to the software publisher
        /// </summary>
        protected abstract string ProductPrefix { get; }
        #endregion // Protected Methods
    }

    /// <summary>
    /// Result indication returned
    /// </summary>
    public abstract class ResponseBase
    {
        #region Public Instance Variables  
        /// <summary>
        /// Non-zero value indicates failure, can be ignored
        /// </summary>
        public int Result { get; set; }

        /// <summary>
        /// Actual received data best mapped to a plausible form
        /// can sometimes be unused, depending on call site
        /// </summary>
        public string ReceivedData { get; set; }

        /// <summary>
        /// Error code prepared for user interface
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Error message prepared for user interface
        /// </summary>
        public string ErrorMessage { get; set; }
        #endregion  // Public Instance Variables  
    }

    /// <summary>
    /// Common part for activation key and activation token validation classes
    /// </summary>
    public abstract class SignedLicenseCheckerBase : LicenseCheckerBase
    {
        #region Protected Instance Variables

        /// <summary>
        /// Actual instance of licensing data
        /// </summary>
        protected License cachedLicense;

        protected abstract IdentifierBase PublicKeyHolder { get; }

        protected abstract string Salt { get; }
        #endregion // Protected Instance Variables

        #region Protected Methods
        protected bool VerifySignature(byte[] data, string signature)
        {
            RSACryptoServiceProvider rsa = new RSAKeyDecoder().DecodePEMKey(PublicKeyHolder.Identifier);
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

            var hash = sha1.ComputeHash(data);
            sha1.Clear();

            // The signature must be Base64. A string that is not Base64 throws here, and the
            // callers above catch that exception.
            return rsa.VerifyHash(hash, "SHA1", System.Convert.FromBase64String(signature));
        }

        protected bool VerifySignature(string data, string signature)
        {
            return this.VerifySignature(System.Text.Encoding.UTF8.GetBytes(data), signature);
        }

        protected string EncryptData(byte[] data)
        {
            RSACryptoServiceProvider rsa = new RSAKeyDecoder().DecodePEMKey(PublicKeyHolder.Identifier);

            // This uses PKCS#1 v1.5 padding, so data longer than the key size minus 11 bytes
            // throws a CryptographicException.
            byte[] encrypted = rsa.Encrypt(data, false);

            return System.Convert.ToBase64String(encrypted);
        }

        protected string EncryptData(string data)
        {
            return this.EncryptData(System.Text.Encoding.UTF8.GetBytes(data));
        }

        protected void LoadLicense(bool forceReload = false)
        {
            // Force reload of license metadata.
            if (!forceReload)
            {
                // This is the only situation to not reload settings
                if (settingsLoaded) return;
            }

            // Loading also sets settingsLoaded when nothing is stored. A null license then stays
            // cached until the next forced reload.
            cachedLicense = SettingsSaver.LoadSettings(typeof(License), (string)null) as License;
            settingsLoaded = true;
        }

        protected bool ValidateLicense(License license)
        {
            var isValid = false;

            if (license == null)
                return false;

            try
            {
                var appGuidId = HardwareId.AppGuidId;
                var installKeyId = HardwareId.InstallKeyId;
                var machineId = HardwareId.MachineId;

                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                // The same salt and per-license RandValue go into each fingerprint. The stored
                // Hash is therefore specific to one license and one product.
                var appGuidHash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(appGuidId + Salt + license.RandValue));
                var installKeyHash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(installKeyId + Salt + license.RandValue));
                var machineHash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(machineId + Salt + license.RandValue));

                sha1.Clear();

                // Any one of the three fingerprints may match. A license bound to the app GUID,
                // the install key or the bare machine GUID is then accepted on the same machine.
                if (System.Convert.ToBase64String(appGuidHash) == license.Hash ||
                    System.Convert.ToBase64String(installKeyHash) == license.Hash ||
                    System.Convert.ToBase64String(machineHash) == license.Hash)
                {
                    // The concatenation order must match the order the publisher signed in.
                    // Reordering these fields makes every existing signature fail.
                    var signedData = license.Type + license.Hash + license.RandValue
                        + license.ExpirationDate + license.ExpirationVersion;

                    if (this.VerifySignature(signedData, license.Signature))
                        isValid = true;
                }
            }
            catch
            {
                isValid = false;
            }

            return isValid;
        }

        protected void GetLicenseDetails(out string type, out DateTime? expirationDate,
            out Version expirationVersion, bool forceReload = false)
        {
            // The lock makes the load-then-validate sequence run as one step. Without it,
            // concurrent callers could read cachedLicense while a forced reload replaces it.
            lock (this)
            {
                LoadLicense(forceReload);

                var license = cachedLicense;

                if (!ValidateLicense(license))
                {
                    type = "None";
                    expirationDate = null;
                    expirationVersion = null;

                    return;
                }

                // expirations
                double expirationSeconds;
                if (!double.TryParse(license.ExpirationDate, out expirationSeconds))
                    expirationSeconds = -1;

                // An expiry of 0 means no expiry date. An unparsable value is set to -1, so it
                // also ends up with a date just before 1970 and never with null.
                if (Math.Abs(expirationSeconds) < 1)
                    expirationDate = null;

                else
                    expirationDate = new DateTime(1970, 1, 1).AddSeconds(expirationSeconds);

                // expiration version
                if (String.IsNullOrEmpty(license.ExpirationVersion))
                    expirationVersion = null;
                else
                {
                    try
                    {
                        expirationVersion = new Version(license.ExpirationVersion);
                    }

                    catch
                    {
                        expirationVersion = new Version(0, 0, 0, 0);
                    }  // exception out of format
                }

                // type
                type = license.Type;
            }
        }
        #endregion // Protected Methods
    }

    public class ApiResponse
    {
        public string ApiResultMsg { get; set; }

        public HttpStatusCode Status { get; set; }

        public string ApiMessage { get; set; }

        public string ApiErrorDetails { get; set; }

        public ResponseBase ShiningResponse { get; set; }
    }

    public class HardwareIdentifier
    {
        #region Private members
        private string appGuidId; // hid0
        private string machineId; // hid1
        private string installKeyId; // hid2

        private readonly string registryKeyPath; // RegistryKey for InstallKey
        #endregion // Private members

        #region Properties
        public string AppGuidId
        {
            get
            {
                // An empty result is not cached, so it is recomputed on every access until the
                // registry value appears.
                if (!String.IsNullOrEmpty(appGuidId)) return appGuidId;

                appGuidId = ComputeId(true, false);

                return appGuidId;
            }
        }

        public string InstallKeyId
        {
            get
            {
                if (!String.IsNullOrEmpty(installKeyId)) return installKeyId;

                installKeyId = ComputeId(false, true);

                return installKeyId;
            }
        }

        public string MachineId
        {
            get
            {
                if (!String.IsNullOrEmpty(machineId)) return machineId;

                machineId = ComputeId(false, false);

                return machineId;
            }
        }
        /// <summary>
        /// The id sent to the service: InstallKeyId, or AppGuidId when it is null (the activator's choice).
        /// </summary>
        public string Id
        {
            get { return InstallKeyId ?? AppGuidId; }
        }
        #endregion

        #region Constructor
        public HardwareIdentifier(string registryKeyPath)
        {
            this.registryKeyPath = registryKeyPath;
        }
        #endregion // Constructor

        #region Private Methods
        private string ComputeId(bool useAppGuid, bool useInstallKey)
        {
            // Get platform-dependent machine ID
            string machineGuid = ReadMachineGuid();

            // A missing MachineGuid is hashed as an empty string, so the fingerprint is still
            // computed.
            if (String.IsNullOrEmpty(machineGuid))
                machineGuid = String.Empty;

            // Platform GUID
            string platformGuid;

            // Installation-time GUID
            if (useAppGuid)
                platformGuid = ReadRegistryGuid(true);

            // Installer key GUID
            else if (useInstallKey)
                platformGuid = ReadRegistryGuid(false);

            // Neither app GUID nor installer key GUID
            else
                platformGuid = String.Empty;

            var machineBytes = System.Text.Encoding.UTF8.GetBytes(machineGuid);
            var guidBytes = System.Text.Encoding.UTF8.GetBytes(platformGuid);

            // Step 1: concatenate MD5 + SHA1
            MD5 md5 = MD5.Create();
            HashAlgorithm sha1 = SHA1.Create();

            // prepare storage for concatenated hashes
            List<byte> buffer = new List<byte>();

            // individual hashes
            byte[] machineMd5 = md5.ComputeHash(machineBytes);
            byte[] guidMd5 = md5.ComputeHash(guidBytes);
            byte[] machineSha1 = sha1.ComputeHash(machineBytes);
            byte[] guidSha1 = sha1.ComputeHash(guidBytes);

            // concatenate the machine ID hashes
            buffer.AddRange(machineMd5);
            buffer.AddRange(machineSha1);

            // The first half is the Base64 MD5 of MD5 and SHA1 of the machine GUID. It is always
            // 24 characters long.
            var combined = System.Convert.ToBase64String(md5.ComputeHash(buffer.ToArray()));
            buffer.Clear();

            buffer.AddRange(guidMd5);
            buffer.AddRange(guidSha1);

            // The second half is the SHA1 of MD5 and SHA1 of the platform GUID. It is always 28
            // characters long in Base64.
            byte[] guidHash = sha1.ComputeHash(buffer.ToArray());

            combined += System.Convert.ToBase64String(guidHash);

            // The 16 leading characters come from the MD5 part (24 Base64 characters) and the 16
            // trailing ones from the SHA1 part (28 characters). So the combined string of 52
            // characters always has enough length for both substrings.
            var shortened = combined.Substring(0, 16) + combined.Substring(combined.Length - 16);
            // The SHA1 Base64 part ends with "=", so this removes the padding character that falls
            // inside the trailing 16 characters.
            shortened = shortened.Replace("=", String.Empty);

            var shortenedBytes = System.Text.Encoding.UTF8.GetBytes(shortened);
            var finalHash = md5.ComputeHash(shortenedBytes);

            // The result is always 32 lowercase hex characters, the same form whichever GUID was
            // used.
            return BitConverter.ToString(finalHash).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Read the local machine registry subkey's GUID and return it
        /// </summary>
        /// <param name="appGuid"> true if we want to read app GUID, false means installation key </param>
        /// <returns></returns>
        private string ReadRegistryGuid(bool appGuid)
        {
            string result = null;

            Microsoft.Win32.RegistryKey key = null;

            try
            {
                key = Common.WinInterop.Helpers.RegistryHelper.SafeOpenSubKey(Microsoft.Win32.Registry.LocalMachine, registryKeyPath, false);

                if (key != null)
                {
                    var value = Common.WinInterop.Helpers.RegistryHelper.SafeGetValue(key,
                        appGuid ? "appGuid" : "InstallKey", null, Microsoft.Win32.RegistryValueOptions.None);

                    if (value != null)
                    {
                        try
                        {
                            result = value.ToString();
                            // A value that does not parse as a GUID is discarded and treated like
                            // a missing one.
                            new Guid(result);
                        }
                        catch
                        {
                            result = null;
                        }
                    }

                    else
                        result = String.Empty;
                }
            }
            catch { /* suppress */ }
            finally
            {
                if (key != null)
                    key.Close();
            }

            // A missing key or a suppressed exception also ends up as an empty string, never null.
            return result ?? String.Empty;
        }

        private static string ReadMachineGuid()
        {
            // The 64-bit registry view is used so that a 32-bit process reads the same MachineGuid
            // as a 64-bit one.
            var handle = Common.WinInterop.Helpers.RegistryHelper.SafeOpenSubKeyWithView(Microsoft.Win32.RegistryHive.LocalMachine, Common.WinInterop.Helpers.RegistryHelper.RegistryView.Registry64, @"SOFTWARE\Microsoft\Cryptography", false);
            var value = Common.WinInterop.Helpers.RegistryHelper.SafeGetValue(handle, "MachineGuid", null);

            // The handle is closed before the value is examined. A null or invalid handle is
            // simply skipped.
            if (handle != null && !handle.IsInvalid)
                handle.Close();

            if (value == null)
                return string.Empty;

            else return value.ToString();
        }
        #endregion
    }
}
