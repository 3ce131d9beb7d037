/*
 * Carries the outcome of a license check as five independent read-write values: a numeric result,
 * the license string, a bundle id, and an error code with its message. No defaults are set, so
 * unset numbers read as 0 and unset strings as null.
 */
using System .Collections .Generic ;
using System .Linq ;
using System .Text ;

namespace Licensing
{
    public class LicenseCheckResult
    {
        private int result; // Result

        private string licenseString; // LicenseString

        private string bundleId; // BundleId

        /// <summary>
        /// Stored as given; nothing here keeps it consistent with Result or ErrorMessage, so
        /// callers must set them together.
        /// </summary>
        private int errorCode; // ErrorCode

        private string errorMessage; // ErrorMessage

        public int Result
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
            }

        }

        public string LicenseString
        {
            get
            {
                return licenseString;
            }
            set
            {
                licenseString = value;
            }

        }

        public string BundleId
        {
            get
            {
                return bundleId;
            }
            set
            {
                bundleId = value;
            }

        }

        public int ErrorCode
        {
            get
            {
                return errorCode;
            }
            set
            {
                errorCode = value;
            }

        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
            }

        }
    }
}
