/*
 * Sends a customer-info request to the licensing service and reports the outcome through two
 * events. RequestUserInfo loads license settings and, if a license is loaded, passes a built
 * request to SendRequest, which uses PrepareRequest to make a JSON POST with user agent and
 * authorization header. Replies arrive in GetRequestResponse, which parses them with
 * BuildApplicationMessage; a 202 Accepted reply whose service result is 1 raises ResultReceived,
 * and other parsed replies raise ErrorOccurred. Transport failures come back through RequestFailed
 * and are also reported as ErrorOccurred. PrepareRequest records the request in
 * CurrentActivationRequest while holding a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace Licensing
{
	/// <summary>
	/// Requests customer and license information from the licensing service.
	/// </summary>
	public abstract class UserInfoClient : LicenseClientBase
	{
		/// <summary>
		/// UserInfoClient
		/// </summary>
		/// <param name="appId">appId</param>
		public UserInfoClient(string appId) : base(appId)
		{
		}

		/// <summary>
		/// ErrorOccurred
		/// </summary>
		public event Action<ApiException> ErrorOccurred;

		/// <summary>
		/// ResultReceived
		/// </summary>
		public event Action<ShiningResponse> ResultReceived;

		/// <summary>
		/// RequestUserInfo
		/// </summary>
		public void RequestUserInfo()
		{
			// The lock is held while the request runs. PrepareRequest takes the same lock again, which
			// works because Monitor locks are reentrant on the same thread.
			lock (this)
			{
				LoadLicenseSettings(true);
				// When licenseLoaded is false after loading, nothing is sent and neither event
				// fires.
				if (!licenseLoaded)
				{
					return;
				}

				SendRequest(BuildRequest());
			}
		}

		/// <summary>
		/// SendRequest
		/// </summary>
		/// <param name="data">data</param>
		protected void SendRequest(ActivationRequest data)
		{
			// A null request returns silently, unlike a null from PrepareRequest, which is
			// reported as "Request is empty."
			if (data == null)
			{
				return;
			}

			PostRequest request = PrepareRequest(data);
			if (request != null)
			{
				// Handlers are attached before ExecuteRequest so they are in place whenever the
				// request reports back.
				request.SuccessDelegate += GetRequestResponse;
				request.FailedDelegate += RequestFailed;
				try
				{
					request.ExecuteRequest();
				}
				catch (Exception e)
				{
					// Exceptions thrown by ExecuteRequest itself keep only their message text,
					// while failures reported through FailedDelegate reach RequestFailed with the
					// whole exception.
					OnErrorOccurred(new ApiException(e.Message));
				}
			}
			else
			{
				OnErrorOccurred(new ApiException("Request is empty."));
			}
		}

		private PostRequest PrepareRequest(ActivationRequest data)
		{
			if (data == null)
			{
				return null;
			}

			PostRequest request;
			lock (this)
			{
				// The stored request stays set even if building the POST below fails.
				CurrentActivationRequest = data;

				try
				{
					var clientData = BuildRequestJson(data);
					// The endpoint joins domain, API version and app id with slashes and ends in
					// customer/info.
					request = new PostRequest($"{TargetDomain}/{ApiVersion}/{AppId}/customer/info")
					{
						UserAgent = RequestUserAgent,
						ContentType = "application/json"
					};

					request.Headers.Add("Authorization", AuthorizationHeader);
					request.Data = Encoding.UTF8.GetBytes(clientData);
				}
				catch (Exception)
				{
					// Any failure while serializing or building turns into null, which SendRequest
					// reports as an empty request.
					request = null;
				}
			}

			return request;
		}


		private void GetRequestResponse(Stream stream, string message, HttpStatusCode status)
		{
			// An empty body is an error whatever the status code.
			if (string.IsNullOrEmpty(message))
			{
				OnErrorOccurred(new ApiException("GetUserInfo has failed. Response message is empty."));
				return;
			}

			var applicationMessage = BuildApplicationMessage(message, status);
			if (applicationMessage == null)
			{
				OnErrorOccurred(new ApiException("GetUserInfo has failed. Failed to parse response message."));
				return;
			}

			// Only 202 Accepted is read as a service answer; every other status, 200 included, is
			// reported through the API-level result, message and details fields.
			if (status == HttpStatusCode.Accepted)
			{
				var shiningResponse = (ShiningResponse)applicationMessage.ShiningResponse;
				if (shiningResponse.Result == 1)
				{
					OnResultReceived(shiningResponse);
				}
				else
				{
					// The exception text is empty; the caller reads the service error code, result
					// and message from its properties.
					OnErrorOccurred(new ApiException(string.Empty)
					{
						ShiningErrorCode = applicationMessage.ShiningResponse.ErrorCode,
						ShiningResult = applicationMessage.ShiningResponse.Result,
						ShiningMessageText = applicationMessage.ShiningResponse.ErrorMessage
					});
				}
			}
			else
			{
				OnErrorOccurred(new ApiException(string.Empty)
				{
					ApiResultText = applicationMessage.ApiResultMsg,
					ApiMessageText = applicationMessage.ApiMessage,
					ApiErrorDetails = applicationMessage.ApiErrorDetails
				});
			}
		}

		private static ApiResponse BuildApplicationMessage(string message, HttpStatusCode status)
		{
			if (string.IsNullOrEmpty(message))
			{
				return null;
			}

			var applicationMessage = new ApiResponse
			{
				Status = status
			};

			var javaScriptSerializer = new JavaScriptSerializer();

			dynamic jsonResult;
			try
			{
				jsonResult = javaScriptSerializer.DeserializeObject(message);
			}
			catch
			{
				// Unparseable JSON is not an error here: the response comes back with only Status
				// set, so the caller still sees a non-null message and branches on the status.
				jsonResult = null;
			}

			if (jsonResult == null)
			{
				return applicationMessage;
			}

			if (((Dictionary<string, object>)jsonResult).ContainsKey("result"))
			{
				applicationMessage.ApiResultMsg = jsonResult["result"]?.ToString();
			}

			if (((Dictionary<string, object>)jsonResult).ContainsKey("message"))
			{
				applicationMessage.ApiMessage = jsonResult["message"]?.ToString();
			}

			if (((Dictionary<string, object>)jsonResult).ContainsKey("details"))
			{
				applicationMessage.ApiErrorDetails = jsonResult["details"]?.ToString();
			}

			// Without a shining_message object, ShiningResponse is left unset on the returned
			// response.
			if (!((Dictionary<string, object>)jsonResult).ContainsKey("shining_message"))
			{
				return applicationMessage;
			}

			var shiningResponse = new ShiningResponse();

			var shiningMessage = jsonResult["shining_message"];
			var result = shiningMessage.ContainsKey("result");
			if (result)
			{
				shiningResponse.Result = shiningMessage["result"];
			}

			int errorCode = -1;
			// The code is read through its string form, so both 12 and "12" give 12; a missing or
			// non-numeric value leaves ErrorCode unchanged.
			if (shiningMessage.ContainsKey("errorCode") && int.TryParse((string)shiningMessage["errorCode"]?.ToString(), out errorCode))
			{
				shiningResponse.ErrorCode = errorCode;
			}

			if (shiningMessage.ContainsKey("errorMessage"))
			{
				shiningResponse.ErrorMessage = shiningMessage["errorMessage"]?.ToString();
			}

			var messageExists = shiningMessage.ContainsKey("message");
			var resultSuccess = shiningResponse.Result == 1;
			// Customer and license details are read only when the service result is 1; failed
			// results carry just the error code and message.
			if (messageExists && resultSuccess)
			{
				// The "as" casts here and below skip a field silently when it is not a JSON
				// object.
				var message1 = shiningMessage["message"] as Dictionary<string, object>;
				if (message1 != null)
				{
					if (message1.ContainsKey("customerEmail"))
					{
						shiningResponse.InfoMessage.CustomerEmail = message1["customerEmail"]?.ToString();
					}

					if (message1.ContainsKey("customerID"))
					{
						shiningResponse.InfoMessage.CustomerId = message1["customerID"]?.ToString();
					}

					if (message1.ContainsKey("paymentProvider"))
					{
						shiningResponse.InfoMessage.PaymentProvider = message1["paymentProvider"]?.ToString();
					}

					if (message1.ContainsKey("bundleID"))
					{
						shiningResponse.InfoMessage.BundleId = message1["bundleID"]?.ToString();
					}

					if (message1.ContainsKey("licenseType"))
					{
						shiningResponse.InfoMessage.LicenseType = message1["licenseType"]?.ToString();
					}

					if (message1.ContainsKey("licenseExpiration"))
					{
						shiningResponse.InfoMessage.LicenseExpiration = message1["licenseExpiration"]?.ToString();
					}

					if (message1.ContainsKey("customerFirstName"))
					{
						shiningResponse.InfoMessage.CustomerFirstName = message1["customerFirstName"]?.ToString();
					}

					if (message1.ContainsKey("customerLastName"))
					{
						shiningResponse.InfoMessage.CustomerLastName = message1["customerLastName"]?.ToString();
					}

					if (message1.ContainsKey("actions"))
					{
						var actions = message1["actions"] as Dictionary<string, object>;
						if (actions != null)
						{
							if (actions.ContainsKey("upgrade"))
							{
								var upgrade = actions["upgrade"] as Dictionary<string, object>;
								if (upgrade != null)
								{
									if (upgrade.ContainsKey("type"))
									{
										var typeNumber = upgrade["type"]?.ToString();
										if (!string.IsNullOrEmpty(typeNumber))
										{
											int upgradeType;
											// As with errorCode, "3" or 3 gives an UpgradeAction
											// of 3, and a non-numeric type leaves it unchanged.
											var parse = int.TryParse(typeNumber, out upgradeType);
											if (parse)
											{
												shiningResponse.InfoMessage.UpgradeAction = upgradeType;
											}
										}
									}

									if (upgrade.ContainsKey("redirect"))
									{
										shiningResponse.InfoMessage.UpgradeRedirectLink = upgrade["redirect"]?.ToString();
									}
								}
							}
						}
					}
				}
			}


			applicationMessage.ShiningResponse = shiningResponse;
			return applicationMessage;
		}

		private void OnErrorOccurred(ApiException error)
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			var handler = ErrorOccurred;
			if (handler == null)
			{
				return;
			}

			handler(error);
		}

		private void OnResultReceived(ShiningResponse response)
		{
			var handler = ResultReceived;
			if (handler == null)
			{
				return;
			}

			handler(response);
		}

		private void RequestFailed(Exception ex)
		{
			// Unlike the catch in SendRequest, the whole exception is wrapped, not just its
			// message.
			OnErrorOccurred(new ApiException(ex));
		}
	}
}
