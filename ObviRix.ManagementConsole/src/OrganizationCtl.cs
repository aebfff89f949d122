/*
 * Shows and edits the Organization held in DataContext: its name, customer id, messaging and
 * product-usage flags, and an optional required email domain. It also shows two CollectionPanels
 * listing the organization's schools and administrators, with per-item action links. Each
 * DataContext change refills the fields and rebuilds both panels. The action links are offered
 * only to product admins and organization admins. Edits are saved on the object first, then sent
 * as a Command through DataClientQueue. Completion callbacks post their UI work back through
 * Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalviLin;
using DalviLin.Controls;
using Allador.Util;
using DalviLin.Runtime;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using System.Threading;
using ObviRix.Messages;
using ObviRix.Reports;
using Action = Allador.Util.Action;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using MessageBoxDefaultButton = System.Windows.Forms.MessageBoxDefaultButton;
using DialogResult = System.Windows.Forms.DialogResult;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for OrganizationCtl.xaml
    /// </summary>
    public partial class OrganizationCtl : UserControl, IDataControl
    {
        /// <summary>
        /// The customer id label and box stay visible only for a product admin whose own CustomerId
        /// is empty. Every other user has them collapsed.
        /// </summary>
        public OrganizationCtl()
        {
            InitializeComponent();

            if (User.Current.UserType != UserType.ProductAdmin)
            {
                chkDisableProductUsage.Visibility = Visibility.Collapsed;
                productAdminPanel.Visibility = Visibility.Collapsed;
            }

            if (User.Current.UserType != UserType.ProductAdmin || !string.IsNullOrEmpty(DalviLin.Data.User.Current.CustomerId))
            {
                lblCustomerId.Visibility = Visibility.Collapsed;
                txtCustomerId.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// When DataContext becomes null, nothing is touched, so the previous organization's fields
        /// and panels remain on screen.
        /// </summary>
        private void OrganizationCtl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                RefreshInfo();

                // Admin rights come from either the product-admin user type or the IsOrgAdmin flag
                // of the academic view of the current user.
                bool isAdmin = User.Current.UserType==UserType.ProductAdmin || 
                    User.Current.AsAcademicUser.IsOrgAdmin;

                // For non-admins the list stays empty, so the school panel gets no action links.
                List<Action> actions = new List<Action>();
                if (isAdmin)
                {
                    actions.Add(new Action(T.U(576), EditSchool));
                    actions.Add(new Action(T.U(322), DeleteSchool));
                }

                // The old panel is disposed before being replaced, so only one school panel is
                // live per data context.
                if (schoolsBorder.Child != null)
                    ((CollectionPanel)schoolsBorder.Child).Dispose();

                schoolsBorder.Child = new CollectionPanel(
                    ((Organization)DataContext).Schools, typeof(SchoolPanel), actions.ToArray());

                // RefreshAdmins builds its own action list and panel from the same DataContext.
                RefreshAdmins();

                txtName.IsEnabled = isAdmin;
                chkUseMessages.IsEnabled = isAdmin;
                btnSubmit.IsEnabled = isAdmin;
                btnAddAdministrator.Visibility = isAdmin ? Visibility.Visible : Visibility.Collapsed;
                btnAddSchool.Visibility = isAdmin ? Visibility.Visible : Visibility.Collapsed;
                // Recomputes the product-admin panel's visibility for the case where the
                // DataContext arrives after construction.
                productAdminPanel.Visibility = User.Current.UserType == UserType.ProductAdmin
			                                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Asks first, with No as the default button. On Yes it queues a critical, high-priority
        /// DeleteEstablishment command carrying the school ID.
        /// </summary>
        private void DeleteSchool(object sender, ActionArgs e)
        {
            School school = (School)e.DataContext;

            if (MessageBox.Show(string.Format(T.U(618),school.Name), 
                T.U(24), MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                Command command = new Command();
                command.CommandType = CommandType.DeleteEstablishment;
                command.Critical = true;
                command.Priority = CommandPriority.High;
                command.SetParamByName(T.U(76), school.ID.ToString());

                DataClientQueue.Add(command, DeleteSchool_CommandCompleted);

                // The local rename, Deleted flag and Save happen at once, without waiting for the
                // server result. The panel is refreshed only when the command later succeeds.
                school.Name += T.U(619);
                school.Deleted = true;
                school.Save();
            }
        }

        /// <summary>
        /// On any status other than Succeeded, nothing is posted and the school list is left as it
        /// is.
        /// </summary>
        private void DeleteSchool_CommandCompleted(Command command)
        {
            if (command.Status == CommandStatus.Succeeded)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
                    new ThreadStart(RefreshSchools));
        }

        /// <summary>
        /// Relies on DataContextChanged having already placed a CollectionPanel in schoolsBorder.
        /// </summary>
        private void RefreshSchools()
        {
            ((CollectionPanel)schoolsBorder.Child).Refresh();
        }

        private void EditSchool(object sender, ActionArgs e)
        {
            SchoolEditor dlg = new SchoolEditor((School)e.DataContext);
            
            // A null dialog result counts as cancel. Only the edited school is refreshed and
            // scrolled to.
            if (dlg.ShowDialog() ?? false)
                ((CollectionPanel)schoolsBorder.Child).Refresh(e.DataContext);
        }

        private void AdministratorAction(object sender, ActionArgs e)
        {
            // The editor is opened from a dispatcher callback rather than directly in the click
            // handler, so it appears after the current event has finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                UserAccountEditor dlg = new UserAccountEditor((User)e.DataContext);

                if (dlg.ShowDialog() ?? false)
                    ((CollectionPanel)administratorsBorder.Child).Refresh(e.DataContext);
            });
        }

        /// <summary>
        /// Does nothing until the control is initialized and has an organization, which lets
        /// Refresh call it safely at any time.
        /// </summary>
        private void RefreshInfo()
        {
            if (IsInitialized && DataContext != null)
            {
                Organization org = (Organization)DataContext;

                txtName.Text = org.Name;
                txtCustomerId.Text = org.CustomerId;
                chkUseMessages.IsChecked = org.UseMessages;
                chkDisableProductUsage.IsChecked = org.DisableProductUsage;
                chkDisableProductUsage.Visibility = DalviLin.Data.User.Current.UserType == UserType.ProductAdmin
                                        ? Visibility.Visible : Visibility.Collapsed;
                
                // HigherEd selects which of two strings is used for the schools label and the add
                // button.
                lblSchools.Text = org.HigherEd ? T.U(621) : T.U(620);
                btnAddSchool.Content = org.HigherEd ? T.U(623) : T.U(622);
  
                // The domain is stored without the T.U(114) prefix and shown with it.
                // SubmitOrganization strips the prefix again before saving.
                if (string.IsNullOrEmpty(org.RequiredEmailDomain))
                {
                    txtEmailDomain.Text = "";
                    chkRequiredEmailDomain.IsChecked = false;
                }
                else
                {
                    txtEmailDomain.Text = T.U(114) + org.RequiredEmailDomain;
                    chkRequiredEmailDomain.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the administrators panel from scratch. The message link depends on the saved
        /// UseMessages value, not on the checkbox.
        /// </summary>
        private void RefreshAdmins()
        {
            bool isAdmin = User.Current.UserType==UserType.ProductAdmin || 
                User.Current.AsAcademicUser.IsOrgAdmin;

            Organization organization = (Organization)DataContext;

            List<Action> actions = new List<Action>();
            if (isAdmin)
            {
                actions.Add(new Action(T.U(576), AdministratorAction));
                actions.Add(new Action(T.U(322), DeleteAdministrator));
                actions.Add(new Action(T.U(577), EditAdministrator));
            }

            // The message action is added for every viewer, admin or not, whenever the
            // organization uses messages.
            if (organization.UseMessages)
                actions.Add(new Action(T.U(578), SendMessageToAdmin));

            // Invalidate is called on the Administrators collection before the new panel is built
            // from it.
            organization.Administrators.Invalidate();

            if (administratorsBorder.Child != null)
                ((CollectionPanel)administratorsBorder.Child).Dispose();

            administratorsBorder.Child = new CollectionPanel(organization.Administrators, typeof(UserPanel), actions.ToArray());
        }

        /// <summary>
        /// Opens a non-modal message window addressed to the chosen administrator.
        /// </summary>
        private static void SendMessageToAdmin(object sender, ActionArgs e)
        {
            SendMessage sendMessage = new SendMessage(e.DataContext);
            sendMessage.Show();
        }

        private void DeleteAdministrator(object sender, ActionArgs e)
        {
            // delete the admin account
            User user = (User)e.DataContext;
            // The account is deleted at once, and the whole administrators list is refreshed
            // afterwards.
            user.Delete(true);
            
            ((CollectionPanel)administratorsBorder.Child).Refresh();
        }

        private static void EditAdministrator(object sender, ActionArgs e)
        {
            // Opens the Activations window modally for the chosen administrator.
            Activations actWnd = new Activations((User)e.DataContext);
            actWnd.ShowDialog();
        }

        private void SubmitOrganization(object sender, RoutedEventArgs e)
        {
            // Checks run in order, and the first failure returns before anything is saved. The
            // order is: a blank trimmed name, then (for product admins only) the email-domain
            // format.
            if (txtName.Text.Trim().Length == 0)
            {
                MessageBox.Show(T.U(624),
                    T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtName.Focus();
                return;
            }

            if (DalviLin.Data.User.Current.UserType == UserType.ProductAdmin)
            {
                if (chkRequiredEmailDomain.IsChecked.Value)
                {
                    // The checked domain text must start with the T.U(114) prefix and contain
                    // T.U(231). If either is missing, the submit is rejected.
                    if (!txtEmailDomain.Text.StartsWith(T.U(114)) || !txtEmailDomain.Text.Contains(T.U(231)))
                    {
                        MessageBox.Show(T.U(473), T.U(24), MessageBoxButtons.OK);
                        return;
                    }
                }
            }

            // Stays disabled until UpdateOrganization_CommandCompleted re-enables it, on either
            // success or failure.
            btnSubmit.IsEnabled = false;

            // Save the organization
            Organization org = (Organization)DataContext;
            org.Name = txtName.Text.Trim();
            org.CustomerId = txtCustomerId.Text.Trim();
            org.UseMessages = chkUseMessages.IsChecked.Value;
            org.DisableProductUsage = chkDisableProductUsage.IsChecked.Value;
            if (chkRequiredEmailDomain.IsChecked.Value)
                org.RequiredEmailDomain = txtEmailDomain.Text.Replace(T.U(114), "");
            else
                org.RequiredEmailDomain = string.Empty;
            // The organization is saved locally before the update command is queued, so local
            // state changes even if the server update fails.
            org.Save();

            //Send update command
            Command command = new Command();
            command.CommandType = CommandType.UpdateOrgainization;
            // These attribute names select which organization properties go into the portal
            // object. Product admins send two more than other users.
            List<string> atts = new List<string>();
            atts.AddRange(new string[] { T.U(477),  
                T.U(478), T.U(479),
                T.U(625)}); 
            if (DalviLin.Data.User.Current.UserType == UserType.ProductAdmin)
            {
                atts.Add(T.U(484));
                atts.Add(T.U(486));
            }
            command.AddObject(PortalObjectConverter.ToPortalObject(org, atts.ToArray()));
            command.Critical = true;
            DataClientQueue.Add(command, UpdateOrganization_CommandCompleted);
        }

        /// <summary>
        /// Called on the queue's thread whatever the command's status; the success message is
        /// shown only when the update succeeded.
        /// </summary>
        private void UpdateOrganization_CommandCompleted(Command command)
        {
            // The failure path uses a fixed English message instead of a T.U string.
            if (command.Status == CommandStatus.Succeeded)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(UpdateOrganization));
            else
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
                {
                    MessageBox.Show("The organization could not be updated.",
                        T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    btnSubmit.IsEnabled = true;
                });
        }

        private void UpdateOrganization()
        {
            // Rebuilding the administrators panel makes the message link follow the UseMessages
            // value just saved.
            RefreshAdmins();

            MessageBox.Show(T.U(490),
                T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Information);

            btnSubmit.IsEnabled = true;
         }

        private void AddAdministrator(object sender, RoutedEventArgs e)
        {
            Organization org = (Organization)DataContext;

            // Three roles are offered to the editor. The middle one depends on HigherEd, and
            // T.U(507) is also passed as the preselected role.
            string[] roles = new string[] {T.U(379), 
                org.HigherEd ? T.U(505) :  T.U(504), T.U(507)};

            UserAccountEditor dlg = new UserAccountEditor(
		T.U(626), org, roles, T.U(507));
            bool? result = dlg.ShowDialog();
            // Only an explicit false with Promote set opens PromoteToAdmin, and that dialog's
            // result then replaces the editor's. A null result skips promotion.
            if (result == false && dlg.Promote)
            {
               PromoteToAdmin promoteToAdmin = new PromoteToAdmin(org);
               result = promoteToAdmin.ShowDialog();
            }
            if (result ?? false)
                ((CollectionPanel)administratorsBorder.Child).Refresh(dlg.User);
        }

        #region IDataControl Members

        public void Refresh()
        {
            Refresh(null);
        }

        /// <summary>
        /// Each panel receives the item only when its type matches. Otherwise it gets null, so a
        /// User scrolls the administrators list and a School scrolls the schools list.
        /// </summary>
        public void Refresh(object scrollIntoViewItem)
        {           
            RefreshInfo();
            
            if (IsInitialized)
            {
                if (administratorsBorder.Child != null)
                    ((CollectionPanel)administratorsBorder.Child).Refresh(scrollIntoViewItem as User);

                if (schoolsBorder.Child != null)
                    ((CollectionPanel)schoolsBorder.Child).Refresh(scrollIntoViewItem as School);
            }
        }

        #endregion

        private void AddSchool(object sender, RoutedEventArgs e)
        {
            Organization org = (Organization)DataContext;

            // The dialog title is T.U(627) followed by one of two strings chosen by HigherEd.
            SchoolEditor dlg = new SchoolEditor(T.U(627) +
                (org.HigherEd ? T.U(340) : T.U(339)), org);

            if (dlg.ShowDialog() ?? false)
                ((CollectionPanel)schoolsBorder.Child).Refresh(dlg.School);
        }

        private void EnableUserName(object sender, RoutedEventArgs e)
        {
            // Keeps the domain text box enabled only while the required-domain checkbox is ticked.
            if(chkRequiredEmailDomain.IsChecked.Value)
                txtEmailDomain.IsEnabled = true;
            else
                txtEmailDomain.IsEnabled = false;
        }

        private void lblEmailDomainHelp_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show(T.U(628),
                T.U(24), MessageBoxButtons.OK);
        }
    }
}
