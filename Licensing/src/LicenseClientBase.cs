/*
 * Loads the stored LicenseDocument through the subclass's settings store and turns it into a JSON
 * request body for the licensing service. LoadLicenseSettings must fill license before
 * BuildRequest runs. BuildRequest copies the customer metadata and each instance's serial into an
 * ActivationRequest. BuildRequestJson then encrypts the customer fields together with the hardware
 * id, encrypts each serial separately with Encrypt, and joins the results. Subclasses supply the
 * domain, API version, user agent, authorization header and store used to address and authenticate
 * the call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Common.Core.Serialization;

namespace Licensing
{
    /// <summary>
    /// Common part of the clients that post the stored licence settings (customer data and
    /// serials) to the licensing service's REST API.
    /// </summary>
    public abstract class LicenseClientBase
    {
        /// <summary>
        /// Null until LoadLicenseSettings finds a document; BuildRequest dereferences it without a
        /// check.
        /// </summary>
        protected LicenseDocument license;
        /// <summary>
        /// Set only when a load returned a document, so after a failed load the next call reads the
        /// store again even without force.
        /// </summary>
        protected bool licenseLoaded;

        protected LicenseClientBase(string appId)
        {
            AppId = appId;
            // Its Id goes into the encrypted customer part of every request body.
            HardwareId = new HardwareIdentifier(appId);
        }

        /// <summary>
        /// Module name of the application, the third part of the request path.
        /// </summary>
        protected string AppId { get; }

        protected HardwareIdentifier HardwareId { get; }

        /// <summary>
        /// The request that was sent last.
        /// </summary>
        protected ActivationRequest CurrentActivationRequest { get; set; }

        protected abstract string TargetDomain { get; }

        protected abstract string ApiVersion { get; }

        protected abstract string RequestUserAgent { get; }

        protected abstract string AuthorizationHeader { get; }

        /// <summary>
        /// Storage the LicenseDocument is loaded from.
        /// </summary>
        protected abstract SettingsSaverBase SettingsStore { get; }

        /// <summary>
        /// Serials line up index by index with license.LicenseList; an empty list gives an empty
        /// array, and later a body with an empty licenses array.
        /// </summary>
        protected ActivationRequest BuildRequest()
        {
            var activationBody = new ActivationRequest()
            {
                Customer = license.Metadata,
                Serials = new CustomerToken[license.LicenseList.Length]
            };
            for (var i = 0; i < license.LicenseList.Length; ++i)
                activationBody.Serials[i] = license.LicenseList[i].Metadata;
            return activationBody;
        }

        protected string BuildRequestJson(ActivationRequest activationBody)
        {
            if (activationBody == null)
                return null;
            var customer = activationBody.Customer;
            // A null Customer or null customer fields become empty text between the quotes,
            // because concatenating null adds nothing.
            var customerJson = "{\"customerID\":\"" + customer?.CustomerId + "\",\"customerEmail\":\"" + customer?.CustomerEmail + "\",\"customerToken\":\"" + customer?.CustomerToken + "\",\"hardwareID\":\"" + HardwareId.Id + "\"}";
            // Base64 output can hold '+', '/' and '=', so it is URL-encoded before it goes into
            // the JSON string.
            var encodedString = HttpUtility.UrlEncode(Encrypt(customerJson, "CUSTOMER_DATA_KEY_PLACEHOLDER"));

            var body = "{\"customer\":\"" + encodedString + "\",";
            body += "\"licenses\":[";
            foreach (var serial in activationBody.Serials)
            {
                // The doubled braces are literal braces for string.Format, so the result is
                // {"serial":"...","randomValue":"..."}.
                var serialStr = "{{\"serial\":\"{0}\",\"randomValue\":\"{1}\"}}";
                // 64 random characters with no required non-alphanumeric ones; together with
                // Encrypt's random IV, this makes each serial's encrypted data differ from call to
                // call.
                var rv = System.Web.Security.Membership.GeneratePassword(64, 0);
                serialStr = string.Format(serialStr, serial.Serial, rv);
                // Each serial's payload is keyed by its own bundle id, which is also sent in clear
                // in the bundle_id field.
                var enc = Encrypt(serialStr, serial.Bundle);

                var encStr = "\"bundle_id\":\"" + serial.Bundle + "\", \"data\":\"" + HttpUtility.UrlEncode(enc) + "\"";
                body += "{" + encStr + "},";
            }
            // Drops the comma after the last license object; with no serials the body ends in '['
            // and nothing is removed.
            if (body.EndsWith(","))
                body = body.Substring(0, body.Length - 1);
            body += "]}";
            return body;
        }

        /// <summary>
        /// With force false, a document already loaded is kept; force true reads the store again. A
        /// result that is not a LicenseDocument leaves license null.
        /// </summary>
        protected void LoadLicenseSettings(bool force = false)
        {
            if (!force && licenseLoaded)
                return;
            license = SettingsStore.LoadSettings(typeof(LicenseDocument), null) as LicenseDocument;
            licenseLoaded = license != null;
        }

        /// <summary>
        /// AES-256-CBC with a key derived (SHA-256) from the given text; a random IV is placed
        /// before the cipher text and the whole is returned as Base64.
        /// </summary>
        protected static string Encrypt(string text, string key)
        {
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                // SHA-256 always gives 32 bytes, so any key text, including null (treated as
                // empty), yields an AES-256 key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
                aes.GenerateIV();
                using (var buffer = new MemoryStream())
                {
                    // The IV is written first, unencrypted, so the output is the IV followed by
                    // the cipher text.
                    buffer.Write(aes.IV, 0, aes.IV.Length);
                    // Disposing the CryptoStream at the end of this block writes the final padded
                    // block into buffer, so ToArray is read only after it closes.
                    using (var crypto = new CryptoStream(buffer, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var data = Encoding.UTF8.GetBytes(text);
                        crypto.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(buffer.ToArray());
                }
            }
        }
    }
}
