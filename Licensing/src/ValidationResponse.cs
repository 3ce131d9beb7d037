/*
 * Mutable holder for a validation outcome: a success flag, an integer error code and a string
 * payload, each read and written through plain properties with no checks.
 */
namespace Licensing
{
    internal class ValidationResponse
    {
        private bool result;
        private int errorCode;
        private string data;

        public bool Result
        {
            get { return result; }
            set { result = value; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        public string Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
