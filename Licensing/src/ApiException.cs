/*
 * Exception that carries error fields from an API response and from a server, alongside the normal
 * message. The six fields are set only through their properties after construction. ToString picks
 * the text by precedence: API error details first, then the ShiningErrorCode, then the base
 * message, else an empty string. ApiResultText and ShiningResult are stored but never read by
 * ToString.
 */
using System;
using System.Linq;

namespace Licensing
{
	public class ApiException : Exception
	{
		/// <summary>
		/// Copies only e.Message, and e is not passed on as InnerException; a null e throws
		/// NullReferenceException here.
		/// </summary>
		public ApiException(Exception e) : base(e.Message)
		{
		}

		public ApiException(string message) : base(message)
		{
		}

		public string ApiResultText
		{
			get
			{
				return this.apiResultText;
			}
			set
			{
				this.apiResultText = value;
			}
		}

		public string ApiMessageText
		{
			get
			{
				return this.apiMessageText;
			}
			set
			{
				this.apiMessageText = value;
			}
		}

		public string ApiErrorDetails
		{
			get
			{
				return this.apiErrorDetails;
			}
			set
			{
				this.apiErrorDetails = value;
			}
		}

		public int? ShiningResult
		{
			get
			{
				return this.shiningResult;
			}
			set
			{
				this.shiningResult = value;
			}
		}

		public string ShiningMessageText
		{
			get
			{
				return this.shiningMessageText;
			}
			set
			{
				this.shiningMessageText = value;
			}
		}

		public int? ShiningErrorCode
		{
			get
			{
				return this.shiningErrorCode;
			}
			set
			{
				this.shiningErrorCode = value;
			}
		}

		public override string ToString()
		{
			string result;
			// API details win even when ShiningErrorCode is also set.
			if (!string.IsNullOrEmpty(this.ApiErrorDetails))
			{
				result = string.Concat(new string[]
				{
					"API Error. Error message = ",
					this.ApiMessageText,
					". Error details = ",
					this.ApiErrorDetails,
					"."
				});
			}
			else
			{
				if (this.ShiningErrorCode.HasValue)
				{
					// A null ShiningMessageText formats as empty, so code 5 gives "Server error
					// (code 5). .".
					result = string.Format("Server error (code {0}). {1}.", this.ShiningErrorCode, this.ShiningMessageText);
				}
				else
				{
					if (!string.IsNullOrEmpty(base.Message))
					{
						result = base.Message;
					}
					else
					{
						result = string.Empty;
					}
				}
			}
			return result;
		}

		private string apiResultText;

		private string apiMessageText;

		private string apiErrorDetails;

		private int? shiningResult;

		private string shiningMessageText;

		private int? shiningErrorCode;
	}
}
