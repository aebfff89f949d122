/*
 * When executed, opens the report browser for the current user with ReportType.Private and a null
 * third argument, ignoring the startup parameter.
 */
using DalviLin.Data;
using DalviLin.Runtime;
using System.Windows;


namespace ObviRix.Reports
{
	public class DisplayGroupReportsActivity : IActivity
	{
		#region Constructors


		public DisplayGroupReportsActivity()
		{

		}

		#endregion

		#region IActivity Members

		public void Execute(object startupParameter)
		{
			ReportBrowser.Display(User.Current, ReportType.Private, null);
		}

		#endregion
	}
}
