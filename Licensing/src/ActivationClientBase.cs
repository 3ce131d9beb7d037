/*
 * Sends a license activation request to a REST endpoint and reports the outcome through two
 * events. Activate loads the license settings, builds a request body and hands it to
 * SendActivation. SendActivation then posts it as JSON with an authorization header. The request's
 * success callback parses the reply with ExtractResponse. An HTTP 202 reply whose embedded shining
 * result is 1 raises ResultReceived. Every other outcome, including a request that could not be
 * built or could not be executed, raises ErrorOccurred with an ApiException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace Licensing
{
    public abstract class ActivationClientBase : LicenseClientBase
    {
        /// <summary>
        /// Raised with an ApiException that carries either a plain message, the embedded shining
        /// error fields or the outer API fields, depending on where the failure arose.
        /// </summary>
        public event Action<ApiException> ErrorOccurred;
        public event Action<ActivationResultArgs> ResultReceived;

        protected ActivationClientBase(string appName) : base(appName)
        {
        }

        /// <summary>
        /// Loads the settings under the instance lock and returns null instead of a partly loaded
        /// document when loading did not succeed.
        /// </summary>
        public virtual LicenseDocument GetLicenseSettings(bool loadAccount = true)
        {
            lock (this)
            {
                LoadLicenseSettings(loadAccount);
                return licenseLoaded ? license : null;
            }
        }

        /// <summary>
        /// Returns without raising either event when the license cannot be loaded, so callers get
        /// no feedback in that case.
        /// </summary>
        public void Activate()
        {
            lock (this)
            {
                LoadLicenseSettings(true);
                if (!licenseLoaded) return;

                var activationBody = BuildRequest();
                SendActivation(activationBody);
            }
        }

        /// <summary>
        /// Returns null for a null body or for any exception while serializing or building, and
        /// SendActivation reports that as "Request is empty.".
        /// </summary>
        private PostRequest PrepareRestApiRequest(ActivationRequest activationBody)
        {
            if (activationBody == null)
                return null;
            PostRequest request = null;
            // Called from Activate while this lock is already held, which is fine because Monitor
            // locks are reentrant on the same thread.
            lock (this)
                try
                {
                    var json = BuildRequestJson(activationBody);
                    // The endpoint path is TargetDomain, ApiVersion and AppId joined by slashes,
                    // followed by "/subscription/upgrade".
                    request = new PostRequest(TargetDomain + "/" + ApiVersion + "/" + AppId + "/subscription/upgrade")
                    {
                        UserAgent = RequestUserAgent,
                        ContentType = "application/json"
                    };
                    request.Headers.Add("Authorization", AuthorizationHeader);
                    request.Data = Encoding.UTF8.GetBytes(json);
                    return request;
                }
                catch (Exception)
                {
                    return null;
                }
        }


        protected void SendActivation(ActivationRequest activationBody)
        {
            if (activationBody == null) return;

            var request = PrepareRestApiRequest(activationBody);
            if (request != null)
            {
                // Handlers are attached before ExecuteRequest so that an outcome raised during
                // execution is not missed.
                request.SuccessDelegate += ExtractGotResponse;
                request.FailedDelegate += OnRequestFailed;
                try
                {
                    request.ExecuteRequest();
                }
                catch (Exception e)
                {
                    // Exceptions thrown synchronously by ExecuteRequest are routed to
                    // ErrorOccurred rather than propagating to the caller of Activate.
                    SendLicenseActivationParseFail(new ApiException(e.Message));
                }
            }
            else SendLicenseActivationParseFail(new ApiException("Request is empty."));
        }

        private void ExtractGotResponseInternal(System.IO.Stream stream, string message, HttpStatusCode statusCode, Action<ActivationResultArgs> onSuccess, Action<ApiException> onFail)
        {
            if (string.IsNullOrEmpty(message))
            {
                onFail?.Invoke(new ApiException("Activation error. Response message is empty."));
                return;
            }
            var response = ExtractResponse(message, statusCode);
            if (response == null)
            {
                onFail?.Invoke(new ApiException("Activation error. Failed to parse response message."));
                return;
            }
            // Only 202 Accepted is read as a shining-level reply, and 200 and every other status
            // fall to the API-error branch.
            if (statusCode == HttpStatusCode.Accepted)
            {
                ActivationResultArgs result = (ActivationResultArgs)response.ShiningResponse;
                // Result 1 is the only success value, and any other result is reported with the
                // shining error code, result and message.
                if (result.Result == 1)
                {
                    OnExtractedShiningActivationSuccess(result);
                    return;
                }
                onFail?.Invoke(new ApiException(string.Empty)
                {
                    ShiningErrorCode = response.ShiningResponse.ErrorCode,
                    ShiningResult = response.ShiningResponse.Result,
                    ShiningMessageText = response.ShiningResponse.ErrorMessage
                });
            }
            else
            {
                onFail?.Invoke(new ApiException(string.Empty)
                {
                    ApiResultText = response.ApiResultMsg,
                    ApiMessageText = response.ApiMessage,
                    ApiErrorDetails = response.ApiErrorDetails
                });
            }
        }

        /// <summary>
        /// Adapts the request's success callback, passing the event raisers as the success and
        /// failure actions.
        /// </summary>
        private void ExtractGotResponse(System.IO.Stream stream, string message, HttpStatusCode statusCode)
        {
            ExtractGotResponseInternal(stream, message, statusCode, OnExtractedShiningActivationSuccess, SendLicenseActivationParseFail);
        }

        private void OnRequestFailed(Exception e)
        {
            SendLicenseActivationParseFail(new ApiException(e));
        }
        /// <summary>
        /// Returns null only for an empty message, and JSON that fails to parse still yields a
        /// response carrying just the status.
        /// </summary>
        private static ApiResponse ExtractResponse(string message, HttpStatusCode code)
        {
            if (string.IsNullOrEmpty(message))
                return null;
            ApiResponse response = new ApiResponse() { Status = code };
            var js = new JavaScriptSerializer();
            dynamic decodedResponse;
            try
            {
                decodedResponse = js.DeserializeObject(message);
            }
            catch
            {
                decodedResponse = null;
            }
            if (decodedResponse == null)
                return response;
            // Each top-level key is copied as text only if it is present, so a missing key leaves
            // its field null.
            if (((Dictionary<string, object>)decodedResponse).ContainsKey("result"))
                response.ApiResultMsg = decodedResponse["result"]?.ToString();
            if (((Dictionary<string, object>)decodedResponse).ContainsKey("message"))
                response.ApiMessage = decodedResponse["message"]?.ToString();
            if (((Dictionary<string, object>)decodedResponse).ContainsKey("details"))
                response.ApiErrorDetails = decodedResponse["details"]?.ToString();
            if (!((Dictionary<string, object>)decodedResponse).ContainsKey("shining_message")) return response;
            ActivationResultArgs success = new ActivationResultArgs();
            var shMsg = decodedResponse["shining_message"];
            if (shMsg.ContainsKey("result"))
                success.Result = shMsg["result"];
            // errorCode is read through its string form, so both "7" and 7 become 7. A value that
            // does not parse leaves ErrorCode unset.
            int errorCode = -1;
            if (shMsg.ContainsKey("errorCode") && int.TryParse((string)shMsg["errorCode"]?.ToString(), out errorCode))
                success.ErrorCode = errorCode;
            if (shMsg.ContainsKey("errorMessage"))
                success.ErrorMessage = shMsg["errorMessage"]?.ToString();
            // The nested payload is decoded only on success. It is Base64 text holding UTF-8 JSON
            // for a LicenseResponse, and any decode or parse failure leaves ActivationInput unset
            // without an error.
            if (shMsg.ContainsKey("message") && success.Result == 1)
            {
                var msg = shMsg["message"] as string;
                if (msg != null)
                    try
                    {
                        var data = Convert.FromBase64String(msg);
                        var decoded = Encoding.UTF8.GetString(data);
                        var js1 = new JavaScriptSerializer();
                        var val = js1.Deserialize<LicenseResponse>(decoded);
                        success.ActivationInput = val;
                    }
                    catch (Exception)
                    {
                    }
            }

            response.ShiningResponse = success;

            return response;
        }


        private	void OnExtractedShiningActivationSuccess(ActivationResultArgs activation)
        {
            ResultReceived?.Invoke(activation);
        }

        private void SendLicenseActivationParseFail(ApiException fail)
        {
            ErrorOccurred?.Invoke(fail);
        }


    }

    }
