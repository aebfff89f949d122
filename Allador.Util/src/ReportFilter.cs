/*
 * Wraps one Filter element of a report document. Its Enabled and Value properties read and write
 * attributes on the shared node, so each change lands in the owning XmlDocument at once.
 */
using System;
using System.Xml;
using System.Xml.XPath;

#pragma warning disable 0436

namespace Allador.Util
{
    public class ReportFilter
    {
        internal readonly XmlNode node;

        public ReportFilter( XmlNode node )
        {
            this.node = node;
        }

        public bool Enabled
        {
            get
            {
                XmlAttribute attrib = node.Attributes["Enabled"];
                // A missing attribute reads as false. Otherwise Convert.ToBoolean accepts only
                // "True" or "False" in any case, and other text throws FormatException.
                return attrib != null ? Convert.ToBoolean( attrib.Value ) : false;
            }
            set
            {
                ReportXml.SetAttribute( node, "Enabled", value.ToString() );
            }
        }

        public string Value
        {
            get
            {
                XmlAttribute attrib = node.Attributes["Value"];
                // A missing Value attribute reads as an empty string, never null.
                return attrib != null ? attrib.Value : "";
            }
            set
            {
                 ReportXml.SetAttribute( node, "Value", value );
            }
        }
    }
}
