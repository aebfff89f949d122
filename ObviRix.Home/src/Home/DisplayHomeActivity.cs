using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DalviLin.WCF;

namespace ObviRix.Home {
	/// <summary>
	/// Displays the HomeClientCtl client control for choosing courses to launch.
	/// </summary>
	public class DisplayHomeActivity : IActivity {

		#region IActivity Members

		/// <summary>
		/// Loads the HomeClientCtl client control.
		/// </summary>
		public void Execute(object startupParameter) {
			// Clears any outline left from an earlier launch.
			RuntimeData.SetData("Launch_Outline", null);
			// Invoke blocks the caller until the UI thread has updated the layout.
			ClientUI.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal,
				(ThreadStart)delegate() {
					// Synchronize access to the MainLayoutRoot.
					lock (typeof(ClientUI)) {
						foreach (FrameworkElement child in ClientUI.MainLayoutRoot.Children) {
							// A visible home control is reused. Only a hidden or missing one leads
							// to adding a new control, and that path skips ShowTaskMenu and
							// SetContentControl.
							if (child is AccountHomeCtrl && child.IsVisible) {
								AccountHomeCtrl.ShowTaskMenu();
								ClientUI.SetContentControl(typeof(HomeClientCtl));
								return;
							}
						}
						// If we couldn't find one (shouldn't happen) go ahead and create it.
						ClientUI.MainLayoutRoot.Children.Add(new AccountHomeCtrl());
					}
				}); // End of the anonymous delegate called by Dispatcher.Invoke
		}

		#endregion
	}
}
