/*
 * Holds one evaluated entry of a task: its name, expected value, captured value, path items,
 * subtitle and evaluation style, plus the combine style inherited from TaskItem.
 */
using System.Collections.Generic;

namespace DalviLin.Viewers.SimTasks
{
	public class EvalItem : TaskItem
	{
		bool eventItem;
		EvalItemStyle evalStyle = EvalItemStyle.ValueMatch;

		string name = string.Empty;
		string capturedValue = string.Empty;
		string val = string.Empty;

		List< string > items = new List< string >();

		string subtitle = string.Empty;

		/// <summary>
		/// Both the captured and the current value start as the given value; the XML loaders then
		/// overwrite CapturedValue from its own attribute.
		/// </summary>
		public EvalItem( bool isEvent, string name, string value )
		{
			eventItem = isEvent;
			this.name = name;
			capturedValue = value;
			val = value;
		}

		public EvalItemStyle EvalStyle
		{
			get { return evalStyle; }
			set { evalStyle = value; }
		}

		public bool IsEvent
		{
			get { return eventItem; }
			set { eventItem = value; }
		}

		public string Name
		{
			get { return name; }
		}

		public string CapturedValue
		{
			get { return capturedValue; }
			set { capturedValue = value; }
		}

		public string Value
		{
			get { return val; }
			set { val = value; }
		}

		public List< string > PathItems
		{
			get { return items; }
		}

		public string SubTitle
		{
			get { return subtitle; }
			set { subtitle = value; }
		}
	}
}
