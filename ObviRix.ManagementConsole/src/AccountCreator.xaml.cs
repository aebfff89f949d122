/*
 * Collects the details for a new organization, school, company or user login and submits its
 * creation. The radio buttons choose the kind, and OnAccountTypeChange shows only the fields that
 * kind needs. btnOk_Click validates the fields and locks the dialog, then either queues a create
 * command through DataClientQueue with AccountCreated as its callback or hands the work to
 * ctlUser.Apply. The outcome comes back through AccountCreated, ctlUser_ApplyCompleted or
 * ctlUser_ApplyFailed, which marshal to the dispatcher and then either store the new object in
 * Account and close with a true result, or unlock the buttons. m_closeRequired is the shared flag
 * that keeps the window open while a request is in flight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using DalviLin;
using DalviLin.Controls;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for AccountCreator.xaml
    /// </summary>
    public partial class AccountCreator : Window
    {
        /// <summary>
        /// True from submit until a reply arrives. While it is set, Window_Closing cancels every
        /// close attempt, so the window cannot disappear under a pending callback.
        /// </summary>
        private bool m_closeRequired = false;
        /// <summary>
        /// Result exposed through Account: a converted portal object for an organization, school or
        /// company, or the user control's DataContext for a login. It stays null when the dialog is
        /// cancelled.
        /// </summary>
        private object m_account;

        public AccountCreator()
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, imgLogo);
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier error so that a passing validation leaves the message border
            // collapsed.
            SetMessage(null);

            // A name is required for the three non-user kinds. The address is validated only for a
            // school or company, because organizations have no address fields.
            if ((rdoOrg.IsChecked == true || rdoSchool.IsChecked == true || rdoCompany.IsChecked == true) &&
                txtName.Text.Trim().Length == 0)
            {
                SetMessage(T._(82, "Please specify the Name before you continue."));
                txtName.Focus();
                return;
            }
            else if (rdoSchool.IsChecked == true ||
                rdoCompany.IsChecked == true)
            {
                string msg;
                if (!ctlAddress.ValidateData(out msg))
                {
                    SetMessage(msg);
                    ctlAddress.Focus();
                    return;
                }
            }

            // Locks the dialog before queueing. From here it only closes or unlocks through one of
            // the completion handlers.
            m_closeRequired = true;
            btnOk.IsEnabled = false;
            btnCancel.IsEnabled = false;

            Command command;
            if (rdoOrg.IsChecked == true)
            {
                command = new Command() 
                { 
                    CommandType = CommandType.CreateOrganization, 
                    Priority = CommandPriority.High 
                };
                command.SetParamByName(T._(83, "OrganizationName"), txtName.Text.Trim());
                // The customer id comes from the signed-in user when that user has one, otherwise
                // from the typed field, which OnAccountTypeChange shows only in that case.
                command.SetParamByName(T._(84, "CustomerId"), string.IsNullOrEmpty(User.Current.CustomerId) ? txtCustomerID.Text.Trim() : User.Current.CustomerId);
                command.SetParamByName(T._(85, "IsActive"), (chkIsActive.IsChecked == true).ToString());
                command.SetParamByName(T._(86, "IsPublic"), (chkIsPublic.IsChecked == true).ToString());

                DataClientQueue.Add(command, new CommandHandler(AccountCreated));
            }
            else if (rdoSchool.IsChecked == true ||
                rdoCompany.IsChecked == true)
            {
                command = new Command();
                if (rdoSchool.IsChecked == true)
                {
                    command.CommandType = CommandType.CreateSchool;
                    // Only schools send IsActive. Companies hide that checkbox and send no such
                    // parameter.
                    command.SetParamByName(T._(85, "IsActive"), (chkIsActive.IsChecked == true ? T._(88, "True") : T._(87, "False")));
                }
                else
                    command.CommandType = CommandType.CreateCompany;

                command.SetParamByName(T._(54, "Name"), txtName.Text.Trim());
                // For schools and companies, the customer id is sent only by a SuperAdmin; other
                // users send none.
                if (User.Current.UserType == UserType.SuperAdmin)
                    command.SetParamByName(T._(84, "CustomerId"), string.IsNullOrEmpty(User.Current.CustomerId) ? txtCustomerID.Text.Trim() : User.Current.CustomerId);
                command.Priority = CommandPriority.High;
                command.SetParamByName(T._(89, "IsPublic"), (chkIsPublic.IsChecked == true ? T._(88, "True") : T._(87, "False")));
                command.SetParamByName(T._(90, "Country"), ctlAddress.Country);
                // Both address lines go into one parameter, joined by the separator value and
                // trimmed at both ends.
                command.SetParamByName(T._(91, "AddressLine1"), (ctlAddress.AddressLine1 + T._(92, "\r\n") + ctlAddress.AddressLine2).Trim());
                command.SetParamByName(T._(57, "City"), ctlAddress.City);
                command.SetParamByName(T._(56, "State"), ctlAddress.State);
                command.SetParamByName(T._(93, "PostalCode"), ctlAddress.PostalCode);
                command.SetParamByName(T._(94, "Phone"), ctlAddress.PhoneNumber);

                DataClientQueue.Add(command, new CommandHandler(AccountCreated));
            }
            else if (rdoUser.IsChecked == true)
            {
                // ctlUser creates user logins itself, and its result arrives through
                // ctlUser_ApplyCompleted or ctlUser_ApplyFailed instead of AccountCreated.
                ctlUser.Apply();
            }
        }
        /// <summary>
        /// Runs on the queue's thread, so all UI and DialogResult access is marshalled to the
        /// dispatcher. Without a created object as the first result, it unlocks the dialog as a
        /// failed apply does.
        /// </summary>
        private void AccountCreated(Command cmd)
        {
            if (cmd.Objects == null || !cmd.Objects.Any())
            {
                ctlUser_ApplyFailed(this, EventArgs.Empty);
                return;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
            {
                // Only the first returned object is converted and kept as the account.
                m_account = PortalObjectConverter.ToLocalObject(cmd.Objects[0], null);
                // The flag must be cleared before DialogResult is set. Setting DialogResult closes
                // the window, and Window_Closing would cancel that close while the flag is still
                // true.
                m_closeRequired = false;
                DialogResult = true;
            });
        }
        private void SetMessage(string msg)
        {
            txtMsg.Text = msg ?? "";
            // The border shows only for non-empty text. Null is first turned into an empty string,
            // so SetMessage(null) hides the border.
            brdMsg.Visibility = txtMsg.Text.Length > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog shown with ShowDialog. Cancel is disabled while
            // a request is pending, so this runs only when nothing is in flight.
            DialogResult = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This covers the title-bar and keyboard closes too, not just the buttons.
            e.Cancel = m_closeRequired;
        }

        private void rdoType_Click(object sender, RoutedEventArgs e)
        {
            OnAccountTypeChange();
        }

        private void OnAccountTypeChange()
        {
            // The guard skips layout until initialization ends. Window_Initialized then calls this
            // once so the default selection gets its fields.
            if (IsInitialized)
            {
                if (rdoOrg.IsChecked == true)
                {
                    grdName.Visibility = System.Windows.Visibility.Visible;
                    // The customer id row appears only for a user without a CustomerId, which
                    // matches where btnOk_Click reads txtCustomerID.
                    grdCustomerId.Visibility = string.IsNullOrEmpty(User.Current.CustomerId) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    chkIsActive.Visibility = System.Windows.Visibility.Visible;
                    chkIsPublic.Visibility = System.Windows.Visibility.Visible;
                    ctlAddress.Visibility = System.Windows.Visibility.Collapsed;
                    ctlUser.Visibility = System.Windows.Visibility.Collapsed;
                    txtName.Focus();
                }
                else if (rdoSchool.IsChecked == true)
                {
                    grdName.Visibility = System.Windows.Visibility.Visible;
                    grdCustomerId.Visibility = string.IsNullOrEmpty(User.Current.CustomerId) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    chkIsActive.Visibility = System.Windows.Visibility.Visible;
                    chkIsPublic.Visibility = System.Windows.Visibility.Visible;
                    ctlAddress.Visibility = System.Windows.Visibility.Visible;
                    ctlUser.Visibility = System.Windows.Visibility.Collapsed;
                    txtName.Focus();
                }
                else if (rdoCompany.IsChecked == true)
                {
                    grdName.Visibility = System.Windows.Visibility.Visible;
                    grdCustomerId.Visibility = string.IsNullOrEmpty(User.Current.CustomerId) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    // Companies differ from schools only in hiding IsActive, which matches
                    // btnOk_Click sending IsActive for schools but not for companies.
                    chkIsActive.Visibility = System.Windows.Visibility.Collapsed;
                    chkIsPublic.Visibility = System.Windows.Visibility.Visible;
                    ctlAddress.Visibility = System.Windows.Visibility.Visible;
                    ctlUser.Visibility = System.Windows.Visibility.Collapsed;
                    txtName.Focus();
                }
                else if (rdoUser.IsChecked == true)
                {
                    // The user kind hides every account field and hands all entry to ctlUser.
                    grdName.Visibility = System.Windows.Visibility.Collapsed;
                    grdCustomerId.Visibility = System.Windows.Visibility.Collapsed;
                    chkIsActive.Visibility = System.Windows.Visibility.Collapsed;
                    chkIsPublic.Visibility = System.Windows.Visibility.Collapsed;
                    ctlAddress.Visibility = System.Windows.Visibility.Collapsed;
                    ctlUser.Visibility = System.Windows.Visibility.Visible;
                    ctlUser.Focus();
                    ctlUser.FocusLogin();
                }
            }
        }

        private void ctlUser_ApplyCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
            {
                // The user control's bound data becomes the created account. AccountLookup
                // searches again by login when this is a User.
                m_account = ctlUser.DataContext;
                m_closeRequired = false;
                DialogResult = true;
            });
        }

        private void ctlUser_ApplyFailed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
            {
                // Unlocks both buttons so the user can correct the input and retry, or cancel. The
                // dialog stays open.
                m_closeRequired = false;
                btnOk.IsEnabled = true;
                btnCancel.IsEnabled = true;
            });
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            ctlUser.SetRoles(null, null);
            OnAccountTypeChange();
        }

        /// <summary>
        /// Read after ShowDialog returns true; m_account describes what it holds.
        /// </summary>
        public object Account
        {
            get { return m_account; }
        }
    }
}
