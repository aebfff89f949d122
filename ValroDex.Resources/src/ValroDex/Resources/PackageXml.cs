using System.Xml;

namespace ValroDex.Resources
{
	/// <summary>
	/// Summary description for PackageXml.
	/// </summary>
	public class PackageXml
	{
		internal string css;
		internal ExternalViewers extViewers;
        internal string xap;

		/// <summary>
		/// Create a new PackageXml.
		/// </summary>
		/// <param name="filename">package.xml to load</param>
		public PackageXml(string filename)
		{		
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);

            // The XAP attribute is optional and stays null when absent.
            if (doc.DocumentElement.Attributes[StringTable.Get(27)] != null)
                XAP = doc.DocumentElement.Attributes[StringTable.Get(27)].Value;
            
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
			{
				if(string.Compare(n.Name, StringTable.Get(28))==0)
				{
					foreach(XmlNode sc in n.ChildNodes)
					{
						// When several matching nodes exist, the last one wins. A missing
						// attribute throws.
						if(string.Compare(sc.Name, StringTable.Get(29))==0)
							this.css = sc.Attributes[StringTable.Get(30)].Value;
					}
				}
				else if(string.Compare(n.Name, StringTable.Get(31))==0)
				{
					// When several viewer sections exist, the last one replaces the others. With
					// none, ExternalViewers stays null.
					this.extViewers = new ExternalViewers(n);
				}
			}
		}

        public string XAP { get { return this.xap; } private set { this.xap = value; } }

		/// <summary>
		/// Gets the user defined css stylesheet for the report.
		/// </summary>
		public string ReportCss
		{
			get{ return this.css;}
		}

		/// <summary>
		/// Gets the list of external viewers
		/// </summary>
		public ExternalViewers ExternalViewers
		{
			get{ return this.extViewers;}
		}
	}
}
