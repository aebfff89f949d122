/*
 * Reads and writes the task list of an objectDBSim section in an XML simulation resource. LoadXml
 * and BuildXml each run the base implementation first, then handle the objectDBSim child of the
 * document element. That child holds computer and evaluation attributes, an initialConditions
 * child stripped of attributes, and a tasks child whose task, taskGroup and evalItem elements form
 * a tree. Paired private load and save helpers walk that tree recursively, and the fields hold the
 * loaded values until the next load or build. No subtitles are read or written here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using ValroDex.Resources;
using System.IO;

namespace DalviLin.Viewers.SimTasks
{
	public class ObjectDBSimResource : SimulationResource, ITasksResource
	{
		string computer = string.Empty;
		string evaluation = "None";
		Task[] tasks = new Task[0];

		public ObjectDBSimResource()
			: base()
		{
			CorrectAnswerSupported = false;
		}

		public ObjectDBSimResource( string resourceXml )
			: base( resourceXml )
		{
			CorrectAnswerSupported = false;
		}

		/// <summary>
		/// Uses the first case-insensitive objectDBSim match under the document element; with none,
		/// computer, evaluation and tasks are left as they were.
		/// </summary>
		protected override void LoadXml( System.Xml.XmlDocument xml )
		{
			base.LoadXml( xml );

			XmlNode ndSim = null;
			foreach( XmlNode nd in xml.DocumentElement.ChildNodes )
			{
				if( string.Compare( nd.Name, "objectDBSim", true ) == 0 )
				{
					ndSim = nd;
					break;
				}
			}

			if( ndSim != null )
			{
				if( ((XmlElement)ndSim).HasAttribute( "computer" ) )
					computer = ndSim.Attributes[ "computer" ].Value;

				if( ((XmlElement)ndSim).HasAttribute( "evaluation" ) )
					evaluation = ndSim.Attributes[ "evaluation" ].Value;

				// A present but empty evaluation becomes None, the value BuildXml omits.
				if( evaluation == null || evaluation.Length == 0 )
					evaluation = "None";

				XmlNode ndTasks = null;
				foreach( XmlNode nd in ndSim.ChildNodes )
				{
					if( string.Compare( nd.Name, "tasks", true ) == 0 )
					{
						ndTasks = nd;
						break;
					}
				}

				// No tasks element means no tasks, replacing any previously loaded array.
				if( ndTasks == null )
					this.tasks = new Task[0];
				else
					this.tasks = LoadTasksFromXml( (XmlElement)ndTasks );
			}
		}

		/// <summary>
		/// Only the description attribute is read, so Positive and Unnecessary keep Task's defaults
		/// of true and false.
		/// </summary>
		private Task[] LoadTasksFromXml( XmlElement nd )
		{
			ArrayList taskList = new ArrayList();

			foreach( XmlNode nd2 in nd.ChildNodes )
			{
				if( string.Compare( nd2.Name, "task", true ) == 0 )
				{
					Task task = new Task( nd2.Attributes[ "description" ].Value );
					LoadTaskItemsFromXml( task.TaskItems, nd2.ChildNodes );

					taskList.Add( task );
				}
			}

			return (Task[])taskList.ToArray( typeof( Task ) );
		}

		/// <summary>
		/// Walks the node list recursively: a taskGroup is added and then filled from its own
		/// children, an evalItem becomes one EvalItem, and any other element is skipped. Every
		/// attribute read here must be present, or reading its Value throws.
		/// </summary>
		private void LoadTaskItemsFromXml( List< TaskItem > list, XmlNodeList nodeList )
		{
			foreach( XmlNode nd in nodeList )
			{
				if( string.Compare( nd.Name, "taskGroup", true ) == 0 )
				{
					TaskGroup tg = new TaskGroup();
					tg.CombineStyle = (CombineStyle)Enum.Parse( typeof( CombineStyle ), nd.Attributes[ "combineStyle" ].Value );

					list.Add( tg );
					LoadTaskItemsFromXml( tg.TaskItems, nd.ChildNodes );
				}
				else if( string.Compare( nd.Name, "evalItem", true ) == 0 )
				{
					bool isEvent = Convert.ToBoolean( nd.Attributes[ "isEvent" ].Value );
					string name = nd.Attributes[ "name" ].Value;
					string value = nd.Attributes[ "value" ].Value;

					EvalItem ei = new EvalItem( isEvent, name, value );
					ei.CombineStyle = (CombineStyle)Enum.Parse( typeof( CombineStyle ), nd.Attributes[ "combineStyle" ].Value );
					// The capturedValue attribute replaces the copy of value the constructor
					// stored.
					ei.CapturedValue = nd.Attributes[ "capturedValue" ].Value;
					ei.EvalStyle = (EvalItemStyle)Enum.Parse( typeof( EvalItemStyle ), nd.Attributes[ "evalStyle" ].Value );

					// Splits on backslash and turns %5c or %5C back into a backslash within each
					// item; e.g. x%5Cy\z gives the items x\y and z.
					string path = nd.Attributes[ "path" ].Value;
					string[] items = path.Split( '\\' );
					foreach( string item in items )
						ei.PathItems.Add( item.Replace( "%5c", "\\" ).Replace( "%5C", "\\" ) );

					list.Add( ei );
				}
			}
		}

		/// <summary>
		/// Finds or appends the objectDBSim element, then writes computer, evaluation and the tasks
		/// subtree into it.
		/// </summary>
		protected override void BuildXml( System.Xml.XmlDocument xml )
		{
			base.BuildXml( xml );

			XmlElement ndResource = xml.DocumentElement;

			XmlNode ndSim = null;
			foreach( XmlNode nd in xml.DocumentElement.ChildNodes )
			{
				if( string.Compare( nd.Name, "objectDBSim", true ) == 0 )
				{
					ndSim = nd;
					break;
				}
			}
			if( ndSim == null )
			{
				ndSim = xml.CreateElement( "objectDBSim" );
				ndResource.AppendChild( ndSim );
			}

			((XmlElement)ndSim).SetAttribute( "computer", computer );
			// None in any case is written as an absent attribute, which a fresh instance reads
			// back as its default None.
			if( string.Compare( evaluation, "None", true ) == 0 )
			{
				if( ((XmlElement)ndSim).HasAttribute( "evaluation" ) )
					((XmlElement)ndSim).RemoveAttribute( "evaluation" );
			}
			else
				((XmlElement)ndSim).SetAttribute( "evaluation", evaluation );

			XmlNode ndInitialConditions = null;
			foreach( XmlNode nd in ndSim.ChildNodes )
			{
				if( string.Compare( nd.Name, "initialConditions", true ) == 0 )
				{
					ndInitialConditions = nd;
					break;
				}
			}
			if( ndInitialConditions == null )
			{
				ndInitialConditions = xml.CreateElement( "initialConditions" );
				ndSim.AppendChild( ndInitialConditions );
			}
			// Whether found or newly created, initialConditions ends with no attributes.
			ndInitialConditions.Attributes.RemoveAll();

			XmlNode ndTasks = null;
			foreach( XmlNode nd in ndSim.ChildNodes )
			{
				if( string.Compare( nd.Name, "tasks", true ) == 0 )
				{
					ndTasks = nd;
					// Clearing the reused tasks element keeps repeated builds from stacking copies
					// of the same tasks.
					ndTasks.RemoveAll();
					break;
				}
			}
			if( ndTasks == null )
			{
				ndTasks = xml.CreateElement( "tasks" );
				ndSim.AppendChild( ndTasks );
			}

			SaveTasksToXml( xml, ndTasks );
		}

		/// <summary>
		/// Writes one task element per task, with description and positive, and appends its items
		/// beneath it recursively.
		/// </summary>
		private void SaveTasksToXml( XmlDocument xml, XmlNode nd )
		{
			foreach( Task task in this.tasks )
			{
				XmlElement ndTask = xml.CreateElement( "task" );

				ndTask.SetAttribute( "description", task.Description );
				ndTask.SetAttribute( "positive", task.Positive.ToString() );

				nd.AppendChild( ndTask );
				
				SaveTaskItemsToXml( xml, ndTask, task.TaskItems );
			}
		}

		/// <summary>
		/// Writes each group before recursing into its items, so nesting and order match the list;
		/// other TaskItem types produce nothing.
		/// </summary>
		private void SaveTaskItemsToXml( XmlDocument xml, XmlElement nd, List< TaskItem > list )
		{
			foreach( TaskItem item in list )
			{
				if( item is TaskGroup )
				{
					XmlElement nd2 = xml.CreateElement( "taskGroup" );
					nd.AppendChild( nd2 );

					nd2.SetAttribute( "combineStyle", item.CombineStyle.ToString() );

					SaveTaskItemsToXml( xml, nd2, ( (TaskGroup)item ).TaskItems );
				}
				else if( item is EvalItem )
				{
					XmlElement nd2 = xml.CreateElement( "evalItem" );
					nd.AppendChild( nd2 );

					nd2.SetAttribute( "combineStyle", item.CombineStyle.ToString() );
					EvalItem ei = (EvalItem)item;
					nd2.SetAttribute( "isEvent", ei.IsEvent.ToString() );
					nd2.SetAttribute( "name", ei.Name );
					nd2.SetAttribute( "value", ei.Value );
					nd2.SetAttribute( "capturedValue", ei.CapturedValue );
					nd2.SetAttribute( "evalStyle", ei.EvalStyle.ToString() );

					// Escapes backslashes inside each item as %5C before joining with backslashes,
					// the inverse of the split in LoadTaskItemsFromXml; an empty list gives an
					// empty path.
					string path = string.Empty;
					foreach( string s in ei.PathItems )
					{
						string sItem = s.Replace( "\\", "%5C" );
						if( path.Length == 0 )
							path = sItem;
						else
							path += "\\" + sItem;
					}
					nd2.SetAttribute( "path", path );
				}
			}
		}

		public string Computer
		{
			get { return computer; }
			set { computer = value; }
		}

		/// <summary>
		/// Takes the resource file name without directory or extension and adds .ic; e.g.
		/// data/db1.xml gives db1.ic.
		/// </summary>
		public string InitialConditionsFilename
		{
			get
			{
				return Path.GetFileNameWithoutExtension( ResourceFilename ) + ".ic";
			}
		}

		public string CorrectConditionsFilename
		{
			get
			{
				return Path.GetFileNameWithoutExtension( ResourceFilename ) + ".cc";
			}
		}

		public string Evaluation
		{
			get { return evaluation; }
			set { evaluation = value; }
		}

		public Task[] Tasks
		{
			get { return tasks; }
			set { tasks = value; }
		}
	}
}
