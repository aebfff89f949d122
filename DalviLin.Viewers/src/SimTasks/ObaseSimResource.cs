/*
 * Reads and writes the task list of an OBaseSim section in an XML simulation resource. LoadXml and
 * BuildXml override the base resource's hooks, each calling the base first and then handling the
 * OBaseSim child of the document element. That child holds startupObject and evaluation
 * attributes, an initialConditions child whose attributes are cleared, and a tasks child holding a
 * tree of task, taskGroup and evalItem elements. The private load and save helper pairs recurse
 * through that tree in step, so every attribute the save side writes is read back by the load
 * side. The fields keep the loaded state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using ValroDex.Resources;
using System.IO;

namespace DalviLin.Viewers.SimTasks
{
	public class ObaseSimResource : SimulationResource, ITasksResource
	{
		string startupObject = string.Empty;
		string evaluation = "None";
		Task[] tasks = new Task[0];

		public ObaseSimResource()
			: base()
		{
			CorrectAnswerSupported = false;
		}

		public ObaseSimResource( string resourceXml )
			: base( resourceXml )
		{
			CorrectAnswerSupported = false;
		}

		/// <summary>
		/// Only the first child of the document element named OBaseSim, compared
		/// case-insensitively, is read; if there is none, the fields keep their current values.
		/// </summary>
		protected override void LoadXml( System.Xml.XmlDocument xml )
		{
			base.LoadXml( xml );

			XmlNode ndSim = null;
			foreach( XmlNode nd in xml.DocumentElement.ChildNodes )
			{
				if( string.Compare( nd.Name, "OBaseSim", true ) == 0 )
				{
					ndSim = nd;
					break;
				}
			}

			if( ndSim != null )
			{
				if( ((XmlElement)ndSim).HasAttribute( "startupObject" ) )
					startupObject = ndSim.Attributes[ "startupObject" ].Value;

				if( ((XmlElement)ndSim).HasAttribute( "evaluation" ) )
					evaluation = ndSim.Attributes[ "evaluation" ].Value;

				// An evaluation attribute that is present but empty falls back to None, the same
				// value BuildXml writes as no attribute.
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

				// A missing tasks element replaces any earlier tasks with an empty array.
				if( ndTasks == null )
					this.tasks = new Task[0];
				else
					this.tasks = LoadTasksFromXml( (XmlElement)ndTasks );
			}
		}

		/// <summary>
		/// Builds one Task per task child, in document order. The description and positive
		/// attributes are required, and a missing one throws NullReferenceException when its Value
		/// is read; unnecessary defaults to false. Convert.ToBoolean accepts the True/False text
		/// that SaveTasksToXml writes.
		/// </summary>
		private Task[] LoadTasksFromXml( XmlElement nd )
		{
			ArrayList taskList = new ArrayList();

			foreach( XmlNode nd2 in nd.ChildNodes )
			{
				if( string.Compare( nd2.Name, "task", true ) == 0 )
				{
					Task task = new Task( nd2.Attributes[ "description" ].Value );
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
		/// Recurses through taskGroup children, adding each group to the list before filling its
		/// own TaskItems, so order and nesting match the XML; other element names are ignored.
		/// Enum.Parse is case-sensitive here and matches the ToString names written on save.
		/// </summary>
		private void LoadTaskItemsFromXml( List< TaskItem > list, XmlNodeList nodeList )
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
					// This replaces the copy of value that the constructor stored as the captured
					// value.
					ei.CapturedValue = nd.Attributes[ "capturedValue" ].Value;
					ei.EvalStyle = (EvalItemStyle)Enum.Parse( typeof( EvalItemStyle ), nd.Attributes[ "evalStyle" ].Value );

					// Path items are joined by backslashes, with a backslash inside an item
					// written as %5C; e.g. the path a\b%5Cc loads as the items a and b\c. An empty
					// path loads as one empty item.
					string path = nd.Attributes[ "path" ].Value;
					string[] items = path.Split( '\\' );
					foreach( string item in items )
						ei.PathItems.Add( item.Replace( "%5c", "\\" ).Replace( "%5C", "\\" ) );

					list.Add( ei );
				}
			}
		}

		/// <summary>
		/// Reuses an OBaseSim element already in the document, or appends a new one, then writes
		/// the fields and the tasks subtree into it.
		/// </summary>
		protected override void BuildXml( System.Xml.XmlDocument xml )
		{
			base.BuildXml( xml );

			XmlElement ndResource = xml.DocumentElement;

			XmlNode ndSim = null;
			foreach( XmlNode nd in xml.DocumentElement.ChildNodes )
			{
				if( string.Compare( nd.Name, "OBaseSim", true ) == 0 )
				{
					ndSim = nd;
					break;
				}
			}
			if( ndSim == null )
			{
				ndSim = xml.CreateElement( "OBaseSim" );
				ndResource.AppendChild( ndSim );
			}

			((XmlElement)ndSim).SetAttribute( "startupObject", startupObject );
			// An evaluation equal to None, in any case, is stored by leaving the attribute out; a
			// fresh instance reads the missing attribute as its default None.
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
			// Whether found or created, the initialConditions element ends up with no attributes.
			ndInitialConditions.Attributes.RemoveAll();

			XmlNode ndTasks = null;
			foreach( XmlNode nd in ndSim.ChildNodes )
			{
				if( string.Compare( nd.Name, "tasks", true ) == 0 )
				{
					ndTasks = nd;
					// RemoveAll drops the old task elements and attributes, so each build writes
					// the current tasks once instead of adding them to earlier ones.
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
		/// Writes one task element per entry in tasks, setting its three attributes, appending it,
		/// and then recursing into its items.
		/// </summary>
		private void SaveTasksToXml( XmlDocument xml, XmlNode nd )
		{
			foreach( Task task in this.tasks )
			{
				XmlElement ndTask = xml.CreateElement( "task" );

				ndTask.SetAttribute( "description", task.Description );
				ndTask.SetAttribute( "positive", task.Positive.ToString() );
				ndTask.SetAttribute( "unnecessary", task.Unnecessary.ToString() );

				nd.AppendChild( ndTask );

				SaveTaskItemsToXml( xml, ndTask, task.TaskItems );
			}
		}

		/// <summary>
		/// Mirrors LoadTaskItemsFromXml: a group element is appended before its children are
		/// written. Items that are neither TaskGroup nor EvalItem produce no element.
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
					nd2.SetAttribute( "subTitle", ( (TaskGroup)item ).SubTitle );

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
					nd2.SetAttribute( "subTitle", ei.SubTitle.ToString() );

					// Escapes each backslash inside an item as %5C, then joins the items with
					// backslashes; e.g. a and b\c give a\b%5Cc, and no items give an empty string.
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

		public string StartupObject
		{
			get { return startupObject; }
			set { startupObject = value; }
		}

		/// <summary>
		/// Derived from the resource file name without directory or extension; e.g. a
		/// ResourceFilename of sims/demo.xml gives demo.ic.
		/// </summary>
		public string InitialConditionsFilename
		{
			get
			{
				return Path.GetFileNameWithoutExtension( ResourceFilename ) + ".ic";
			}
		}

		/// <summary>
		/// Same derivation as InitialConditionsFilename, with the .cc extension.
		/// </summary>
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
