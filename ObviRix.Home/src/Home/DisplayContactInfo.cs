/*
 * Activity that switches the main content area to the ContactInfo control, ignoring its startup
 * parameter.
 */
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using DalviLin.WCF;
using ObviRix.ManagementConsole;

namespace ObviRix.Home {
	class DisplayContactInfo : IActivity {
		#region IActivity Members

		public void Execute(object startupParameter) {
			ClientUI.SetContentControl(typeof(ContactInfo));
		}

		#endregion
	}
}
