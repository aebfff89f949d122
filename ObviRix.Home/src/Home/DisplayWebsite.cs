/*
 * Activity that opens a fixed web address through the shell, ignoring its parameter.
 */
using DalviLin.Runtime;
using System.Diagnostics;

namespace ObviRix.Home {
	class DisplayWebsite : IActivity {
		#region IActivity Members

		public void Execute(object startupParameter) {
			Process.Start("http://www.vendor.example");
		}

		#endregion
	}
}
