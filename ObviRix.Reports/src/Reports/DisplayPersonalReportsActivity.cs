/*
 * When executed, opens the report browser for the current user with ReportType.Public and a null
 * third argument, ignoring the startup parameter.
 */
using DalviLin.Runtime;
using DalviLin.Data;
using System.Windows;


namespace ObviRix.Reports
{
	public class DisplayPersonalReportsActivity : IActivity
	{
		#region Constructors


		public DisplayPersonalReportsActivity()
		{

		}

		#endregion

		#region IActivity Members

		public void Execute(object startupParameter)
		{
			ReportBrowser.Display(User.Current, ReportType.Public, null);
		}

		#endregion
	}
}
