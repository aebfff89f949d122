/*
 * A task item that nests further task items under an optional subtitle, empty by default, forming
 * the task tree.
 */
using System.Collections.Generic;

namespace DalviLin.Viewers.SimTasks
{
	public class TaskGroup : TaskItem
	{
		List< TaskItem > taskItems = new List< TaskItem >();

		string subtitle = string.Empty;

		public TaskGroup()
			: base()
		{
		}

		public List< TaskItem > TaskItems
		{
			get { return taskItems; }
		}

		public string SubTitle
		{
			get { return subtitle; }
			set { subtitle = value; }
		}
	}
}
