/*
 * Converts between XmlDocument and string. XmlToString saves the document to a memory stream and
 * reads it back as text, and StringToXml parses text with LoadXml, which throws on malformed
 * input.
 */
using System.Xml;
using System.IO;

namespace GlobalCommon
{
    public static class XmlUtil
    {
        public static string XmlToString(XmlDocument doc)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                doc.Save(stream);
                // Rewinding after Save is needed; otherwise ReadToEnd starts at the end and
                // returns an empty string.
                stream.Position = 0;

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        public static XmlDocument StringToXml(string xmlText)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlText);
            return doc;
        }
    }
}
