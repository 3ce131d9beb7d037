/*
 * License record for XmlSerializer, which maps the root element License and six child elements of
 * the same names onto string properties. Every value stays raw text, and this type does no parsing
 * or checking.
 */
using System;
using System.Xml.Serialization;

namespace Licensing
{
    [XmlRoot("License")]
    public class License
    {
        [XmlElement("Type")]
        public string Type
        {
            get;
            set;
        }

        [XmlElement("Hash")]
        public string Hash
        {
            get;
            set;
        }

        [XmlElement("RandValue")]
        public string RandValue
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as unparsed text; no date format is enforced here.
        /// </summary>
        [XmlElement("ExpirationDate")]
        public string ExpirationDate
        {
            get;
            set;
        }

        [XmlElement("ExpirationVersion")]
        public string ExpirationVersion
        {
            get;
            set;
        }

        [XmlElement("Signature")]
        public string Signature
        {
            get;
            set;
        }
    }
}
