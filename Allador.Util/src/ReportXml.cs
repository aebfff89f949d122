/*
 * Loads a report definition into one XmlDocument, either parsed from text or supplied by the
 * caller. Filters, columns, group columns and the root attributes are all exposed as live views
 * over that same document, so edits through any of them appear in Xml. SetAttribute is the shared
 * helper the view classes use to create or overwrite an attribute on a node.
 */
using System.Xml;
using System.Xml.XPath;
using GlobalCommon;

namespace Allador.Util
{
    public class ReportXml
    {
        internal readonly XmlDocument doc;
        internal ReportFilters filters;
        internal ReportColumns columns;
        internal ReportColumns groupColumns;

        public ReportXml( string docXml )
        {
            doc = new XmlDocument();
            doc.LoadXml( docXml );

            // Init has to run after doc is assigned, because each view reads the document when it
            // is built. ReportFilters may also append a Filters element, so a freshly loaded
            // document can change before any explicit edit.
            Init();
        }

        public ReportXml( XmlDocument doc )
        {
            this.doc = doc;

            Init();
        }

        private void Init()
        {
            filters = new ReportFilters( doc );
            columns = new ReportColumns( doc, false );
            groupColumns = new ReportColumns( doc, true );
        }

        /// <summary>
        /// The document as text, with every change made through this object.
        /// </summary>
        public string Xml
        {
            get
            {
                return doc.OuterXml;
            }
        }

        public string DataSource
        {
            get
            {
                // A missing DataSource attribute reads as an empty string.
                return doc.DocumentElement.GetAttribute( "DataSource" ) ?? "";
            }
            set
            {
                SetAttribute( doc.DocumentElement, "DataSource", value );
            }
        }

        public ReportFilters Filters
        {
            get
            {
                return filters;
            }
        }

        public ReportColumns Columns
        {
            get
            {
                return columns;
            }
        }

        public ReportColumns GroupColumns
        {
            get
            {
                return groupColumns;
            }
        }

        public string Grouping
        {
            get
            {
                // A missing Grouping attribute reads as an empty string.
                return doc.DocumentElement.GetAttribute( "Grouping" ) ?? "";
            }
            set
            {
                SetAttribute( doc.DocumentElement, "Grouping", value );
            }
        }

        /// <summary>
        /// Creates the attribute through the node's OwnerDocument if it is absent, otherwise
        /// overwrites its value in place, so the attribute keeps its position.
        /// </summary>
        internal static void SetAttribute( XmlNode node, string name, string value )
        {
            XmlAttribute attrib = node.Attributes[name];
            if ( attrib == null )
            {
                attrib = node.OwnerDocument.CreateAttribute( name );
                node.Attributes.Append( attrib );
            }
            attrib.Value = value;
        }
    }
}
