/*
 * Reads an element's text value. It prefers a CDATA child, then a "value" attribute, and otherwise
 * returns an empty string. An element with only a "url" attribute makes the call throw, and so
 * does every call to GetElementBinaryValue.
 */
using System;
using System.Xml;

namespace GlobalCommon.Text
{
    public class Xml
    {
        private Xml() { }

        public static string GetElementTextValue(XmlElement element)
        {
            XmlNode cdataNode = null;
            // The loop does not stop at the first match, so with several CDATA children the last
            // one wins.
            foreach (XmlNode childNode in element.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.CDATA)
                    cdataNode = childNode;
            }

            if (cdataNode != null)
                return cdataNode.Value;

            if (element.HasAttribute("value"))
                return element.Attributes["value"].Value;

            if (element.HasAttribute("url"))
            {
                throw new Exception("Code has not been written for de-referencing url values");
            }

            return string.Empty;
        }
        public static byte[] GetElementBinaryValue(XmlElement element)
        {
            throw new Exception("Code has not been written for extracting binary values");
        }
    }
}
