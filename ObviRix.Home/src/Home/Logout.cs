using System;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF;

namespace ObviRix.Home {
	/// <summary>
	/// Ends the signed-in session: the data client stops polling, the account home and its content
	/// close, the portal session is dropped and the login screen starts again.
	/// </summary>
	static class Logout {
		public static void DoLogout() {
			DataClientActivity.StopCurrent();
			ClientUI.ClearControls();
			OrbisServer.Reset();
			Workflow.StartActivity(Type.GetType("ObviRix.StartLoginActivity, ObviRix.Login"));
		}
	}
}
