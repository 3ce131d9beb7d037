/*
 * Pairs a bundle with a serial number as two settable strings. Both start out null, and each
 * setter stores its value as given, with no validation or normalization.
 */
using System .Collections .Generic ;
using System .Linq ;
using System .Text ;
using System .Threading .Tasks ;

namespace Licensing
{
    public class ProductSerialInfo
    {
        private string bundle; // Bundle
        public string Bundle
        {
            get
            {
                return bundle;
            }
            set
            {
                bundle = value;
            }
        }

        private string serial; // Serial
        public string Serial
        {
            get
            {
                return serial;
            }
            set
            {
                serial = value;
            }
        }
    }
}
