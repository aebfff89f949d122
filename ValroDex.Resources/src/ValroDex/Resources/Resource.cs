namespace ValroDex.Resources
{
	#region Imports

	using System;
	using System.Collections;
	using System.IO;
	using System.Xml;
	using ValroDex.Interop;

	#endregion

	/// <summary>
	/// Represents a resource that can be viewed.
	/// </summary>
	/// <list type="bullet">
	/// <item>
	/// <description>A simulation, for example, is a type of resource.</description>
	/// </item>
	/// </list>
	public class Resource : InfiniteMarshalByRef
	{
		internal string m_resourceType;
		internal string m_resourceSubType;
		internal Guid m_resourceId;
		internal string m_resourceFilename;
		internal ArrayList m_namespaces = new ArrayList();
		internal bool m_correctAnswerSupported = true;
		internal LinkedFiles m_linkedFiles = new LinkedFiles();

		#region Members

		internal XmlDocument m_xml = new XmlDocument();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Resource"/> class. 
		/// </summary>
		public Resource()
		{
			m_xml.XmlResolver = null;
			m_xml.LoadXml("<resource />");
			m_resourceId = Guid.NewGuid();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Resource"/> class. 
		/// </summary>
		/// <param name="resourceXml">
		/// Configuration that should initialize the state of the resource.
		/// </param>
		public Resource(string resourceXml)
		{
			m_xml.XmlResolver = null;
			m_xml.LoadXml(resourceXml);

			// Initialize the resource
			this.LoadXml(m_xml);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the resource type.
		/// </summary>
		public string ResourceType
		{
			get
			{
				return m_resourceType;
			}
			set
			{
				m_resourceType = value;
			}
		}

		/// <summary>
		/// Gets or sets the resource sub-type.
		/// </summary>
		public string ResourceSubType
		{
			get
			{
				return m_resourceSubType;
			}
			set
			{
				m_resourceSubType = value;
			}
		}

		/// <summary>
		/// Gets or sets the resource ID.
		/// </summary>
		public Guid ResourceId
		{
			get
			{
				return m_resourceId;
			}
			set
			{
				m_resourceId = value;
			}
		}

		/// <summary>
		/// Gets or sets the file path to the resource.
		/// </summary>
		public string ResourceFilename
		{
			get
			{
				return m_resourceFilename;
			}
			set
			{
				m_resourceFilename = value;
			}
		}

		/// <summary>
		/// Gets the namespaces required for XML lookups.
		/// </summary>
		public ArrayList Namespaces
		{
			get
			{
				return m_namespaces;
			}
		}

		/// <summary>
		/// Gets or sets whether the resource supports the concept of a correct answer.
		/// </summary>
		public bool CorrectAnswerSupported
		{
			get
			{
				return m_correctAnswerSupported;
			}
			set
			{
				m_correctAnswerSupported = value;
			}
		}

		/// <summary>
		/// Gets the list of files associated with the resource.
		/// </summary>
		public LinkedFiles LinkedFiles
		{
			get
			{
				return m_linkedFiles;
			}
		}


		#endregion

		public static string ExtractResourceType( string resourceXml )
		{
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml( resourceXml );
			return xml.DocumentElement.Attributes[ "type" ].Value;
		}
		public static string ExtractResourceSubType( string resourceXml )
		{
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml( resourceXml );
			return xml.DocumentElement.Attributes[ "subtype" ].Value;
		}

		#region Methods


		/// <summary>
		/// Serializes the resource into an XML string.
		/// </summary>
		/// <returns>An XML string that represents the resource.</returns>
		public override string ToString()
		{
			return this.GenerateXml();
		}

		/// <summary>
		/// Prepares the resource for prepublication package generation.
		/// </summary>
		/// <param name="context">The <see cref="Context"/> used while building the package.</param>
		public virtual void Prepare(Context context)
		{
			for (int i = 0; i < this.LinkedFiles.Count; i++)
				this.LinkedFiles.ResetFile(context, i, false);
		}

		/// <summary>
		/// Finalizes the resource after prepublication package generation.
		/// </summary>
		public virtual void UnPrepare()
		{
			// Don't destroy folders that now contain the original source files!  They get moved into our package!
			ArrayList dirs = new ArrayList(); // so we don't double-add directories that then give an exception when we double-remove them

			foreach (LinkedFile lf in this.LinkedFiles)
			{
				if (lf.TargetFilename.Length > 0)
				{
					int slashCount = 0;
					foreach (char c in lf.SourceFilename)
						if (c == '\\')
							slashCount++;

					string dirPath = System.IO.Path.GetDirectoryName(lf.TargetFilename);
					for (int i = 1; i <= slashCount; i++) // i = 1 because the last scan for slashes will get a filename with no slash, not the folder from which it came
						dirPath = System.IO.Path.GetDirectoryName(dirPath);
					if (dirs.IndexOf(dirPath) == -1)
						dirs.Add(dirPath);
				}
				lf.SetTargetFilename(string.Empty);
			}
			foreach (object o in dirs)
				try
				{
					string dirPath = (string)o;
					if (System.IO.Directory.Exists(dirPath))
						System.IO.Directory.Delete(dirPath, true);
				}
				catch
				{
					// still don't crash if the folder is in use
				}
		}

		/// <summary>
		/// Resets the resource to its initial unviewed state.
		/// </summary>
		/// <param name="context">The <see cref="Context"/> that applies to the resource after reset.</param>
		public virtual void Reset( Context context )
		{
			for (int i = 0; i < this.LinkedFiles.Count; i++)
				this.LinkedFiles.ResetFile( context, i );
		}

		/// <summary>
		/// Loads the specified XML document.
		/// </summary>
		protected virtual void LoadXml(XmlDocument xml)
		{
			// Resource Id
			if (xml.DocumentElement.Attributes[ "guid" ] != null)
				m_resourceId = new Guid( xml.DocumentElement.Attributes[ "guid" ].Value );
			else
				m_resourceId = Guid.Empty;

			// Resource Type
			m_resourceType = xml.DocumentElement.Attributes[ "type" ] != null ?
				xml.DocumentElement.Attributes[ "type" ].Value :
				string.Empty;

			// Resource Sub-Type
			m_resourceSubType = xml.DocumentElement.Attributes[ "subtype" ] != null ?
				xml.DocumentElement.Attributes[ "subtype" ].Value :
				string.Empty;

			// filename
			if ( xml.DocumentElement.HasAttribute( "filename" ) )
				m_resourceFilename = xml.DocumentElement.Attributes[ "filename" ].Value;

			// correctAnswerSupported
			if ( xml.DocumentElement.HasAttribute( "correctAnswerSupported" ) )
				m_correctAnswerSupported = Convert.ToBoolean( xml.DocumentElement.Attributes[ "correctAnswerSupported" ].Value );

			// Namespaces
			this.Namespaces.Clear();
			if (xml.DocumentElement.Attributes["namespaces"] != null)
			{
				string namespaces = xml.DocumentElement.Attributes["namespaces"].Value;
				foreach (string ns in namespaces.Split(';'))
					if (ns != string.Empty)
						this.Namespaces.Add(ns);
			}

			// LinkedFiles
			m_linkedFiles.Clear();

			foreach (XmlNode node in xml.DocumentElement.ChildNodes)
			{
				// Linked files
				if (string.Compare(node.Name, "linkedFiles", true) == 0)
				{
					XmlElement linkedFilesElement = (XmlElement)node;

					foreach (XmlNode lfNode in linkedFilesElement.ChildNodes)
						if (string.Compare(lfNode.Name, "LinkedFile", true) == 0)
							m_linkedFiles.Add(lfNode.Attributes["sourcefile"].Value, lfNode.Attributes["targetfile"].Value);
				}
			}
		}

		/// <summary>
		/// Rebuilds the specified XML document.
		/// </summary>
		protected virtual void BuildXml(XmlDocument xml)
		{
			XmlElement resourceElement = xml.DocumentElement;

			// guid
			resourceElement.SetAttribute("guid", this.ResourceId.ToString());

			// type
			resourceElement.SetAttribute("type", this.ResourceType);

			// subtype
			resourceElement.SetAttribute("subtype", this.ResourceSubType);

			// filename
			resourceElement.SetAttribute("filename", this.ResourceFilename);

			// correctAnswerSupported
			resourceElement.SetAttribute( "correctAnswerSupported", this.CorrectAnswerSupported.ToString() );

			// namespaces
			string namespaces = "";
			foreach (string ns in this.Namespaces)
				namespaces += ns + ";";
			namespaces = namespaces.TrimEnd(';');
			resourceElement.SetAttribute("namespaces", namespaces);

			// linked files
			XmlElement linkedFilesElement = null;

			foreach (XmlNode linkedFilesNode in xml.DocumentElement.ChildNodes)
			{
				if (string.Compare(linkedFilesNode.Name, "linkedFiles", true) == 0)
				{
					linkedFilesElement = (XmlElement)linkedFilesNode;
					linkedFilesElement.RemoveAll();

					break;
				}
			}

			if (linkedFilesElement == null)
			{
				linkedFilesElement = xml.CreateElement("linkedFiles");
				resourceElement.AppendChild(linkedFilesElement);
			}

			foreach (LinkedFile lf in m_linkedFiles)
			{
				XmlElement lfElement = xml.CreateElement("LinkedFile");
				linkedFilesElement.AppendChild(lfElement);
				lfElement.SetAttribute("sourcefile", lf.SourceFilename);
				lfElement.SetAttribute("targetfile", lf.TargetFilename);
			}
		}

		/// <summary>
		/// Gets an XML string representing the state of the resource.
		/// </summary>
		public string GenerateXml()
		{
			this.BuildXml(m_xml);
			return m_xml.OuterXml;
		}

		#endregion
	}
}
