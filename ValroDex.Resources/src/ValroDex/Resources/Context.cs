using System;
using System.Xml;
using System.IO;
using System.Collections;

namespace ValroDex.Resources
{
	/// <summary>
	/// Main context class for talking with the sim.
	/// This object should never be changed and is designed to be passed as an unchanging context.
	/// </summary>
	/// <remarks>
	/// This class is inherited from the InfiniteMarshalByRef class
	/// in order to allow objects of this type to be passed across various
	/// appdomain boundries without the receiving AppDomain destorying the
	/// object prior to the sending AppDomain.
	/// </remarks>
	public class Context : Interop.InfiniteMarshalByRef
	{		
		internal const string useInitialConditionsKey         = "useInitialConditions";
		internal const string suppressTempPathCleanupKey      = "suppressTempPathCleanup";
		
		#region Private Members
		
		internal Guid id;
		internal string version = String.Empty;

		internal string rootPath;
		internal string cdPath;
		internal string packagePath;
		
		/// <summary>
		/// Extra properties, stored as strings. The typed properties below use fixed keys in the
		/// same table.
		/// </summary>
		internal Hashtable ht = new Hashtable();
		
		#endregion
		
		#region Constructors
		/// <summary>
		/// Constructs a Context initialized from with.
		/// </summary>
		/// <param name="id">Guid</param>
		public Context(Guid id)
		{
			this.id = id;
		}
		
		/// <summary>
		/// Constructs a Context initialized from supplied contextXml.
		/// </summary>
		/// <param name="contextXml">Context object with all required information</param>
		public Context(string contextXml)
		{
			// Throws on malformed XML, and when the version or id attribute is missing or the id
			// is not a GUID.
			LoadXml(contextXml);
		}
		#endregion
		
		#region Overrides
		/// <summary>
		/// Returns a representation of a Context object as an XML string.
		/// </summary>
		/// <returns>A Xml representation of this object</returns>
		public override string ToString()
		{
			return BuildXml();
		}
		#endregion
		
		#region Public Properties
		/// <summary>
		/// Gets/Sets the Local version
		/// </summary>
		public string Version 
		{ 
			get { return version; }
			set { version = value; }
		}

		/// <summary>
		/// Gets the guid
		/// </summary>
		public Guid Id { get { return id; } }

		/// <summary>
		/// Gets/Sets the path to the root
		/// </summary>
		public string RootPath 
		{ 
			get { return rootPath; }
			set { rootPath = value; }
		}
		
		/// <summary>
		/// Gets/Sets the path to the CD
		/// </summary>
		public string CDPath
		{ 
			get { return cdPath; }
			set { cdPath = value; }
		}
		
		/// <summary>
		/// Gets/Sets the path to the package
		/// </summary>
		public string PackagePath 
		{ 
			get { return packagePath; }
			set { packagePath = value; }
		}
		
		/// <summary>
		/// Gets the host path for the restore programs from the package restore programs path.
		/// </summary>
		/// <remarks>This method is only used when Context is running within a host web application.</remarks>
		/// <param name="relativePath">The package's restore programs path</param>
		/// <returns>A restore programs path ready for the host.</returns>
		public string RestoreProgramsPath(string relativePath)
		{
			// first build a unix-style local path
			Uri uriPackagePath = new Uri(Path.Combine(this.PackagePath,StringTable.Get(0)));
			// resolve the restore programs path into it
			Uri uriRestoreProgramsPath = new Uri(uriPackagePath, relativePath);

			// transform back into native path
			return uriRestoreProgramsPath.LocalPath;
		}

		/// <summary>
		/// Gets/Sets whether initial conditions will be applied
		/// </summary>
		public bool UseInitialConditions
		{
			get
			{
				// A missing key defaults to true. A stored value that is not True or False makes
				// the getter throw FormatException.
				if( ht.ContainsKey(StringTable.Get(16)) )
					return Convert.ToBoolean(ht[StringTable.Get(16)]);
				else
					return true;
			}
			set
			{
				ht[StringTable.Get(16)] = value.ToString();
			}
		}

		/// <summary>
		/// Gets/Sets whether or not to supress temp path cleanup
		/// </summary>
		public bool SuppressTempPathCleanup
		{
			get
			{
				// A missing key defaults to false.
				if( ht.ContainsKey(StringTable.Get(17)) )
					return Convert.ToBoolean(ht[StringTable.Get(17)]);
				else
					return false;
			}
			set
			{
				ht[StringTable.Get(17)] = value.ToString();
			}
		}

		/// <summary>
		/// Gets a unique temporary path
		/// </summary>
		public string TempPath
		{
			get
			{

				// Depends only on Id, so two Contexts with the same Id share one temp folder.
				// LinkedFiles.ResetFile builds the same path.
				return Path.Combine(Path.GetTempPath(), Id.ToString()); 
			}
		}
		
		/// <summary>
		/// Gets/Sets a key's string value
		/// </summary>
		public string this[string index]
		{
			get
			{
				// Keys are lower-cased on both get and set, so lookups through the indexer ignore
				// case. A missing key reads as an empty string.
				string s = (string)ht[index.ToLower()];
				if( s == null )
					s = string.Empty;
				return s;
			}
			set
			{
				ht[index.ToLower()] = value;
			}
		}
		#endregion

		#region Internal Members
		/// <summary>
		/// Loads this context from a Xml representation of the object (via a string)
		/// </summary>
		/// <param name="contextXml"></param>
		protected void LoadXml(string contextXml)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(contextXml);

			version =  xmlDoc.DocumentElement.Attributes[StringTable.Get(1)].Value;
			this.id = new Guid(xmlDoc.DocumentElement.Attributes[StringTable.Get(2)].Value);

			// Properties are replaced, not merged. Paths absent from the XML keep their previous
			// values.
			ht.Clear();
			
			foreach( XmlNode n in xmlDoc.DocumentElement.ChildNodes )
			{
				string nodeName = n.Name.ToLower();
				if( nodeName == StringTable.Get(3) )
				{
					// Path keys are compared lower-cased, so their case in the file does not
					// matter.
					foreach(XmlNode cn in n.ChildNodes)
					{
						string key = cn.Attributes[StringTable.Get(5)].Value;
						string val = cn.Attributes[StringTable.Get(6)].Value;
						string lowerKey = key.ToLower();
						if( lowerKey == StringTable.Get(7) )
							rootPath = val;
						else if( lowerKey == StringTable.Get(8) )
							cdPath = val;
						else if( lowerKey == StringTable.Get(9) )
							packagePath = val;
					}
				}
				else if( nodeName == StringTable.Get(4) )
				{
					foreach(XmlNode cn in n.ChildNodes)
					{
						string key = cn.Attributes[StringTable.Get(5)].Value;
						string val = cn.Attributes[StringTable.Get(6)].Value;
						// Property keys are stored exactly as written, so a key with capitals is
						// not found through the lower-casing indexer.
						ht[key] = val;
					}
				}
			}
			return;
		}

		private void AppendTag(string tag, string val, XmlElement aParent)
		{
			XmlElement ChildElement = aParent.OwnerDocument.CreateElement(StringTable.Get(10));
			ChildElement.SetAttribute(StringTable.Get(5), tag );
			ChildElement.SetAttribute(StringTable.Get(6), val );
			aParent.AppendChild(ChildElement);
		}

		/// <summary>
		/// Builds an Xml representation of this object as a string.
		/// </summary>
		/// <returns>An Xml string representation of this object</returns>
		public string BuildXml()
		{
			// Starts from a template document; the id attribute is set here, the version attribute
			// only when Version was set or the template has none.
			string contextXml = StringTable.Get(11);

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(contextXml);
			if (!String.IsNullOrEmpty(version) || !xmlDoc.DocumentElement.HasAttribute(StringTable.Get(1)))
				xmlDoc.DocumentElement.SetAttribute(StringTable.Get(1), version );
			xmlDoc.DocumentElement.SetAttribute(StringTable.Get(2), id.ToString() );

			XmlElement pathsNode = xmlDoc.CreateElement(StringTable.Get(3));
			xmlDoc.DocumentElement.AppendChild(pathsNode);

			// A null path is written as an empty attribute, so after a round trip the path is
			// empty rather than null.
			AppendTag(StringTable.Get(12), RootPath , pathsNode );
			AppendTag(StringTable.Get(13), CDPath , pathsNode  );
			AppendTag(StringTable.Get(14), PackagePath , pathsNode );
			
			XmlElement propertiesNode = xmlDoc.CreateElement(StringTable.Get(4));
			xmlDoc.DocumentElement.AppendChild(propertiesNode);

			foreach( string key in ht.Keys )
			{
				string val = (string)ht[key];
				// Null values are skipped, so a null property disappears on the next load.
				if( val != null )
				{
					XmlElement childElement = xmlDoc.CreateElement(StringTable.Get(15));
					childElement.SetAttribute(StringTable.Get(5), key );
					childElement.SetAttribute(StringTable.Get(6), val );
					propertiesNode.AppendChild(childElement);
				}
			}
			
			contextXml = xmlDoc.OuterXml;
			return contextXml;
		}
		#endregion
	}
}
