using System.Xml;
using System.Collections;

namespace ValroDex.Resources
{
	/// <summary>
	/// Summary description for ExternalViewers.
	/// </summary>
	public class ExternalViewers
	{
		/// <summary>
		/// Keyed by interface, type and subtype joined by a separator. A later duplicate entry
		/// replaces the earlier one.
		/// </summary>
		internal Hashtable exViewers = new Hashtable();

		/// <summary>
		/// Creates a new ExternalViewers
		/// </summary>
		public ExternalViewers(string externalViewersXml)
		{
			this.Init(externalViewersXml);
		}

		public ExternalViewers(XmlNode xmlNode)
		{
			this.Init(xmlNode);
		}
		
		private void Init(string externalViewersXml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(externalViewersXml);
			
			this.Init(doc.DocumentElement);
		}
		
		private void Init(XmlNode xmlNode)
		{
			foreach(XmlNode n in xmlNode.ChildNodes)
			{
				// Case-sensitive name match. Other child nodes are ignored.
				if(string.Compare(n.Name, StringTable.Get(18)) == 0)
				{
					// All four attributes are required. A missing one throws when .Value is read.
					string resourceType = n.Attributes[StringTable.Get(19)].Value;
					string resourceSubType = n.Attributes[StringTable.Get(20)].Value;
					string desiredInterface = n.Attributes[StringTable.Get(21)].Value;
					string exeName = n.Attributes[StringTable.Get(22)].Value;
					string parameters = string.Empty;
                    // Parameters are optional and default to empty.
                    if (n.NodeType == XmlNodeType.Element && ((XmlElement)n).HasAttribute(StringTable.Get(23)))
						parameters = n.Attributes[StringTable.Get(23)].Value;
					exViewers[desiredInterface+StringTable.Get(24)+resourceType+StringTable.Get(24)+resourceSubType] = new ExternalViewer(exeName, parameters);
				}
			}
		}

		/// <summary>
		/// Finds exe and parameters associated with desiredInterface and resource type and resource subtype matches.
		/// </summary>
		/// <param name="desiredInterface">Document, Sim or Video.</param>
		/// <param name="resourceType">resource type name: Classroom, Question, MainSim, Phase, TeacherDemo.</param>
		/// <param name="resourceSubType">resource type name: Classroom, Mc, FillInBlank, Simulator, WorkText, InitCondition.</param>
		/// <returns>External viewer, specific to resource type, or when no match is found, a specific file extention, or when no 
		/// match is found, a default viewer.</returns>
		/// <remarks>
		/// Order of precedence:
		/// <list type="number">
		///		<item>
		///		<term>Match interface, type and subtype.</term>
		///		<description>{interface}:{type}:{subtype}</description>
		///		</item>
		///		<item>
		///		<term>Match interface, and filename extension (of exe name)</term>
		///		<description>{interface}:.{fileExtension}</description>
		///		</item>
		///		<item>
		///		<term>Match interace</term>
		///		<description>{interface}:</description>
		///		</item>
		///	</list>
		/// </remarks>
		public ExternalViewer FindExternalViewer(string desiredInterface, string resourceType, string resourceSubType)
		{
			ExternalViewer extViewer = (ExternalViewer)exViewers[desiredInterface+StringTable.Get(24)+resourceType+StringTable.Get(24)+resourceSubType];
			if(extViewer == null)
				extViewer = (ExternalViewer)exViewers[desiredInterface+StringTable.Get(24)+resourceType+StringTable.Get(25)];
			if(extViewer == null)
				extViewer = (ExternalViewer)exViewers[desiredInterface+StringTable.Get(26)];
			return extViewer;
		}
	}
}
