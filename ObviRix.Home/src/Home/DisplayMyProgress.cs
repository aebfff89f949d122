/*
 * Activity that, on the main window's UI thread, opens the progress window as a modal dialog when
 * the server is reachable, or otherwise shows a message that the feature needs an Internet
 * connection.
 */
using System;
using System.Threading;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using ObviRix.ManagementConsole;
using DalviLin.WCF;
using System.Windows.Threading;
using ObviRix.Home;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace ObviRix.Home {
	class DisplayMyProgress : IActivity {
		#region IActivity Members

		public void Execute(object startupParameter) {
			// BeginInvoke only queues the work, so Execute returns before the dialog opens or
			// closes.
			ClientUI.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				(ThreadStart)delegate() {
					// Show the current progress if portal is available.
					if (OrbisServer.Current.OrbisServerIsAccessible) {
						MyProgressWnd mpw = new MyProgressWnd(User.Current);
						mpw.ShowDialog();
					}
					else
					{
						MessageBox.Show("The My Progress feature is only available when you are connected to the Internet.", "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				});
		}

		#endregion
	
	}
}
