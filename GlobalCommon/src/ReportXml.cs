using System;
using System.Collections.Generic;
using System.Xml;

namespace GlobalCommon
{
    /// <summary>
    /// Report objects are used to create custom reports from the server database.  Because
    /// no filtering is being done at this level values must be safe for the server.  The server
    /// database schema may change over time.
    /// </summary>
    public class ReportXml
    {
        private readonly XmlDocument _doc;
        private ReportFilters _filters;
        private ReportColumns _columns;
        private ReportColumns _groupColumns;

        /// <summary>
        /// Initialize from an xml string
        /// </summary>
        /// <param name="docXml"></param>
        public ReportXml(string docXml)
        {
            _doc = new XmlDocument();
            _doc.LoadXml(docXml);
            // Both constructors run Initialize, which adds missing filters, columns and
            // groupColumns elements. Loading a report can therefore change the document.
            Initialize();
        }

        /// <summary>
        /// Initialize from an xml doc
        /// </summary>
        /// <param name="doc"></param>
        public ReportXml(XmlDocument doc)
        {
            _doc = doc;
            Initialize();
        }

        // initialize class
        private void Initialize()
        {
            _filters = new ReportFilters(_doc);
            // Columns and group columns are separate containers under different tags, and each is
            // found by name.
            _columns = new ReportColumns(_doc, false);
            _groupColumns = new ReportColumns(_doc, true);
        }

        /// <summary>
        /// The datasource is the type of report.  Allows the server to define
        /// a custom SQL select/join statement to be run based upon the selection.
        /// The base statement will have a \"where\" clause added to it based upon
        /// the selected filters and items.
        /// </summary>
        public string DataSource
        {
            // GetAttribute returns an empty string, not null, when the attribute is missing, so a
            // missing DataSource reads as empty.
            get { return _doc.DocumentElement.GetAttribute("DataSource") ?? "None"; }
            set { SetAttribute(_doc.DocumentElement, "DataSource", value); }
        }

        /// <summary>
        /// The container of filters for this report.
        /// </summary>
        public ReportFilters Filters => _filters;

        /// <summary>
        /// The container of report columns for this report.
        /// </summary>
        public ReportColumns Columns => _columns;

        /// <summary>
        /// The container of report grouping columns for this report.
        /// </summary>
        public ReportColumns GroupColumns => _groupColumns;

        /// <summary>
        /// The current grouping in the report.  This is the order
        /// that the columns should appear in the report.
        /// </summary>
        public string Grouping
        {
            // As with DataSource, a missing Grouping attribute reads as an empty string.
            get { return _doc.DocumentElement.GetAttribute("Grouping") ?? "None"; }
            set { SetAttribute(_doc.DocumentElement, "Grouping", value); }
        }

        /// <summary>
        /// Set a particular xml attribute on a node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        internal static void SetAttribute(XmlNode node, string name, string value)
        {
            // Reuses an existing attribute or creates one owned by the node's document before
            // appending it.
            XmlAttribute attr = node.Attributes[name];
            if (attr == null)
            {
                attr = node.OwnerDocument.CreateAttribute(name);
                node.Attributes.Append(attr);
            }
            attr.Value = value;
        }
    }

    /// <summary>
    /// A container class for the filters on the server.
    /// </summary>
    public class ReportFilters
    {
        private readonly XmlDocument _doc;
        private readonly XmlNode _filtersNode;

        /// <summary>
        /// Construct from an xml doc.
        /// </summary>
        /// <param name="doc"></param>
        public ReportFilters(XmlDocument doc)
        {
            _doc = doc;
            // The "//" search matches a filters element anywhere in the document, not only under
            // the root. A new one is appended to the root.
            _filtersNode = _doc.SelectSingleNode("//filters");
            if (_filtersNode == null)
            {
                _filtersNode = _doc.CreateElement("filters");
                _doc.DocumentElement.AppendChild(_filtersNode);
            }
        }

        /// <summary>
        /// Get the filter for a give filterName
        /// </summary>
        /// <param name="filterName"></param>
        /// <returns></returns>
        public ReportFilter this[string filterName]
        {
            get
            {
                // Filters are matched by the exact filterName. Looking up an unknown name appends
                // a new filter, so reads can grow the document.
                XmlNode columnNode =
                    _filtersNode.SelectSingleNode(String.Format("filter[@filterName='{0}']", filterName));
                if (columnNode == null)
                {
                    columnNode = _doc.CreateElement("filter");
                    _filtersNode.AppendChild(columnNode);
                    ReportXml.SetAttribute(columnNode, "filterName", filterName);
                }
                return new ReportFilter(columnNode);
            }
        }
    }

    /// <summary>
    /// An access class for a given filter on the server.  Allows the values
    /// selected in the data to be converted to filter points in the server.
    /// </summary>
    public class ReportFilter
    {
        private readonly XmlNode _node;

        /// <summary>
        /// Initialize from an xml node.
        /// </summary>
        /// <param name="node"></param>
        public ReportFilter(XmlNode node)
        {
            _node = node;
        }

        /// <summary>
        /// Is this filter enabled or not?
        /// </summary>
        public bool Enabled
        {
            get
            {
                XmlAttribute attr = _node.Attributes["enabled"];
                // A missing attribute means disabled. The value is parsed by Convert.ToBoolean, so
                // only "True" or "False" in any case is accepted.
                return attr != null ? Convert.ToBoolean(attr.Value) : false;
            }
            set { ReportXml.SetAttribute(_node, "enabled", value.ToString()); }
        }

        /// <summary>
        /// The value of this filter.
        /// </summary>
        public string Value
        {
            get
            {
                XmlAttribute attr = _node.Attributes["value"];
                // A missing value reads as an empty string.
                return attr != null ? attr.Value : "";
            }
            set { ReportXml.SetAttribute(_node, "value", value); }
        }
    }

    /// <summary>
    /// A collection of columns in this report, and access to those columns.
    /// Creates column nodes if they don't currently exist.
    /// </summary>
    public class ReportColumns : IEnumerable<ReportColumn>
    {
        private readonly XmlDocument _doc;
        private readonly XmlNode _columnsNode;

        /// <summary>
        /// Initialize from an xml doc object
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="forGroups"></param>
        public ReportColumns(XmlDocument doc, bool forGroups)
        {
            _doc = doc;
            string tag = forGroups ? "groupColumns" : "columns";
            // The tag decides which container this is, and a missing one is created under the
            // root. Because the search uses "//", a nested element with the same tag could be
            // picked up instead.
            _columnsNode = _doc.SelectSingleNode("//" + tag);
            if (_columnsNode == null)
            {   // we need to add the "columns" node if it doesnt already exist.
                _columnsNode = _doc.CreateElement(tag);
                _doc.DocumentElement.AppendChild(_columnsNode);
            }
        }

        /// <summary>
        /// Get a single column in the selected columns
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public ReportColumn this[string columnName]
        {
            get
            {
                // Looking up an unknown column name appends a column element, so reading a column
                // adds it to the report.
                XmlNode columnNode =
                    _columnsNode.SelectSingleNode(String.Format("column[@columnName='{0}']", columnName));
                if (columnNode == null)
                {
                    columnNode = _doc.CreateElement("column");
                    _columnsNode.AppendChild(columnNode);
                    ReportXml.SetAttribute(columnNode, "columnName", columnName);
                }
                return new ReportColumn(columnNode);
            }
        }

        /// <summary>
        /// Enumerate the columns in this report by names
        /// </summary>
        /// <returns></returns>
        public IEnumerator<ReportColumn> GetEnumerator()
        {
            // Builds a snapshot list, so adding columns during enumeration does not affect the
            // enumeration in progress.
            List<ReportColumn> columnNames = new List<ReportColumn>();
            XmlNodeList nodes = _columnsNode.SelectNodes("column");
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                    columnNames.Add(new ReportColumn(node));
            }
            return columnNames.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A single column in the selected columns.  Provides access to variables for this column.
    /// Creates information when the column didn't already exist in the table.
    /// </summary>
    public class ReportColumn
    {
        private readonly XmlNode _node;

        /// <summary>
        /// Initialize from an xml node.
        /// </summary>
        /// <param name="node"></param>
        public ReportColumn(XmlNode node)
        {
            _node = node;
        }

        /// <summary>
        /// The name of the column
        /// </summary>
        public string Name
        {
            get
            {
                // Throws if the node lacks a columnName attribute. Columns created by the indexer
                // always have one.
                return _node.Attributes["columnName"].Value;
            }
        }

        /// <summary>
        /// Is this column currently visible in the report?
        /// </summary>
        public bool Visible
        {
            get
            {
                XmlAttribute attr = _node.Attributes["visible"];
                // A missing attribute means hidden. New columns start invisible until Visible is
                // set.
                return attr != null ? Convert.ToBoolean(attr.Value) : false;
            }
            set { ReportXml.SetAttribute(_node, "visible", value.ToString()); }
        }

        /// <summary>
        /// The priority of this column in the report, 0 is the lowest priority and
        /// indicates the first column.
        /// </summary>
        public int Priority
        {
            get
            {
                XmlAttribute attr = _node.Attributes["priority"];
                // A missing priority reads as 0, the same as the first column, so several new
                // columns can tie.
                return attr != null ? Convert.ToInt32(attr.Value) : 0;
            }
            set { ReportXml.SetAttribute(_node, "priority", value.ToString()); }
        }
    }
}
