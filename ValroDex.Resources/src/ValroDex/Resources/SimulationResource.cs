namespace ValroDex.Resources
{
	#region Imports

	using System;
	using System.IO;
	using System.Xml;
	using GlobalCommon.Text;
	using ValroDex.IO;

	#endregion

	/// <summary>
	/// Because this is a value type, the ScoringMethod property returns a copy. Change it by
	/// assigning a whole new ScoringMethod, not a single field.
	/// </summary>
	public struct ScoringMethod
	{
		public string MethodName;
		public string Version;
		public ScoringMethod(string methodName, string version)
		{
			this.MethodName = methodName;
			this.Version = version;
		}
	}

	/// <summary>
	/// Represents a simulation.
	/// </summary>
	public class SimulationResource : Resource
	{
		#region Members

		internal bool m_allowInitialConditions = false;
		internal XmlElement m_simulationElement;
		internal XmlElement m_hostingElement;
		internal XmlElement m_scenarioElement;
		internal XmlElement m_explanationElement;
		internal XmlElement m_explanationDataElement;
		internal XmlElement m_scoringElement;
		internal XmlElement m_initializationElement;
		internal XmlElement m_autorunElement;
		internal string m_exhibitSrc = string.Empty;
		internal string m_scenarioSrc = string.Empty;
		internal string m_scenario = string.Empty;
		internal string m_explanationSrc = string.Empty;
		internal string m_explanation = string.Empty;
		/// <summary>
		/// With no scoring element loaded, BuildXml writes empty method and version attributes.
		/// </summary>
		internal ScoringMethod m_scoringMethod = new ScoringMethod( String.Empty, String.Empty );
		internal AutoRunSimulatorCollection m_autoRun = new AutoRunSimulatorCollection();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SimulationResource"/> class. 
		/// </summary>
		public SimulationResource()
		{
			this.ResourceType = "SIM";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SimulationResource"/> object. 
		/// </summary>
		/// <param name="resourceXml">Configuration that initializes the simulation.</param>
		public SimulationResource(string resourceXml)
			: base( resourceXml )
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the URL/filename of valid exhibit code
		/// </summary>
		public string ExhibitUrl
		{
			get { return m_exhibitSrc; }
			set { m_exhibitSrc = value; }
		}

		/// <summary>
		/// Gets or sets the URL/filename of valid scenario code
		/// </summary>
		/// <remarks>
		/// Only one of <see cref="ScenarioUrl"/> or <see cref="Scenario"/> can be valid at a time.
		/// </remarks>
		public string ScenarioUrl
		{
			get { return m_scenarioSrc; }
			set
			{
				m_scenarioSrc = value;
				// Clearing the cached body makes the next Scenario read fetch from the new source.
				m_scenario = null;
			}
		}

		/// <summary>
		/// Gets or sets the actual body of the scenario code
		/// </summary>
		/// <remarks>
		/// Only one of <see cref="ScenarioUrl"/> or <see cref="Scenario"/> can be valid at a time.
		/// </remarks>
		public string Scenario
		{
			// This is the lazy-init implementation of the scenario feature.
			get
			{
				// Text is fetched only while the cache is null or empty, so an empty fetch is
				// retried on every get. The check after it keeps the getter from ever returning
				// null.
				if (m_scenario == null || m_scenario.Length == 0)
					if ( m_scenarioSrc != null && m_scenarioSrc != string.Empty )
						m_scenario = URL.RetrieveText(m_scenarioSrc);
				if (m_scenario == null)
					m_scenario = string.Empty;
				return m_scenario;
			}
			set
			{
				// Clearing the source makes BuildXml write this text inline instead of a src
				// reference.
				m_scenario = value;
				m_scenarioSrc = string.Empty;
			}
		}

		/// <summary>
		/// Gets or sets the URL/filename of valid explanation code
		/// </summary>
		/// <remarks>
		/// Only one of <see cref="ExplanationUrl"/> or <see cref="Explanation"/> can be valid at a time.
		/// </remarks>
		public string ExplanationUrl
		{
			get { return m_explanationSrc; }
			set
			{
				m_explanationSrc = value;
				m_explanation = null;
			}
		}

		/// <summary>
		/// Gets or sets the actual body of the explanation code
		/// </summary>
		/// <remarks>
		/// Only one of <see cref="ExplanationUrl"/> or <see cref="Explanation"/> can be valid at a time.
		/// </remarks>
		public string Explanation
		{
			// This is the lazy-init implementation of the explanation feature.
			get
			{
				if (m_explanation == null || m_explanation.Length == 0)
					if ( m_explanationSrc != null && m_explanationSrc != string.Empty )
					{
						// Unlike Scenario, this reads the source as a local file path. Prepare
						// resolves relative paths first.
						using (StreamReader reader = new StreamReader(m_explanationSrc))
						{
							m_explanation = reader.ReadToEnd();
						}
					}
				if (m_explanation == null)
					m_explanation = string.Empty;
				return m_explanation;
			}
			set
			{
				m_explanation = value;
				m_explanationSrc = string.Empty;
			}
		}

		/// <summary>
		/// Gets or sets scoring method and version to be used for this simulator.
		/// </summary>
		public ScoringMethod ScoringMethod
		{
			get { return m_scoringMethod; }
			set { m_scoringMethod = value; }
		}

		/// <summary>
		/// Gets or sets the initialization data of this resource.
		/// </summary>
		public string InitializationData
		{
			get
			{
				// m_initializationElement is only assigned by BuildXml or LoadXml, so the XML must
				// be generated before its InnerXml is read or written.
				this.GenerateXml();
				return m_initializationElement.InnerXml;
			}
			set
			{
				this.GenerateXml();
				m_initializationElement.InnerXml = value;
			}
		}

		/// <summary>
		/// Gets the collection of autorun simulators associated with this resource.
		/// </summary>
		public AutoRunSimulatorCollection AutoRun
		{
			get { return m_autoRun; }
		}

		/// <summary>
		/// Gets or sets whether initial conditions are allowed.
		/// </summary>
		public bool AllowInitialConditions
		{
			get { return m_allowInitialConditions; }
			set { m_allowInitialConditions = value; }
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Rebuilds the specified XML document.
		/// </summary>
		protected override void BuildXml( XmlDocument xml )
		{
			// The simulation element is appended to xml.DocumentElement, so the base build has to
			// run first.
			base.BuildXml( xml );

			// Each element is created and appended only when its field is null, so later builds
			// reuse the same nodes and never add a second copy.
			if ( m_simulationElement == null )
			{
				// Simulation node
				m_simulationElement = xml.CreateElement( "simulation" );
				xml.DocumentElement.AppendChild( m_simulationElement );
			}

			// Autorun node
			if ( m_autorunElement == null )
			{
				m_autorunElement = xml.CreateElement( "autorun" );
				m_simulationElement.AppendChild( m_autorunElement );
			}
			else
				m_autorunElement.RemoveAll();

			// Simulator nodes
			foreach ( AutoRunSimulator s in m_autoRun )
			{
				XmlElement simElement = xml.CreateElement( "simulator" );
				m_autorunElement.AppendChild( simElement );
				simElement.SetAttribute( "name", s.Name );
				simElement.SetAttribute( "params", s.Parameters );
			}

			// Hosting/Exhibit node
			if ( m_hostingElement == null )
			{
				m_hostingElement = xml.CreateElement( "hosting" );
				m_simulationElement.AppendChild( m_hostingElement );
			}
			m_hostingElement.SetAttribute( "src", m_scenarioSrc );
			m_hostingElement.SetAttribute( "ExhibitSrc", m_exhibitSrc );

			// Scenario node
			if ( m_scenarioElement == null )
			{
				m_scenarioElement = xml.CreateElement( "scenario" );
				m_simulationElement.AppendChild( m_scenarioElement );
			}
			else
				m_scenarioElement.RemoveAll();
			// The scenario text is written inline only when there is no source path; otherwise the
			// hosting src attribute carries it.
			if ( m_scenarioSrc == string.Empty )
			   m_scenarioElement.AppendChild( xml.CreateCDataSection( this.Scenario ) );

			// Explanation node
			if ( m_explanationElement == null )
			{
				m_explanationElement = xml.CreateElement( "explanation" );
				m_simulationElement.AppendChild( m_explanationElement );
			}
			m_explanationElement.SetAttribute( "src", m_explanationSrc );

			// Explanation data node
			if ( m_explanationDataElement == null )
			{
				m_explanationDataElement = xml.CreateElement( "explanationdata" );
				m_simulationElement.AppendChild( m_explanationDataElement );
			}
			else
				m_explanationDataElement.RemoveAll();
			if ( m_explanationSrc == string.Empty )
			   m_explanationDataElement.AppendChild( xml.CreateCDataSection( this.Explanation ) );

			// Scoring node
			if ( m_scoringElement == null )
			{
				m_scoringElement = xml.CreateElement( "scoring" );
				m_simulationElement.AppendChild( m_scoringElement );
			}
			m_scoringElement.SetAttribute( "method", this.ScoringMethod.MethodName );
			m_scoringElement.SetAttribute( "version", this.ScoringMethod.Version );

			// method and version are set before the hook, so overrides already see them on the
			// element.
			this.BuildScoringXml( m_scoringElement );

			// Initialization node
			if ( m_initializationElement == null )
			{
				m_initializationElement = xml.CreateElement( "initialization" );
				m_simulationElement.AppendChild( m_initializationElement );
			}
			// bool.ToString writes "True" or "False", which Convert.ToBoolean in LoadXml parses
			// back.
			m_initializationElement.SetAttribute( "AllowInitialConditions", m_allowInitialConditions.ToString() );

			this.BuildInitializationXml( m_initializationElement );
		}

		/// <summary>
		/// Build the most basic scoring portion of the configuration XML.
		/// </summary>
		protected virtual void BuildScoringXml( XmlElement scoringElement )
		{ }

		/// <summary>
		/// Build the most basic initialization portion of the configuration XML.
		/// </summary>
		protected virtual void BuildInitializationXml( XmlElement initializationElement )
		{ }

		/// <summary>
		/// Loads the specified XML document.
		/// </summary>
		protected override void LoadXml( XmlDocument xml )
		{
			base.LoadXml( xml );

			// Auto-Run
			m_autoRun.Clear();

			// m_autoRun is emptied just above, so a reload replaces the list instead of adding to
			// it. Names match case-insensitively, and unrecognised children are ignored.
			foreach ( XmlNode node in xml.DocumentElement.ChildNodes )
			{
				// Simulation
				if ( string.Compare( node.Name, "simulation", true ) == 0 )
				{
					m_simulationElement = (XmlElement)node;

					foreach ( XmlNode simChild in node.ChildNodes )
					{
						// AutoRun
						if ( string.Compare( simChild.Name, "autorun", true ) == 0 )
						{
							m_autorunElement = (XmlElement)simChild;

							foreach ( XmlNode autorunChild in ( (XmlElement)simChild ).ChildNodes )
								if ( string.Compare( "simulator", autorunChild.Name, true ) == 0 )
								{
									// Both attributes are required. If one is missing, the indexer
									// returns null and .Value throws NullReferenceException.
									string name = autorunChild.Attributes[ "name" ].Value;
									string param = autorunChild.Attributes[ "params" ].Value;

									m_autoRun.Add( new AutoRunSimulator( name, param ) );
								}
						}
						// Hosting
						else if ( string.Compare( "hosting", simChild.Name, true ) == 0 )
						{
							m_hostingElement = (XmlElement) simChild;
							// src is required here; a hosting element without it throws
							// NullReferenceException.
							m_scenarioSrc = simChild.Attributes["src"].Value;
							XmlAttribute attr = simChild.Attributes["ExhibitSrc"];
							m_exhibitSrc = // this attribute is optional
								( attr != null ) ?
								attr.Value :
								"";
						}
						// Scenario
						else if ( string.Compare( "scenario", simChild.Name, true ) == 0 )
						{
							m_scenarioElement = (XmlElement)simChild;
							m_scenario = Xml.GetElementTextValue((XmlElement)simChild);
						}
						// Explanation
						else if ( string.Compare( "explanation", simChild.Name, true ) == 0 )
						{
							m_explanationElement = (XmlElement)simChild;
							m_explanationSrc = simChild.Attributes["src"].Value;
						}
						// Explanation Data
						else if ( string.Compare( "explanationdata", simChild.Name, true ) == 0 )
						{
							m_explanationDataElement = (XmlElement)simChild;
							m_explanation = Xml.GetElementTextValue((XmlElement)simChild);
						}
						// Scoring
						else if ( string.Compare( "scoring", simChild.Name, true ) == 0 )
						{
							m_scoringElement = (XmlElement)simChild;

							this.ScoringMethod = new ScoringMethod( simChild.Attributes[ "method" ].Value, simChild.Attributes[ "version" ].Value );

							this.LoadScoringXml( (XmlElement)simChild );
						}
						// Initialization
						else if ( string.Compare( "initialization", simChild.Name, true ) == 0 )
						{
							m_initializationElement = (XmlElement)simChild;

							XmlAttribute autoSaveAttr = m_initializationElement.Attributes["AllowInitialConditions"];
							// A missing or empty attribute loads as true, although a new instance
							// starts with false. Any value other than True or False makes
							// Convert.ToBoolean throw FormatException.
							m_allowInitialConditions = autoSaveAttr != null && !string.IsNullOrEmpty(autoSaveAttr.Value) ? Convert.ToBoolean(autoSaveAttr.Value) : true;

							this.LoadInitializationXml( (XmlElement)simChild );
						}
					}
				}
			}
		}

		/// <summary>
		/// Performs the actual work necessary to retrieve the most basic scoring configuration.
		/// </summary>
		protected virtual void LoadScoringXml( XmlElement scoringElement )
		{ }

		/// <summary>
		/// Performs the actual work necessary to retrieve the most basic initialization configuration.
		/// </summary>
		protected virtual void LoadInitializationXml( XmlElement initializationElement )
		{ }

		public override void Prepare( Context context )
		{
			base.Prepare( context );

			// Relative sources are resolved only when no inline text was loaded. For example,
			// "sim/a.xml" with PackagePath "C:\pkg" becomes "C:\pkg\sim\a.xml". Rooted paths are
			// left as they are.
			if ( string.IsNullOrEmpty( this.m_scenario ) && m_scenarioSrc.Length > 0 )
				// make sure we have fully qualified (absolute) paths
				if ( !Path.IsPathRooted(m_scenarioSrc) )
					m_scenarioSrc = Path.Combine(context.PackagePath, m_scenarioSrc);

			if ( string.IsNullOrEmpty( this.m_explanation ) && m_explanationSrc.Length > 0 )
				// make sure we have fully qualified (absolute) paths
				if ( !Path.IsPathRooted(m_explanationSrc) )
					m_explanationSrc = Path.Combine(context.PackagePath, m_explanationSrc);
		}

		#endregion
	}
}
