using System;
using System.Xml;

namespace GlobalCommon
{
    /// <summary>
    /// Progress is a collection of accomplishment throughout the day for outlines and folders 
    /// in the outline app.  The server will regularly update the progress for users as they
    /// accomplish tasks.  This allows us to do a local-reporting on the server later.
    /// 
    /// The seconds-in-resources are used to keep track of how much time has actually been
    /// spent on things.
    /// </summary>
    public class ProgressXml
    {
        private  readonly XmlDocument _doc;
        public ProgressOutlines Outlines { get; private set; }

        /// <summary>
        /// Used to create an empty progress for users.  
        /// </summary>
        public ProgressXml()
        {
            _doc = new XmlDocument();
            // Starts from an empty progress root, so Outlines.Count is 0.
            _doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><progress></progress>");
            Outlines = new ProgressOutlines(_doc.DocumentElement);
        }
        
        /// <summary>
        /// Used to open a progress file from an XML document.
        /// </summary>
        /// <param name="doc"></param>
        public ProgressXml(XmlDocument doc)
        {
            _doc = doc;
            // The document's root element is used as-is. Its children are expected to be outline
            // elements.
            Outlines = new ProgressOutlines(_doc.DocumentElement);
        }
        
        /// <summary>
        /// The xml representation of the progress data if you need to save it directly
        /// </summary>
        public XmlDocument XmlDocument => _doc;

        /// <summary>
        /// The total number of seconds in resources
        /// </summary>
        public int SecondsInResources
        {
            get
            {
                int ss = 0;
                // Each outline's total reads five resource types. Reading a type that is missing
                // adds an element for it, so computing this total changes the document.
                for (int i = 0; i < Outlines.Count; i++)
                    ss += Outlines[i].SecondsInResources;
                return ss;
            }
        }
    }

    /// <summary>
    /// A weekly amount of progress per outline in this outline app.
    /// </summary>
    public class ProgressOutlines
    {
        private readonly XmlNode _root;
        public ProgressOutlines(XmlNode root)
        {
            _root = root;
        }

        /// <summary>
        /// Get the progress by index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ProgressOutline this[int index]
        {
            get
            {
                // The list is rebuilt from the XML on each call, and a new wrapper is returned
                // rather than a cached one.
                XmlNode outlineNode = _root.SelectNodes("outline")[index];
                return new ProgressOutline(outlineNode);
            }
        }

        /// <summary>
        /// Get the progress for an outline file, adding it if it doesn't exist yet.
        /// </summary>
        /// <param name="outlineFile"></param>
        /// <returns></returns>
        public ProgressOutline this[string outlineFile]
        {
            get
            {
                XmlNode outlineNode = null;
                // A linear scan with an exact, case-sensitive match on the outlineFile attribute.
                foreach (XmlNode node in _root.SelectNodes("outline"))
                {
                    if (node.Attributes?["outlineFile"]?.Value == outlineFile)
                    {
                        outlineNode = node;
                        break;
                    }
                }
                // Looking up an unknown file name appends a new outline element. A read can
                // therefore grow the document.
                return outlineNode != null ? new ProgressOutline(outlineNode) : AddOutline(outlineFile);
            }
        }

        /// <summary>
        /// For debugging or for enumeration of current progress.
        /// </summary>
        public int Count => _root.SelectNodes("outline").Count;

        private ProgressOutline AddOutline(string outlineFile)
        {
            // New elements belong to the root's document, which is required before AppendChild can
            // attach them.
            XmlNode outlineNode = _root.OwnerDocument.CreateElement("outline");
            XmlAttribute outlineAttr = _root.OwnerDocument.CreateAttribute("outlineFile");
            outlineAttr.Value = outlineFile;
            outlineNode.Attributes.Append(outlineAttr);
            _root.AppendChild(outlineNode);
            return new ProgressOutline(outlineNode);
        }
    }

    /// <summary>
    /// Progress on a single file in the outline app
    /// </summary>
    public class ProgressOutline
    {
        private readonly XmlNode _node;
        /// <summary>
        /// Construct from an XML node.
        /// </summary>
        /// <param name="node"></param>
        public ProgressOutline(XmlNode node)
        {
            _node = node;
            // The resources live directly under the outline element, not inside a wrapper node.
            Resources = new ProgressResources(_node);
        }

        /// <summary>
        /// Accessor for the outlineFile attribute.
        /// </summary>
        public string OutlineFile => _node.Attributes["outlineFile"].Value;

        /// <summary>
        /// Accessor for the resources node.
        /// </summary>
        public ProgressResources Resources { get; private set; }

        /// <summary>
        /// Get the total time in seconds for the weekly amount of resources in this 
        /// outline.
        /// </summary>
        public int SecondsInResources
        {
            get
            {
                int ss = 0;
                // Only the types S, E, V, D and T are counted. A resource element with any other
                // type is ignored. Each read creates the element if it is missing.
                ss += Resources['S'].SecondsInResource;
                ss += Resources['E'].SecondsInResource;
                ss += Resources['V'].SecondsInResource;
                ss += Resources['D'].SecondsInResource;
                ss += Resources['T'].SecondsInResource;
                return ss;
            }
        }

        /// <summary>
        /// A null on either side is ignored, and the result is null only when both are null.
        /// </summary>
        private static DateTime? MinDateTime(DateTime? dt1, DateTime? dt2)
        {
            if (dt1 != null && dt2 != null)
                return dt1 < dt2 ? dt1 : dt2;
            else if (dt1 != null)
                return dt1;
            else
                return dt2;
        }

        private static DateTime? MaxDateTime(DateTime? dt1, DateTime? dt2)
        {
            if (dt1 != null && dt2 != null)
                return dt1 > dt2 ? dt1 : dt2;
            else if (dt1 != null)
                return dt1;
            else
                return dt2;
        }

        /// <summary>
        /// Return the minimum resource date-time in this outline for report
        /// generation.  The outline starts from this time.
        /// </summary>
        public DateTime? MinResourceDateTime
        {
            get
            {
                // Folds the five resource types. Any type without a stored time contributes
                // nothing.
                DateTime? dt = Resources['S'].MinResourceDateTime;
                dt = MinDateTime(dt, Resources['E'].MinResourceDateTime);
                dt = MinDateTime(dt, Resources['V'].MinResourceDateTime);
                dt = MinDateTime(dt, Resources['D'].MinResourceDateTime);
                dt = MinDateTime(dt, Resources['T'].MinResourceDateTime);
                return dt;
            }

        }

        /// <summary>
        /// Return the maximum resource date-time in this outline for report
        /// generation.
        /// </summary>
        public DateTime? MaxResourceDateTime
        {
            get
            {
                DateTime? dt = Resources['S'].MaxResourceDateTime;
                dt = MaxDateTime(dt, Resources['E'].MaxResourceDateTime);
                dt = MaxDateTime(dt, Resources['V'].MaxResourceDateTime);
                dt = MaxDateTime(dt, Resources['D'].MaxResourceDateTime);
                dt = MaxDateTime(dt, Resources['T'].MaxResourceDateTime);
                return dt;
            }
        }
    }

    /// <summary>
    /// This class is used to access the particular resources in this progress table.
    /// </summary>
    public class ProgressResources
    {
        private readonly XmlNode _node;
        /// <summary>
        /// Initialize from an xml node
        /// </summary>
        /// <param name="node"></param>
        public ProgressResources(XmlNode node)
        {
            _node = node;
        }

        /// <summary>
        /// Get the resource element with a given resourceType.  Creates a new one
        /// if the element doesn't already exist.
        /// 
        /// If this node already exists in the XmlDocument, it may not have some child
        /// nodes.  Metadata will be empty.
        /// </summary>
        /// <param name="resourceType"></param>
        /// <returns></returns>
        public ProgressResource this[char resourceType]
        {
            get
            {
                // Finds a resource by its one-character type. The lookup returns the first match
                // if there are duplicates.
                XmlNode resourceNode = _node.SelectSingleNode(string.Format("resource[@resourceType='{0}']", resourceType));
                // A missing resource is created with only its type attribute. Every counter on it
                // then reads as 0, and each date reads as null.
                if (resourceNode == null)
                {
                    // the resource node doesn't exist, so create it
                    resourceNode = _node.OwnerDocument.CreateElement("resource");
                    XmlAttribute resourceTypeAttr = _node.OwnerDocument.CreateAttribute("resourceType");
                    resourceTypeAttr.Value = resourceType.ToString();
                    resourceNode.Attributes.Append(resourceTypeAttr);
                    
                    _node.AppendChild(resourceNode);
                }

                // A new wrapper is returned over the same node, so writes through it change the
                // shared document.
                return new ProgressResource(resourceNode);
            }
        }
    }

    /// <summary>
    /// A progress for a single resource.  Contains the meta data for the resource.
    /// </summary>
    public class ProgressResource
    {
        private readonly XmlNode _node;
        /// <summary>
        /// Initialize a resource from an xml node
        /// </summary>
        /// <param name="node"></param>
        public ProgressResource(XmlNode node)
        {
            _node = node;
            
        }

        // get an int value from an attribute or return 0 if that fails; used to get attribute from xml node
        private int GetIntValue(string valName)
        {
            XmlAttribute attr = _node.Attributes[valName];
            // A missing attribute reads as 0. A non-numeric value throws from Convert.
            return attr != null ? Convert.ToInt32(attr.Value) : 0;
        }

        // get a string value from an attribute or return "" if that fails; used to get attribute from xml node
        private string GetStringValue(string valName)
        {
            XmlAttribute attr = _node.Attributes[valName];
            return attr != null ? attr.Value : "";
        }

        // set a value as an attribute in an xml node.
        private void SetValue(string valName, object value)
        {
            XmlAttribute attr = _node.Attributes[valName];
            if (attr == null)
            {
                attr = _node.OwnerDocument.CreateAttribute(valName);
                _node.Attributes.Append(attr);
            }
            // Values are stored with ToString, so ints round-trip through GetIntValue.
            attr.Value = value.ToString();
        }

        /// <summary>
        /// resource-date-time meta data routines.
        /// This allows an updater to see which resources we've already attempted.  Having this information
        /// allows the updater to only ask for new information from the assembly room allowing reports to
        /// be automatically generated for automatic e-mails.
        /// </summary>
        public DateTime? MinResourceDateTime
        {
            get
            {
                string val = GetStringValue("minResourceDateTime");
                // An empty or missing attribute means no time has been recorded. It yields null
                // rather than TimeStamp.Min.
                return (val.Length > 0 ? (DateTime?)GlobalCommon.TimeStamp.Decode(val) : null);
            }

            // Assigning null throws InvalidOperationException because of the cast. A value cannot
            // be cleared back to null.
            set { SetValue("minResourceDateTime", GlobalCommon.TimeStamp.Encode((DateTime)value)); }
        }

        /// <summary>
        /// resource-date-time meta data routines.
        /// This allows an updater to see which resources we've already attempted.  Having this information
        /// allows the updater to only ask for new information from the assembly room allowing reports to
        /// be automatically generated for automatic e-mails.
        /// </summary>
        public DateTime? MaxResourceDateTime
        {
            get
            {
                string val = GetStringValue("maxResourceDateTime");
                return (val.Length > 0 ? (DateTime?)GlobalCommon.TimeStamp.Decode(val) : null);
            }

            set { SetValue("maxResourceDateTime", GlobalCommon.TimeStamp.Encode((DateTime)value)); }
        }

        /// <summary>
        /// Access the seconds-in-resource for this outline/resource combination.
        /// </summary>
        public int SecondsInResource
        {
            // Missing reads as 0, so the totals above work on fresh resource elements.
            get{ return GetIntValue("secondsInResource"); }
            set{ SetValue("secondsInResource", value); }
        }

        /// <summary>
        /// The number of resources that have failed with this outline+resource combination.
        /// Resources fail if they don't at least match a previous value.  Resources may fail if
        /// users change the trigger time for resources, another possible reason to allow this updater
        /// app to be able to switch to the server version of the resource lesson.
        /// </summary>
        public int ResourcesFailed
        {
            get { return GetIntValue("resourcesFailed"); }
            set { SetValue("resourcesFailed", value); }
        }

        /// <summary>
        /// The number of resources which were scored better than previous attempts.
        /// </summary>
        public int ResourcesImproved
        {
            get { return GetIntValue("resourcesImproved"); }
            set { SetValue("resourcesImproved", value); }

        }

        /// <summary>
        /// The number of resources which passed the previous attempt, but still werent
        /// better than a previous attempt.
        /// </summary>
        public int ResourcesPassed
        {
            get { return GetIntValue("resourcesPassed"); }
            set { SetValue("resourcesPassed", value); }

        }

        /// <summary>
        /// The number of resources that were attempted by the updater app.
        /// </summary>
        public int ResourcesAttempted
        {
            get { return GetIntValue("resourcesAttempted"); }
            set { SetValue("resourcesAttempted", value); }
        }
    }
}
