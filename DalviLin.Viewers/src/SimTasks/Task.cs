/*
 * A task to grade: a description, a positive flag defaulting to true, an unnecessary flag
 * defaulting to false, and a tree of task items that the resource loaders fill through the
 * TaskItems list.
 */
using System.Collections.Generic;

namespace DalviLin.Viewers.SimTasks
{
	public class Task
	{
		string description = string.Empty;
		bool positive = true;
		bool unnecessary = false;
		List< TaskItem > items = new List< TaskItem >();

		public Task( string description )
		{
			this.description = description;
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public bool Positive
		{
			get { return positive; }
			set { positive = value; }
		}

		public bool Unnecessary
		{
			get { return unnecessary; }
			set { unnecessary = value; }
		}

		public List< TaskItem > TaskItems
		{
			get { return items; }
		}
	}
}
