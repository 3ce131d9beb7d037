/*
 * Licence activation and trial requests against a remote web service, with outcomes reported
 * through events. Each flow builds a JSON body and posts it with PostRequest, using ProductId as
 * the Authorization header and ProductSecret as the user agent. The success callback of each flow
 * passes the reply through TryParseResponseMessage and then picks an event. Activation encrypts
 * its payload, then turns the reply into a License by base64-decoding and XML-deserializing it.
 * That License must pass validation and an expiry check before it is cached and saved. Subclasses
 * implement Activate, and SendActivationRequest is the protected helper that sends the request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Threading.Tasks;
using System.Globalization;

namespace Licensing
{
    /// <summary>
    /// Errors found in the request and response paths are turned into ApiException instances and
    /// delivered through ActivationFailed or TrialFailed rather than thrown to the caller.
    /// </summary>
    public abstract class LicenseActivatorBase : SignedLicenseCheckerBase
    {
        /// <summary>
        /// Raised after a license was activated and saved.
        /// </summary>
        public event EventHandler Activated;
        /// <summary>
        /// Carries an ApiException holding either a wrapped exception, the service's Shining error
        /// fields, or the API message and details, depending on where activation stopped.
        /// </summary>
        public event Action<ApiException> ActivationFailed;

        /// <summary>
        /// Raised after a trial request was accepted.
        /// </summary>
        public event EventHandler TrialActivated;
        /// <summary>
        /// Receives the same kinds of ApiException as ActivationFailed, for the trial flow.
        /// </summary>
        public event Action<ApiException> TrialFailed;

        /// <summary>
        /// Activates a key.
        /// </summary>
        /// <param name="activationCode">The key to be activated.</param>
        /// <param name="email">The e-mail address of the user.</param>
        public abstract void Activate(string activationCode, string email = null);

        /// <summary>
        /// Default class constructor.
        /// </summary>
        /// <param name="anEncryptionKey">The default encryption key.</param>
        protected LicenseActivatorBase(String anEncryptionKey)
        {
            // Both requests read InstallKeyId from this object and fall back to AppGuidId when
            // InstallKeyId is null.
            HardwareId = new HardwareIdentifier(anEncryptionKey);
        }

        /// <summary>
        /// Requests a trial (asynchronous).
        /// </summary>
        /// <param name="email">The e-mail address of the user.</param>
        public void StartTrialAsync(string email)
        {
            // The task is discarded, so the caller learns the outcome only from TrialActivated or
            // TrialFailed, and those handlers may run on a pool thread.
            Task.Factory.StartNew(() => StartTrial(email));
        }

        /// <summary>
        /// Requests a trial.
        /// </summary>
        /// <param name="email">The e-mail address of the user.</param>
        public void StartTrial(string email)
        {
            // A null or empty email is reported at once, with no lock taken and no network call
            // made.
            if (String.IsNullOrEmpty(email))
            {
                DispatchTrialRequestError(new ApiException("Trial error. Provided email is empty"));
                return;
            }

            // This uses the same monitor as SendActivationRequest and the cache update, so
            // building a trial request and building an activation request never overlap. Monitor
            // locks are re-entrant, so a callback that runs on this same thread can take the lock
            // again without blocking.
            lock (this)
            {
                try
                {
                    // Unlike activation, the trial body is sent as plain JSON with no encryption.
                    // Its hddserial field holds the hardware identifier itself.
                    var aRequest = new
                    {
                        email = email,
                        hddserial = HardwareId.InstallKeyId ?? HardwareId.AppGuidId
                    };

                    string aRequestBody = new JavaScriptSerializer().Serialize(aRequest);

                    // The path is product name, GUID and prefix joined by slashes and followed by
                    // "/license/trial".
                    var aHttpPostClient = new PostRequest($"{ProductName}/{ProductGuid}/{ProductPrefix}" +
                        $"/license/trial")
                    {
                        UserAgent = ProductSecret,
                        ContentType = @"application/json"
                    };

                    aHttpPostClient.Headers.Add("Authorization", ProductId);
                    aHttpPostClient.Data = Encoding.UTF8.GetBytes(aRequestBody);
                    // Both handlers are attached before ExecuteRequest so that the outcome of this
                    // request reaches them.
                    aHttpPostClient.SuccessDelegate += HandleTrialRequestResponse;
                    aHttpPostClient.FailedDelegate += HandleTrialRequestException;

                    aHttpPostClient.ExecuteRequest();
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while the request is built or sent are wrapped and
                    // reported through TrialFailed.
                    DispatchTrialRequestError(new ApiException(ex));
                }
            }
        }

        /// <summary>
        /// Handle the trial request response, act accordingly and raise corresponding events.
        /// </summary>
        private void HandleTrialRequestResponse(Stream anOutputStream, string aMessage, HttpStatusCode aResult)
        {
            if (string.IsNullOrEmpty(aMessage))
            {
                DispatchTrialRequestError(new ApiException("Trial error. Response message is empty"));
                return;
            }

            // The parsed result keeps the HTTP status, plus whatever result, message, details and
            // shining_message fields the JSON body contained.
            ApiResponse aLicenseReceiver = TryParseResponseMessage(aMessage, aResult);

            if (aLicenseReceiver == null)
            {
                DispatchTrialRequestError(new ApiException("Trial error. Failed to parse response message'"));
                return;
            }

            // Only HTTP 202 Accepted leads on to the Shining result check. Any other status,
            // including 200, is reported with the API message and details.
            if (aResult == HttpStatusCode.Accepted)
            {
                // A Shining result of 1 means the trial was granted. Any other value is passed on
                // with the Shining error code, result and message.
                if (aLicenseReceiver.ShiningResponse.Result == 1)
                {
                    RaiseTrialRequestSuccessfullyMadeEvent(this, EventArgs.Empty);
                }
                else
                    DispatchTrialRequestError(new ApiException(string.Empty)
                    {
                        ShiningErrorCode = aLicenseReceiver.ShiningResponse.ErrorCode,
                        ShiningResult = aLicenseReceiver.ShiningResponse.Result,
                        ShiningMessageText = aLicenseReceiver.ShiningResponse.ErrorMessage
                    });
            }
            else
                DispatchTrialRequestError(new ApiException(string.Empty)
                {
                    ApiResultText = aLicenseReceiver.ApiResultMsg,
                    ApiMessageText = aLicenseReceiver.ApiResultMsg,
                    ApiErrorDetails = aLicenseReceiver.ApiErrorDetails
                });
        }

        /// <summary>
        /// Handle the case when a trial has been granted and raise the TrialActivated event in a safe way.
        /// </summary>
        private void RaiseTrialRequestSuccessfullyMadeEvent(Object aObject, EventArgs aEventArgs)
        {
            // The null-conditional invoke lets the trial finish with no subscribers attached.
            TrialActivated?.Invoke(aObject, aEventArgs);
        }


        /// <summary>
        /// Handle the case when a trial request error has occured and raise the TrialFailed event in a 
        /// safe way.
        /// </summary>
        /// <param name="aLicensingException">An instance of an ApiException containing error details.</param>
        private void DispatchTrialRequestError(ApiException aLicensingException)
        {
            TrialFailed?.Invoke(aLicensingException);
        }

        /// <summary>
        /// Activates a key (asynchronous).
        /// </summary>
        /// <param name="activationCode">The key to be activated.</param>
        /// <param name="email">The e-mail address of the user.</param>
        public void ActivateAsync(String activationCode, string email = null)
        {
            // As with StartTrialAsync, the task is discarded and the outcome arrives only through
            // Activated or ActivationFailed.
            Task.Factory.StartNew(() => Activate(activationCode, email));
        }

        /// <summary>
        /// Sends the activation request for a key.
        /// </summary>
        /// <param name="activationCode">The key to be activated.</param>
        /// <param name="email">The e-mail address of the user.</param>
        protected void SendActivationRequest(String activationCode, string email = null)
        {
            lock (this)
            {
                try
                {
                    // The key is lowercased with the current culture, so the service receives a
                    // lowercased code no matter how the user typed it.
                    activationCode = activationCode.ToLower(CultureInfo.CurrentCulture);

                    string aRequestPayloadTemplate =
                        "{{\"email\":\"{0}\",\"activationCode\":\"{1}\",\"hardwareId\":\"{2}\",\"randomValue\":\"{3}\"}}";

                    // The same hardware identifier as the trial flow is used, read from
                    // InstallKeyId or else AppGuidId.
                    var aHardwareId = HardwareId.InstallKeyId ?? HardwareId.AppGuidId;

                    // This gives 64 random characters with a minimum of zero non-alphanumeric
                    // ones. Two activations with the same key and email therefore produce
                    // different plaintext.
                    var aRandomValue = Membership.GeneratePassword(64, 0);

                    var aRequestPayload = string.Format(aRequestPayloadTemplate, email ?? string.Empty, activationCode,
                        aHardwareId, aRandomValue);

                    // The inherited EncryptData encrypts the whole JSON payload. The result is
                    // URL-encoded below before it is placed in the outer JSON body.
                    var anEncodedData = EncryptData(aRequestPayload);

                    // Here hddserial carries the encoded ciphertext rather than a hardware id, and
                    // version carries the inherited Salt value.
                    var aRequest = new
                    {
                        version = Salt,
                        hddserial = HttpUtility.UrlEncode(anEncodedData)
                    };

                    string aRequestBody = new JavaScriptSerializer().Serialize(aRequest);

                    // The path is the same as for trials but ends in "/license".
                    var aHttpPostClient = new PostRequest($"{ProductName}/{ProductGuid}/{ProductPrefix}" +
                        $"/license")
                    {
                        UserAgent = ProductSecret,
                        ContentType = @"application/json"
                    };

                    aHttpPostClient.Headers.Add("Authorization", ProductId);
                    aHttpPostClient.Data = Encoding.UTF8.GetBytes(aRequestBody);
                    aHttpPostClient.SuccessDelegate += HandleWebServiceResponse;
                    aHttpPostClient.FailedDelegate += HandleWebServiceException;

                    aHttpPostClient.ExecuteRequest();
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while building, encrypting or sending are reported through
                    // ActivationFailed, including the NullReferenceException from a null
                    // activationCode.
                    OnActivationFailed(new ApiException(ex));
                }
            }
        }

        /// <summary>
        /// Handle the WebService response, act accordingly and raise corresponding events.
        /// </summary>
        private void HandleWebServiceResponse(Stream anOutputStream, string aMessage, HttpStatusCode aResult)
        {
            if (string.IsNullOrEmpty(aMessage))
            {
                OnActivationFailed(new ApiException("Activation error. Response message is empty."));
                return;
            }

            ApiResponse aLicenseReceiver = TryParseResponseMessage(aMessage, aResult);

            if (aLicenseReceiver == null)
            {
                OnActivationFailed(new ApiException("Activation error. Failed to parse response message."));
                return;
            }

            // Success needs both HTTP 202 and a Shining result of 1. The two failure branches
            // below fill different fields of the ApiException.
            if (aResult == HttpStatusCode.Accepted)
            {
                if (aLicenseReceiver.ShiningResponse.Result == 1)
                {
                    License aNewLicense;

                    try
                    {
                        // ReceivedData is expected to be base64 text of an XML-serialized License.
                        // A bad base64 string or malformed XML raises an exception, which is
                        // caught and reported below.
                        XmlSerializer aSerializer = new XmlSerializer(typeof(License));
                        using (var aMemoryStream =
                            new MemoryStream(Convert.FromBase64String(aLicenseReceiver.ShiningResponse.ReceivedData)))
                        {
                            var anOffset = aMemoryStream.Seek(0, SeekOrigin.Begin);
                            aNewLicense = aSerializer.Deserialize(aMemoryStream) as License;
                        }
                    }
                    catch (Exception ex)
                    {
                        OnActivationFailed(new ApiException(ex));
                        return;
                    }

                    // The "as" cast yields null when the deserialized object is not a License.
                    if (aNewLicense == null) { OnActivationFailed(new ApiException("Activation error. An error occured when license was being verified.")); return; }
                    // ValidateLicense is inherited. A rejection gives the same message as a null
                    // result, so the two cases cannot be told apart from the event.
                    if (!ValidateLicense(aNewLicense)) { OnActivationFailed(new ApiException("Activation error. An error occured when license was being verified.")); return; }

                    // An expired license is refused.
                    if (IsExpired(ref aNewLicense)) { OnActivationFailed(new ApiException("Activation error. Specified key was expired.")); return; }

                    // cachedLicense is replaced before the save is tried. It therefore holds the
                    // new license even when SaveSettings returns false and ActivationFailed is
                    // raised.
                    lock (this)
                    {
                        cachedLicense = aNewLicense;
                        if (SettingsSaver.SaveSettings(aNewLicense, null))
                            RaiseLicenseActivationSuccessfullyMadeEvent(this, EventArgs.Empty);
                        else
                            OnActivationFailed(new ApiException("Activation error. Failed to save license file."));
                    }
                }
                else
                    OnActivationFailed(new ApiException(string.Empty)
                    {
                        ShiningErrorCode = aLicenseReceiver.ShiningResponse.ErrorCode,
                        ShiningResult = aLicenseReceiver.ShiningResponse.Result,
                        ShiningMessageText = aLicenseReceiver.ShiningResponse.ErrorMessage
                    });
            }
            else
                OnActivationFailed(new ApiException(string.Empty)
                {
                    ApiResultText = aLicenseReceiver.ApiResultMsg,
                    ApiMessageText = aLicenseReceiver.ApiResultMsg,
                    ApiErrorDetails = aLicenseReceiver.ApiErrorDetails
                });
        }

        /// <summary>
        /// Handle the case when a license has been successfully activated and raise the Activated
        /// event in a safe way.
        /// </summary>
        private void RaiseLicenseActivationSuccessfullyMadeEvent(Object aObject, EventArgs aEventArgs)
        {
            // The null-conditional invoke lets activation finish with no subscribers attached.
            Activated?.Invoke(aObject, aEventArgs);
        }

        /// <summary>
        /// Handle the case when a license activation error has occured and raise the ActivationFailed event in a 
        /// safe way.
        /// </summary>
        /// <param name="aLicensingException">An instance of an ApiException containing error details.</param>
        protected void OnActivationFailed(ApiException aLicensingException)
        {
            // This method is protected so that subclasses, such as an Activate override, can
            // report their own errors through the same event.
            ActivationFailed?.Invoke(aLicensingException);
        }

        /// <summary>
        /// Tries to parse a json response message and returns the result as an ApiResponse object.
        /// </summary>
        private static ApiResponse TryParseResponseMessage(string aMessage, HttpStatusCode aResult)
        {
            // Null is returned only for an empty message. Otherwise an ApiResponse with Status set
            // comes back even when the body is not valid JSON.
            if (string.IsNullOrEmpty(aMessage))
                return null;

            var aHttpStatusCode = new ApiResponse
            {
                Status = aResult
            };

            var aJsonSerializer = new JavaScriptSerializer();

            dynamic aDynamicMessage;

            try
            {
                // JavaScriptSerializer turns a JSON object into a Dictionary<string, object>. The
                // casts below depend on that, and a parse error leaves only the status filled in.
                aDynamicMessage = aJsonSerializer.Deserialize<dynamic>(aMessage);
            }
            catch
            {
                aDynamicMessage = null;
            }

            if (aDynamicMessage == null)
                return aHttpStatusCode;

            // The top-level mapping is "result" to ApiMessage, "message" to ApiResultMsg and
            // "details" to ApiErrorDetails. A JSON null value gives a null string through
            // ?.ToString().
            if (((Dictionary<string, object>)aDynamicMessage).ContainsKey("result"))
                aHttpStatusCode.ApiMessage = aDynamicMessage["result"]?.ToString();

            if (((Dictionary<string, object>)aDynamicMessage).ContainsKey("message"))
                aHttpStatusCode.ApiResultMsg = aDynamicMessage["message"]?.ToString();

            if (((Dictionary<string, object>)aDynamicMessage).ContainsKey("details"))
                aHttpStatusCode.ApiErrorDetails = aDynamicMessage["details"]?.ToString();

            // With no shining_message key, ShiningResponse is left unset and the caller sees only
            // the top-level fields.
            if (!((Dictionary<string, object>)aDynamicMessage).ContainsKey("shining_message"))
                return aHttpStatusCode;

            dynamic aShiningResult;

            try
            {
                aShiningResult = aDynamicMessage["shining_message"];
            }
            catch
            {
                aShiningResult = null;
            }

            if (aShiningResult == null)
                return aHttpStatusCode;

            // A LicenseRecord is created only when shining_message holds a non-null value.
            aHttpStatusCode.ShiningResponse = new LicenseRecord();

            // The -1 defaults are overwritten by TryParse, which writes 0 on failure. The
            // assignments below therefore happen only when parsing succeeds, and otherwise the
            // LicenseRecord's own defaults stay.
            int aResultValue = -1;
            int anErrorCode = -1;

            // The value is read through ToString, so both "1" and 1 in the JSON become Result 1.
            if (((Dictionary<string, object>)aShiningResult).ContainsKey("result") &&
                int.TryParse(aShiningResult["result"]?.ToString(), out aResultValue))
                aHttpStatusCode.ShiningResponse.Result = aResultValue;

            // For a result of 1, "license" is read after "serial". If both are present,
            // ReceivedData ends up holding the license value.
            if (aHttpStatusCode.ShiningResponse.Result == 1)
            {
                if (((Dictionary<string, object>)aShiningResult).ContainsKey("serial"))
                    aHttpStatusCode.ShiningResponse.ReceivedData = aShiningResult["serial"]?.ToString();

                if (((Dictionary<string, object>)aShiningResult).ContainsKey("license"))
                    aHttpStatusCode.ShiningResponse.ReceivedData = aShiningResult["license"]?.ToString();
            }
            else
            {
                // For a failure such as {"result":0,"errorCode":"17","errorMessage":"x"},
                // ErrorCode becomes 17 and ErrorMessage becomes "x".
                if (((Dictionary<string, object>)aShiningResult).ContainsKey("errorCode") &&
                    int.TryParse(aShiningResult["errorCode"]?.ToString(), out anErrorCode))
                    aHttpStatusCode.ShiningResponse.ErrorCode = anErrorCode;

                if (((Dictionary<string, object>)aShiningResult).ContainsKey("errorMessage"))
                    aHttpStatusCode.ShiningResponse.ErrorMessage = aShiningResult["errorMessage"]?.ToString();
            }

            return aHttpStatusCode;
        }

        /// <summary>
        /// Checks if the specified key has a valid format.
        /// </summary>
        /// <param name="aKey">The key to be validated.</param>
        /// <returns>True if the key is valid.</returns>
        public static Boolean IsKeyFormatValid(String aKey)
        {
            // A null or empty key is rejected before the pattern is applied.
            if (String.IsNullOrEmpty(aKey))
            {
                return false;
            }

            aKey = aKey.ToLower(CultureInfo.CurrentCulture);

            // The pattern asks for five groups of five word characters joined by hyphens, as in
            // "abcde-12345-fghij-67890-klmno". It is unanchored, so a longer string containing
            // such a run also matches.
            return System.Text.RegularExpressions.Regex.IsMatch(aKey, @"\w{5}\-\w{5}-\w{5}-\w{5}-\w{5}");
        }

        /// <summary>
        /// Exception handler for the trial request.
        /// </summary>
        private void HandleTrialRequestException(Exception anException)
        {
            // Transport failures from PostRequest are wrapped and reported the same way as local
            // trial errors.
            DispatchTrialRequestError(new ApiException(anException));
        }

        /// <summary>
        /// Exception handler for the activation request.
        /// </summary>
        private void HandleWebServiceException(Exception anException)
        {
            // Transport failures of the activation request end in ActivationFailed with the
            // original exception wrapped inside the ApiException.
            OnActivationFailed(new ApiException(anException));
        }
    }
}
