/*
 * Exposes the fields of one update-feed item by searching the wrapped node's serialized XML text
 * instead of using the XML API. Every property passes GetAttributeValue a prefix that ends in an
 * opening quote. It gets back the characters up to the next double quote, or an empty string when
 * the prefix never occurs.
 */
using System;
using System.Xml;

namespace Licensing {
    public class AppcastItem {
        private XmlNode node;

        public AppcastItem(XmlNode node) {
            this.node = node;
        }
        /// <summary>
        /// Only the first match of prefix anywhere in the outer XML counts, including inside child
        /// elements. The value comes back still entity-escaped. For url="a.zip", start lands just
        /// after the opening quote and end on the closing one, which gives a.zip.
        /// </summary>
        private string GetAttributeValue(string prefix, string text) {
            int start = this.node.OuterXml.IndexOf(prefix);
            if (start < 0) {
                return string.Empty;
            }

            start += prefix.Length;

            int end = this.node.OuterXml.IndexOf("\"", start);

            return text.Substring(start, end - start);
        }

        public string Version {
            get {
                return GetAttributeValue("sparkle:version=\"", this.node.OuterXml);
            }
        }
        public string Signature {
            get {
                return GetAttributeValue("sparkle:dsaSignature=\"", this.node.OuterXml);
            }
        }
        public string Url {
            get {
                return GetAttributeValue("url=\"", this.node.OuterXml);
            }
        }
        public string Length {
            get {
                return GetAttributeValue("length=\"", this.node.OuterXml);
            }
        }
        public string Type {
            get {
                return GetAttributeValue("sparkle:type=\"", this.node.OuterXml);
            }
        }
        public string Tag {
            get {
                return GetAttributeValue("sparkle:tag=\"", this.node.OuterXml);
            }
        }
        public string Key {
            get {
                return GetAttributeValue("key=\"", this.node.OuterXml);
            }
        }
    }
}
