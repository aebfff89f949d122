/*
 * Finds or creates the Filters element under the document root and hands out ReportFilter wrappers
 * looked up by their Name attribute. Looking up an unknown name appends a new Filter element, so
 * even a read through the indexer can change the document.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace Allador.Util
{
    public class ReportFilters
    {
        internal readonly XmlDocument doc;
        internal readonly XmlNode filtersNode;

        public ReportFilters( XmlDocument doc )
        {
            this.doc = doc;
            this.filtersNode = doc.SelectSingleNode( "/ReportData/Filters" );
            // The absolute path matches only a root named ReportData. If the root has another name
            // or no Filters child, a new Filters element is appended to the root.
            if ( filtersNode == null )
            {
                filtersNode = doc.CreateElement( "Filters" );
                doc.DocumentElement.AppendChild( filtersNode );
            }
        }

        public ReportFilter this[ string filterName ]
        {
            get
            {
                // Only direct Filter children are searched, and the first one with a matching name
                // is used.
                XmlNode node = filtersNode.SelectSingleNode( String.Format( "Filter[@Name='{0}']", filterName ) );
                if ( node == null )
                {
                    node = doc.CreateElement( "Filter" );
                    filtersNode.AppendChild( node );
                    ReportXml.SetAttribute( node, "Name", filterName );
                }
                return new ReportFilter( node );
            }
        }
    }
}
