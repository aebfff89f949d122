/*
 * Decides on the main window's thread how login begins. When RuntimeData holds no
 * "NextActivityUser", it either starts one automatic PerformLoginActivity for a specific Windows
 * domain or adds a LoginCtrl to the main layout. Otherwise ProcessNextActivity authenticates that
 * user on a worker thread and queues an availability-list command. doca_DataReceived then opens
 * the product whose outline file matches "NextActivityParameter". Failures show a message and
 * close the main window; exceptions thrown by the worker reach doca_Initiate, which can retry.
 */
using System;
using System.Windows.Controls;
using DalviLin.Runtime;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using DalviLin.Data;
using DalviLin.Net;
using Allador.Util;
using GlobalCommon.Text;
using GlobalCommon;
using ObviRix.Login;

namespace ObviRix
{
	public class StartLoginActivity : IActivity
	{
		public void Execute(Object startupParameter)
		{
			ClientUI.MainWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
			   (System.Threading.ThreadStart)delegate
			   {
				   var result = (string)RuntimeData.GetData("NextActivityUser");
				   if (string.IsNullOrEmpty(result))
				   {
					   // True only when the app's Debug flag is off and no debugger is attached.
					   bool isRelease = !Debug.IsEnabled && !System.Diagnostics.Debugger.IsAttached;
					   // The automatic attempt needs all of the following: not tried yet, a
					   // matching domain name (case-insensitive), a release run and a reachable
					   // server. Because the flag is static, the attempt happens at most once per
					   // process, and later calls show the login control.
					   if (!_windows_login_attempted && string.Compare(Environment.UserDomainName, "SAMPLEDOMAIN", true) == 0 && isRelease && OrbisServer.Current != null && OrbisServer.Current.OrbisServerIsAccessible)
					   {
						   _windows_login_attempted = true;
						   Workflow.StartActivity(typeof(PerformLoginActivity),
							  new PerformLoginActivityParameter(Environment.UserName + "@Alex Doe", "AUTO_LOGIN_PASSWORD", null));
					   }
					   else
					   {
						   var uiCtl = new LoginCtrl();
						   lock (typeof(ClientUI))
						   {
							   ClientUI.MainLayoutRoot.Children.Add(uiCtl);
						   }
					   }
				   }
				   else
				   {
					   this.ProcessNextActivity();
				   }
			   }
			);
		}

		void ProcessNextActivity()
		{
			var ts = new System.Threading.ThreadStart(
				delegate
				{
					var login = (string)RuntimeData.GetData("NextActivityUser");
					// The login is authenticated with a hash generated from a fixed string rather
					// than a typed password.
					var result = OrbisServer.Current.PortalService.Authenticate(OrbisServer.Current.ServiceId, login, StringUtils.GeneratePasswordHashString("AUTO_LOGIN_PASSWORD"));
					if (result.User != null)
					{
						var user = PortalObjectConverter.ToUser(result.User, null);

						if (result.Authenticated)
						{
							user.Save();
							User.Current = user;
							var doca = new DataClientActivity();
							var command = new DalviLin.WCF.PortalService.Command();
							command.CommandType = CommandType.Availability_List;
							// The command is queued with doca_DataReceived as its callback before
							// the DataClientActivity is executed.
							DataClientQueue.Add(command, doca_DataReceived);
							doca.Execute(null);
						}
						else
						{
							ClientUI.MainWindow.Dispatcher.BeginInvoke(
								System.Windows.Threading.DispatcherPriority.Normal,
								(System.Threading.ThreadStart)delegate
								{
									// Shown only when authentication failed. If no specific flag
									// applies, the final branch gives a generic message, and the
									// main window closes in every case.
									if (result.ExceededLogins)
									{
										System.Windows.Forms.MessageBox.Show("This login ID has exceeded its asset usage limit.  Please contact your educational institution, or ask the publisher of your title for assistance.",
											"DalviLin");
									}
									else if (result.AccountDisabled)
									{
										System.Windows.Forms.MessageBox.Show("Your account has been disabled by its administrator.  Please consult the asset manager of your educational institution if you have questions.",
											"DalviLin");
									}
									else if (!result.AuthorizedMachine && user.UserType != DalviLin.Data.UserType.DistributionAdministrator)
									{
										System.Windows.Forms.MessageBox.Show("This login account is not authorized on this computer and has reached its limit of simultaneous, authorized accounts.  Login is not permitted.\r\n\r\nIf you believe that this account should also be authorized on this computer, please verify and correct your network connection.",
											"DalviLin");
									}
									else
									{
										System.Windows.Forms.MessageBox.Show("This account is not authorized to view this content.",
											"DalviLin");
									}
									ClientUI.MainWindow.Close();
								}
							);
						}
					}
					else
					{
						ClientUI.MainWindow.Dispatcher.BeginInvoke(
							System.Windows.Threading.DispatcherPriority.Normal,
							(System.Threading.ThreadStart)delegate
							{
								System.Windows.Forms.MessageBox.Show("Your login account was not found in the Allador system.  Manual login is required.",
									"DalviLin");
								ClientUI.MainWindow.Close();
							}
						);
					}
				});
			// Runs the delegate on a thread-pool thread; doca_Initiate is called when it finishes,
			// with the delegate as its state.
			ts.BeginInvoke(doca_Initiate, ts);
		}

		private void doca_Initiate(IAsyncResult result)
		{
			try
			{
				((System.Threading.ThreadStart)result.AsyncState).EndInvoke(result);
			}
			catch (Exception exception)
			{
				Logger.Log(exception.ToString(), true);
				ClientUI.MainWindow.Dispatcher.BeginInvoke(
					System.Windows.Threading.DispatcherPriority.Normal,
					(System.Threading.ThreadStart)delegate
					{
						if (System.Windows.Forms.MessageBox.Show("Your previous session has not expired and you can't access content now until they expire.  Would you like to configure cache preferences for concurrent usage?",
							"DalviLin", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
						{
							ConnectionConfig dlg = new ConnectionConfig();
							bool? dResult = dlg.ShowDialog();
							// A retry happens only when the dialog returns true. It starts a new
							// worker through ProcessNextActivity, and any other answer closes the
							// main window.
							if (dResult.HasValue && dResult.Value)
								ProcessNextActivity();
							else
								ClientUI.MainWindow.Close();
						}
						else
						{
							ClientUI.MainWindow.Close();
						}
					});
			}
		}

		private void doca_DataReceived(Command command)
		{
			// Set once a product has been opened, so later callbacks do nothing.
			if (_activity_closed)
				return;

			if (command.Status == CommandStatus.Success)
			{
				ClientUI.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					(System.Threading.ThreadStart)delegate
					{
						var parameter = (string)RuntimeData.GetData("NextActivityParameter");
						foreach (Product product in Product.Products)
						{
							// Both the current and legacy outline file names are compared without
							// regard to case. The first match wins and the loop stops; if nothing
							// matches, no course is shown.
							if (string.Compare(product.OutlineFile, parameter, true) == 0 || string.Compare(product.LegacyOutlineFile, parameter, true) == 0)
							{
								_activity_closed = true;

								// Queued behind the current dispatcher work, so the home control
								// is added and the course displayed after this loop finishes.
								ClientUI.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
								  (System.Threading.ThreadStart)delegate
								  {
									  ClientUI.MainLayoutRoot.Children.Add(new AccountHomeCtrl());
									  DalviLin.Courses.CourseBrowserCtl.DisplayCourse(product);
								  }
								);
								break;
							}
						}
					}
				);
			}
		}

		bool _activity_closed = false;
		static bool _windows_login_attempted = false;
	}
}
