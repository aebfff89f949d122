/*
 * Runs one login attempt for a parameter that carries a login, a password hash and an optional
 * login control. It tries online authentication first. It falls back to a local offline check when
 * the server is unreachable or the online call throws. Each outcome ends either in an error shown
 * through the control's Dispatcher (or a message box when there is no control) or in
 * CompleteLogin. CompleteLogin saves the user, makes it current, closes the control and starts the
 * logged-on activities. Every Display method and CompleteLogin read _parameter, so it must be set
 * before any of them run.
 */
using System;
using DalviLin.Runtime;
using DalviLin.WCF;
using DalviLin.Data;
using ObviRix.Login;

namespace ObviRix
{
    public class PerformLoginActivity : IActivity
    {

        /// <summary>
        /// Skips authentication entirely and reaches CompleteLogin with a parameter holding only
        /// the control. Login and hash stay null, which is harmless because CompleteLogin never
        /// reads them.
        /// </summary>
        public static void CompleteAccountRecoveryLogin(LoginCtrl loginCtrl, User user, bool needNewPassword, bool needEmail, bool needQuestions, int graceLoginsRemaining)
        {
            PerformLoginActivity activity = new PerformLoginActivity();
            activity._parameter = new PerformLoginActivityParameter(null, null, loginCtrl);
            activity.CompleteLogin(user, needNewPassword, needEmail, needQuestions, graceLoginsRemaining);
        }

        /// <summary>
        /// The message is always logged, but it is shown only when a login control exists.
        /// Dispatcher.Invoke blocks the calling thread until the control has displayed it.
        /// </summary>
        private void DisplayError(string p)
        {
            GlobalCommon.Logger.Log("E:  Activity Displaying Error.  Message:  " + p);
			if (_parameter.LoginCtrl != null)
			{
				_parameter.LoginCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
				   (System.Threading.ThreadStart)delegate
				   {
					   _parameter.LoginCtrl.ShowError(p);
				   }
			   );
			}
        }

        /// <summary>
        /// With a control, the message box is shown on the control's thread and its ContentGrid is
        /// re-enabled afterwards. Without one, the box is shown directly on the calling thread.
        /// </summary>
        private void DisplayExceededLoginError()
        {
            GlobalCommon.Logger.Log("E:  Activity Displaying Exceeded Login Error.");
            if (_parameter.LoginCtrl != null)
            {
                _parameter.LoginCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                   (System.Threading.ThreadStart)delegate
                   {
                       System.Windows.Forms.MessageBox.Show("This login ID has exceeded its asset usage limit.  Please contact your institution asset manager, or ask the publisher of your title for assistance.",
                           "DalviLin", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                       _parameter.LoginCtrl.ContentGrid.IsEnabled = true;
                   }
               );
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("This login ID has exceeded its asset usage limit.  Please contact your institution asset manager, or ask the publisher of your title for assistance.",
                    "DalviLin", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Same dispatch pattern as the exceeded-login case: a UI-thread message box followed by
        /// re-enabling ContentGrid, or a direct box when there is no control.
        /// </summary>
        private void DisplayAccountDisabledError()
        {
            GlobalCommon.Logger.Log("E:  Activity Displaying Account Disabled Error.");
            if (_parameter.LoginCtrl != null)
            {
                _parameter.LoginCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                   (System.Threading.ThreadStart)delegate
                   {
                       System.Windows.Forms.MessageBox.Show("Your account has been disabled by its administrator.  Please consult the asset manager of your educational institution if you have questions.",
                           "DalviLin", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                       _parameter.LoginCtrl.ContentGrid.IsEnabled = true;
                   }
               );
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Your account has been disabled by its administrator.  Please consult the asset manager of your educational institution if you have questions.",
                    "DalviLin", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Reached only when the server reports the machine as unauthorized and the user is not a
        /// distribution administrator.
        /// </summary>
        private void DisplayMachineLimitError()
        {
            GlobalCommon.Logger.Log("E:  Activity Displaying Machine Limit Error.");
            if (_parameter.LoginCtrl != null)
            {
                _parameter.LoginCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                   (System.Threading.ThreadStart)delegate
                   {
                       System.Windows.Forms.MessageBox.Show("This login account is not authorized on this computer and has reached its limit of simultaneous, authorized accounts.  Login is not permitted.\r\n\r\nIf you believe that this account should also be authorized on this computer, please verify and correct your network connection.",
                           "DalviLin", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                       _parameter.LoginCtrl.ContentGrid.IsEnabled = true;
                   }
               );
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("This login account is not authorized on this computer and has reached its limit of simultaneous, authorized accounts.  Login is not permitted.\r\n\r\nIf you believe that this account should also be authorized on this computer, please verify and correct your network connection.",
                    "DalviLin", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Without a control, this error is only logged and nothing is shown to the user.
        /// </summary>
        private void DisplayInvalidWindowsLoginError()
        {
            GlobalCommon.Logger.Log("E:  Activity Displaying Windows Login Error.");
            if (_parameter.LoginCtrl != null)
            {
                _parameter.LoginCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                   (System.Threading.ThreadStart)delegate
                   {
                       _parameter.LoginCtrl.ShowError("The login and password you entered do not match our records.  Please try again or contact your account administrator for assistance.");
                   }
               );
            }
        }

        /// <summary>
        /// The steps run in order: save, set current, close the control, start the "Logged On"
        /// group, then possibly queue the security dialog. An exception at any step is logged and
        /// stops the rest. For example, if Save throws, User.Current is left unchanged and the
        /// control stays open.
        /// </summary>
        private void CompleteLogin(User user, bool needNewPassword, bool needEmail, bool needQuestions, int graceLoginsRemaining)
        {
            GlobalCommon.Logger.Log("D:  Activity Completing Login.");
            try
            {
                user.Save();
                User.Current = user;
                if (_parameter.LoginCtrl != null)
                {
                    // Invoke waits for the control to close before the logged-on activity group
                    // starts.
                    _parameter.LoginCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                       (System.Threading.ThreadStart)delegate
                       {
                           _parameter.LoginCtrl.Close();
                       }
                   );
                }

                Workflow.StartActivityGroup("Logged On");
                // The dialog is queued only when the server reports at least one missing security
                // item. The offline path always passes false for all three, so it never shows the
                // dialog.
                if (needNewPassword || needEmail || needQuestions)
                {
                    // BeginInvoke queues the modal dialog on the main window's thread, so this
                    // worker returns without waiting for the user to answer it.
                    ClientUI.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            // The last two flags are always opposites. For example,
                            // graceLoginsRemaining of 3 gives false and true, while 0 or a
                            // negative value gives true and false.
                            UpdateUserSecurity updateDlg = new UpdateUserSecurity(needNewPassword, needEmail, needQuestions, (graceLoginsRemaining <= 0), (graceLoginsRemaining > 0));
                            updateDlg.ShowDialog();
                        })
                    );
                }
            }
            catch (Exception ex)
            {
                GlobalCommon.Logger.Log("E:  Error while completing login.  Exception:  " + ex.ToString());
            }
        }

        /// <summary>
        /// Set at the start of Execute, or directly by CompleteAccountRecoveryLogin; every helper
        /// in this class reads it.
        /// </summary>
        PerformLoginActivityParameter _parameter;
        public void Execute(object startupParameter)
        {
            Popups.Reset();
            _parameter = (PerformLoginActivityParameter)startupParameter;
            GlobalCommon.Logger.Log("D:  Executing PerformLoginActivity.");
            try
            {
                DalviLin.WCF.OrbisServer.Current.ClearLastServerAccessCheck();
                GlobalCommon.Logger.Log("D:  Activity Verifying Allador Server Accessible.");
                // Reading accessibility after the clear call keeps this result tied to the cleared
                // state.
                bool online = DalviLin.WCF.OrbisServer.Current.OrbisServerIsAccessible;
                if (online)
                {
                    GlobalCommon.Logger.Log("D:  Server is accessible.");
                    GlobalCommon.Logger.Log("D:  Activity Trying Online Login.");
                    try
                    {
                        // The hash is sent as given; the server result decides which branch below
                        // runs.
                        var result = OrbisServer.Current.PortalService.Authenticate(OrbisServer.Current.ServiceId, _parameter.Login, _parameter.PasswordHash);
                        OrbisServer.SetServerTimeOffset(result.ServerDateTime);
                        DataClientQueue.AddDisabledCommandType(DalviLin.WCF.PortalService.CommandType.MachineCheck);
                        GlobalCommon.Logger.Log("D:  Online Authentication Result:  Authenticated = ");
                        // The checks run in priority order. A missing user comes first, then a
                        // failed password, exceeded logins, a disabled account, and finally the
                        // machine limit. Only a user who passes all of them is logged in.
                        if (result.User == null)
                        {
                            DisplayError("Your login account was not found in the Allador system.  Manual login is required.");
                        }
                        else
                        {
                            var user = PortalObjectConverter.ToUser(result.User, null);
                            if (!result.Authenticated)
                            {
                                DisplayInvalidWindowsLoginError();
                            }
                            else if (result.ExceededLogins)
                            {
                                DisplayExceededLoginError();
                            }
                            else if (result.AccountDisabled)
                            {
                                DisplayAccountDisabledError();
                            }
                            else if (!result.AuthorizedMachine && user.UserType != UserType.DistributionAdministrator)
                            {
                                DisplayMachineLimitError();
                            }
                            else
                            {
                                // The server result does not carry the hash, so the typed one is
                                // stored. The offline branch later compares against it and against
                                // this login time.
                                user.PasswordHash = _parameter.PasswordHash;
                                // Converted to local time because the offline check subtracts it
                                // from DateTime.Now.
                                user.LastServerLogin = result.ServerDateTime.ToLocalTime();
                                CompleteLogin(user, result.NeedNewPassword, result.NeedEmail, result.NeedSecurityQuestions, result.GraceLoginsRemaining);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        GlobalCommon.Logger.Log("E:  Connection Error.  Exception:  " + ex.ToString());
                        // Any exception from the online steps makes the offline branch below run
                        // for this same attempt.
                        online = false;
                    }
                }

                if (!online)
                {
                    GlobalCommon.Logger.Log("D:  Server is NOT accessible.");
                    // Logins containing this domain text are never allowed offline. Execute
                    // returns after an optional message and never reaches the local user lookup.
                    if (_parameter.Login.ToLower().Contains("windows.live.com"))
                    {
						if (_parameter.LoginCtrl != null)
						{
							_parameter.LoginCtrl.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
							   (System.Threading.ThreadStart)delegate
							   {
								   _parameter.LoginCtrl.ShowError("Since you require activation after 21 days of on-line login, please attempt your login when online.");
							   }
						   );
						}
                        return;
                    }
                    //If offline and user has been autologged in on this machine, permit entry.
                    var user = User.LoadByLogin(_parameter.Login);

                    // Offline entry needs a saved user that already has both a password hash and a
                    // last server login. The online path sets those two values before
                    // CompleteLogin saves the user.
                    if (user == null || string.IsNullOrEmpty(user.PasswordHash) || !user.LastServerLogin.HasValue)
                    {
                        DisplayError("Your login account was not found on this machine.  Eligibility for offline login has not been established for this account.  Please try again later when your server connection is restored.");
                    }
                    else if (user.PasswordHash != _parameter.PasswordHash)
                    {
                        DisplayInvalidWindowsLoginError();
                    }
                    else if ((DateTime.Now.Subtract(user.LastServerLogin.Value).TotalDays) > 21)
                    {
                        DisplayError("Eligibility for offline login has expired.  Please connect to the server to renew  before trying again.");
                    }
                    else
                    {
                        DalviLin.WCF.OrbisServer.Current.ResetPortalConnection(user.ID);
                        // Offline logins pass no security flags and zero grace logins.
                        CompleteLogin(user, false, false, false, 0);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions outside the online try block end the attempt with only a log entry
                // and no message to the user.
                GlobalCommon.Logger.Log("E:  Unknown error while logging in.  Exception:  " + e.ToString());
            }
        }

    }
}

namespace ObviRix.Login
{
    /// <summary>
    /// A null LoginCtrl marks a login started without any login control; errors are then logged or
    /// shown as message boxes, depending on the Display method.
    /// </summary>
    public struct PerformLoginActivityParameter
    {
        public string Login;
        public string PasswordHash;
        public LoginCtrl LoginCtrl;

        public PerformLoginActivityParameter(string login, string passwordHash, LoginCtrl loginCtrl)
        {
            Login = login;
            PasswordHash = passwordHash;
            LoginCtrl = loginCtrl;
        }
    }
}
