using System;

namespace DalviLin.Controls
{
	/// <summary>
	/// Called by <see cref="CollectionPanel"/> for each item panel it creates.
	/// </summary>
	public delegate void PanelCreationHandler(object sender,PanelCreationArgs args);

	public class PanelCreationArgs:EventArgs
	{
		public PanelCreationArgs(System.Windows.FrameworkElement panel)
		{
			this.Panel=panel;
		}

		///<summary>
		///The newly created panel; its DataContext is the item it shows.
		///</summary>
		public System.Windows.FrameworkElement Panel{get;private set;}
	}
}
