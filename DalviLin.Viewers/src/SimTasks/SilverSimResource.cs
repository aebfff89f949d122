using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ValroDex.Resources;

namespace DalviLin.Viewers.SimTasks
{
	/// <summary>
	/// Simulation definition carried as XML in the content of a "simdef" meta tag in an HTML page.
	/// </summary>
	public class SilverSimResource : SimulationResource, ITasksResource
	{
		string startupObject;
		string startupObjectType;
		string databaseName;

		Task[] tasks = new Task[0];

		bool reportAllSubtasks;

		public SilverSimResource( string resourceXml ) : base( resourceXml )
		{
			StartupObject = string.Empty;
		}

		/// <summary>
		/// Returns null when the page has no simdef meta tag. If there are several, the last one
		/// wins.
		/// </summary>
		public static SilverSimResource ExtractFromHtml( string htmlFilename )
		{
			SilverSimResource ret = null;

			using( XmlReader reader = XmlReader.Create( htmlFilename ) )
			while( reader.Read() )
			{
				if( string.Compare( reader.Name, "meta", true ) == 0 )
				{
					while( reader.MoveToNextAttribute() )
					{
						if( string.Compare( reader.Name, "name", true ) == 0 && string.Compare( reader.Value, "simdef", true ) == 0 )
						{
							ret = new SilverSimResource( reader.GetAttribute( "content" ) );
						}
					}
				}
			}

			if( ret != null )
			{
				// Example: "C:\sims\lab.html" is paired with "C:\sims\lab_expl.html" when that
				// file exists.
				string explFilename = Path.Combine( Path.GetDirectoryName( htmlFilename ), Path.GetFileNameWithoutExtension( htmlFilename ) + "_expl.html" );
				if( File.Exists( explFilename ) )
					ret.ExplanationUrl = explFilename;
			}

			return ret;
		}

		protected override void LoadXml( System.Xml.XmlDocument xml )
		{
			base.LoadXml( xml );

			// Tasks are reset first, so a document without a tasks element yields an empty array
			// rather than stale tasks.
			Tasks = new Task[0];

			if( xml.DocumentElement != null )
			{
				foreach( XmlNode node in xml.DocumentElement.ChildNodes )
				{
					if( String.Compare( node.Name, "simulation", true ) == 0 )
					{
						foreach( XmlNode child in node.ChildNodes )
						{
							// Unlike the other element names, "startup" is matched
							// case-sensitively.
							if( string.Compare( child.Name, "startup", StringComparison.CurrentCulture ) == 0 )
							{
								if( ((XmlElement)child).HasAttribute( "objectName" ) )
									StartupObject = child.Attributes[ "objectName" ].Value;
								if( ((XmlElement)child).HasAttribute( "startupObjectType" ) )
									StartupObjectType = child.Attributes[ "startupObjectType" ].Value;
								if( ((XmlElement)child).HasAttribute( "databaseName" ) )
									DatabaseName = child.Attributes[ "databaseName" ].Value;
							}
						}
					}
					if( String.Compare( node.Name, "tasks", true ) == 0 )
					{
						if( ((XmlElement)node).HasAttribute( "reportAllSubtasks" ) )
							reportAllSubtasks = Convert.ToBoolean( node.Attributes[ "reportAllSubtasks" ].Value );
						Tasks = LoadTasksFromXml( node );
					}
				}
			}
		}

		private static Task[] LoadTasksFromXml( XmlNode nd )
		{
			ArrayList taskList = new ArrayList();

			foreach( XmlNode nd2 in nd.ChildNodes )
			{
				if( string.Compare( nd2.Name, "task", true ) == 0 )
				{
					Task task = new Task( nd2.Attributes[ "description" ].Value );
					if( nd2.Attributes[ "positive" ] != null )
						task.Positive = Convert.ToBoolean( nd2.Attributes[ "positive" ].Value );
					if( nd2.Attributes[ "unnecessary" ] != null )
						task.Unnecessary = Convert.ToBoolean( nd2.Attributes[ "unnecessary" ].Value );
					else
						task.Unnecessary = false;

					LoadTaskItemsFromXml( task.TaskItems, nd2.ChildNodes );

					taskList.Add( task );
				}
			}

			return (Task[])taskList.ToArray( typeof( Task ) );
		}

		/// <summary>
		/// Takes an IList so that it can add directly into the List&lt;TaskItem&gt; of a task or a
		/// group.
		/// </summary>
		private static void LoadTaskItemsFromXml( IList list, XmlNodeList nodeList )
		{
			foreach( XmlNode nd in nodeList )
			{
				if( string.Compare( nd.Name, "taskGroup", true ) == 0 )
				{
					TaskGroup tg = new TaskGroup();
					tg.CombineStyle = (CombineStyle)Enum.Parse( typeof( CombineStyle ), nd.Attributes[ "combineStyle" ].Value );
					if( nd.Attributes[ "subTitle" ] != null )
						tg.SubTitle = nd.Attributes[ "subTitle" ].Value;

					list.Add( tg );
					LoadTaskItemsFromXml( tg.TaskItems, nd.ChildNodes );
				}
				else if( string.Compare( nd.Name, "evalItem", true ) == 0 )
				{
					bool isEvent = Convert.ToBoolean( nd.Attributes[ "isEvent" ].Value );
					string name = nd.Attributes[ "name" ].Value;
					string value = nd.Attributes[ "value" ].Value;

					EvalItem ei = new EvalItem( isEvent, name, value );
					if( nd.Attributes[ "subTitle" ] != null )
						ei.SubTitle = nd.Attributes[ "subTitle" ].Value;
					ei.CombineStyle = (CombineStyle)Enum.Parse( typeof( CombineStyle ), nd.Attributes[ "combineStyle" ].Value );
					ei.CapturedValue = nd.Attributes[ "capturedValue" ].Value;
					ei.EvalStyle = (EvalItemStyle)Enum.Parse( typeof( EvalItemStyle ), nd.Attributes[ "evalStyle" ].Value );

					string path = nd.Attributes[ "path" ].Value;
					string[] items = path.Split( '\\' );
					foreach( string item in items )
						ei.PathItems.Add( item.Replace( "%5c", "\\" ).Replace( "%5C", "\\" ) );

					list.Add( ei );
				}
			}
		}

		public string StartupObject
		{
			get { return startupObject; }
			set { startupObject = value; }
		}

		public string StartupObjectType
		{
			get { return startupObjectType; }
			set { startupObjectType = value; }
		}

		public string DatabaseName
		{
			get { return databaseName; }
			set { databaseName = value; }
		}

		public Task[] Tasks
		{
			get { return tasks; }
			set { tasks = value; }
		}

		public bool ReportAllSubtasks
		{
			get { return reportAllSubtasks; }
			private set { reportAllSubtasks = value; }
		}
	}
}
