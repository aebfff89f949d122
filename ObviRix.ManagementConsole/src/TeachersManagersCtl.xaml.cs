/*
 * Lists the teacher or manager accounts of an establishment in a CollectionPanel hosted by
 * pnlAccounts. When the DataContext is an Organization, the cbxSchools combo chooses the school;
 * otherwise the DataContext itself supplies the establishment. updateEstablishment either rebuilds
 * the CollectionPanel, when the establishment changed, or just refreshes it. rebuildPanel
 * unsubscribes from the old collection, builds the per-account actions, subscribes to the new
 * Teachers or Managers collection, and sets button visibility from the current user's rights.
 * cbxSchools.Tag remembers the school to reselect once the combo has items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for TeachersManagersCtl.xaml
    /// </summary>

    public partial class TeachersManagersCtl : System.Windows.Controls.UserControl, IDataControl    
    {
        /// <summary>
        /// The establishment whose accounts are shown, compared by reference in
        /// updateEstablishment. Refresh sets it to null to force a rebuild.
        /// </summary>
        Establishment currentEstablishment = null;

        public TeachersManagersCtl()
        {
            // Required to initialize variables
            InitializeComponent();
            
            // Items may arrive after Tag was set, so the selection is applied once the combo's
            // item containers exist.
            cbxSchools.ItemContainerGenerator.StatusChanged += onGeneratorStatusChanged;
        }
        
        private void onGeneratorStatusChanged(object sender, EventArgs args)
        {
            // Any other generator status is ignored.
            if (cbxSchools.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                if (cbxSchools.Tag != null)
                    cbxSchools.SelectedItem = cbxSchools.Tag;
            }//if
        }

        /// <summary>
        /// Sets labels and combo visibility by DataContext kind (Organization, School or other),
        /// then reloads accounts with no explicit scroll target.
        /// </summary>
        private void dataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {            
            if (DataContext != null)
            {
                if (DataContext is Organization)
                {                    
                    cbxSchools.Visibility = Visibility.Visible;
                    lblHeader.Visibility = Visibility.Collapsed;

                    // The type text follows HigherEd for organisations and schools; any other
                    // establishment gets T.U(149).
                    tblEstType.Text = ((Organization)DataContext).HigherEd ? T.U(148) : T.U(147) ;                

                    lblNoItems.Text = T.U(570);
                    btnAdd.Content = T.U(571);
                    btnEst.Content = T.U(572);
                }
                else
                {
                    if (DataContext is School)
                    {
                        tblEstType.Text = ((School)DataContext).HigherEd ? T.U(148) : T.U(147);
                        
                        lblNoItems.Text = T.U(570);
                        btnAdd.Content = T.U(571);
                        btnEst.Content = T.U(572);
                    }
                    else
                    {
                        // This branch uses the manager texts T.U(573) to T.U(575). rebuildPanel
                        // casts any establishment that is not a School to Company.
                        tblEstType.Text = T.U(149);                        

                        lblNoItems.Text = T.U(573);
                        btnAdd.Content = T.U(574);
                        btnEst.Content = T.U(575);
                    }

                    cbxSchools.Visibility = Visibility.Collapsed;
                    lblHeader.Visibility = Visibility.Visible;
                }

                // A null target makes rebuildPanel keep the current top item in view.
                updateEstablishment(null);
            }
        }//dataContextChanged

        /// <summary>
        /// Scrolls to the school remembered in Tag, and stores the selection in
        /// ManagementConsole.DefaultEstablishment so that Refresh(null) can restore it.
        /// </summary>
        private void cbxSchools_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (IsVisible)
                updateEstablishment(cbxSchools.Tag);

            if (cbxSchools.IsVisible && cbxSchools.SelectedItem != null)
                ManagementConsole.DefaultEstablishment = cbxSchools.SelectedItem as Establishment;
        }//cbxSchools_SelectionChanged

        private void updateEstablishment(object scrollIntoView)
        {
            // ensureSchoolSelected may itself call updateEstablishment after picking an item. That
            // inner call sets currentEstablishment, so this outer call then finds it equal and
            // only refreshes.
            ensureSchoolSelected();

            // An Establishment DataContext takes precedence over the combo selection.
            Establishment e = DataContext as Establishment ?? cbxSchools.SelectedItem as Establishment;
            if (e == null)
                pnlAccounts.Child = null;

            // If the establishment is unchanged, the existing panel is kept and refreshed,
            // preserving its subscription and scroll position.
            if (currentEstablishment != e)
            {
                currentEstablishment = e;
                rebuildPanel(scrollIntoView);
            }
            else
            {
                if (pnlAccounts.Child != null)
                    ((CollectionPanel)pnlAccounts.Child).Refresh();
            }
        }//updateEstablishment

        private void rebuildPanel(object scrollIntoView)
        {
            ensureSchoolSelected();

            // With no explicit target, the current top item is kept so that the rebuilt list stays
            // at the same position.
            if (scrollIntoView == null && pnlAccounts.Child != null)
                scrollIntoView = ((CollectionPanel)pnlAccounts.Child).TopItem;

            //unsubscribe from current establishment and remove the controls
            unsubscribeEstablishment();

            Establishment e = DataContext as Establishment ?? cbxSchools.SelectedItem as Establishment;
            if (e != null)
            {
                // Edit, delete and activation actions are always added; panelCreated hides them
                // per account for viewers without rights.
                List<Allador.Util.Action> addActions = new List<Allador.Util.Action>();                
                addActions.Add(new Allador.Util.Action(T.U(576), pnlAccounts_EditUserAccount));                 
                addActions.Add(new Allador.Util.Action(T.U(322), deleteUser));                    
                addActions.Add(new Allador.Util.Action(T.U(577), showActivations));

                //establishment may be an organization
                bool useMsgs = e.UseMessages;
                //if the establishment is a school in an organization, use the organization setting
                if (e is School && ((School)e).Organization != null)                
                    useMsgs = useMsgs && ((School)e).Organization.UseMessages;

                // For a school in an organisation, messages need to be enabled at both levels.
                if (useMsgs)
                    addActions.Add(new Allador.Util.Action(T.U(578), sendMessage));                    
                
                // The handler is attached before Invalidate so the completion of the reload is
                // observed. Any non-School establishment is cast to Company.
                if (e is School)
                {
                    ((School)e).Teachers.RequestItemsCompleted += onMultipleDataRequestComplete;
                    ((School)e).Teachers.Invalidate(); 
                    // panelCreated is passed so each created account panel can have its actions
                    // trimmed.
                    pnlAccounts.Child = new CollectionPanel(((School)e).Teachers, typeof(TeacherPanel), panelCreated, addActions.ToArray());
                }
                else
                {
                    ((Company)e).Managers.RequestItemsCompleted += onMultipleDataRequestComplete;
                    ((Company)e).Managers.Invalidate();
                    pnlAccounts.Child = new CollectionPanel(((Company)e).Managers, typeof(ManagerPanel), panelCreated, addActions.ToArray());
                }//if..else

                if (scrollIntoView != null)
                    ((CollectionPanel)pnlAccounts.Child).ScrollIntoView(scrollIntoView);

                // Editing is allowed for a SysAdmin, an organisation admin, a school admin of this
                // establishment, or any company admin.
                bool editable = User.Current.UserType == DalviLin.Data.UserType.SysAdmin || 
                                    (
                                        User.Current.IsAcademicUser &&
                                        (User.Current.AsAcademicUser.IsOrgAdmin ||
                                        (User.Current.AsAcademicUser.IsSchoolAdmin &&
                                         User.Current.AsAcademicUser.School == e))) ||
                                         User.Current.IsProfessionalUser && User.Current.AsProfessionalUser.IsCompanyAdmin;

                btnAdd.Visibility = editable ? Visibility.Visible : Visibility.Collapsed;
                // The second button is also shown to teachers of this school and to Admin-type
                // users who lack edit rights.
                btnEst.Visibility = (editable || (User.Current.UserType == UserType.Teacher && User.Current.AsAcademicUser.School == e) || User.Current.UserType == UserType.Admin) ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                btnAdd.Visibility = Visibility.Collapsed;
                btnEst.Visibility = Visibility.Collapsed;

                //clear the panel
                pnlAccounts.Child = null;
            }//if..else
        }//rebuildPanel
        
        private void unsubscribeEstablishment()
        {
            // Detaches only from the collection this panel was built on, then disposes it; the
            // panel stays in pnlAccounts until replaced.
            if (pnlAccounts.Child != null)
            {
                ((CollectionPanel)pnlAccounts.Child).Collection.RequestItemsCompleted -= onMultipleDataRequestComplete;
                ((CollectionPanel)pnlAccounts.Child).Dispose();
            }//if
        }//unsubscribeEstablishment

        /// <summary>
        /// The sender is enumerated as the loaded account list. Teachers get their classes
        /// invalidated and Admin users their teams; other types are skipped. The panels are then
        /// rebuilt and the last selected account is scrolled into view.
        /// </summary>
        private void onMultipleDataRequestComplete(object sender, EventArgs args)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                foreach (User t in (System.Collections.IEnumerable)sender)
                {
                    switch (t.UserType)
                    {
                        case DalviLin.Data.UserType.Teacher:
                            t.AsTeacher.InvalidateClasses();
                            break;
                        case DalviLin.Data.UserType.Admin:
                            t.AsManager.InvalidateTeams();
                            break;
                    }//switch
                }//foreach

                //then rebuild the panels
                if (pnlAccounts.Child != null)
                {
                    ((CollectionPanel)pnlAccounts.Child).RebuildPanels();

                    //select the last account viewed
                    ((CollectionPanel)pnlAccounts.Child).ScrollIntoView(ManageAccountLookup.SelectedAccount);
                }
            }));
        }//onMultipleDataRequestComplete

        /// <summary>
        /// Opened with Show, so the message window is not modal.
        /// </summary>
        private static void sendMessage(object sender, Allador.Util.ActionArgs args)
        {
            SendMessage msg = new SendMessage(args.DataContext);
            msg.Show();
        }//sendMessage
        
        /// <summary>
        /// Assumes a CollectionPanel is present, which holds whenever these actions exist.
        /// </summary>
        private void deleteUser(object sender, Allador.Util.ActionArgs args)
        {            
            ((User)args.DataContext).Delete(true);            
            ((CollectionPanel)pnlAccounts.Child).Refresh();
        }//deleteUser

        private static void showActivations(object sender, Allador.Util.ActionArgs args)
        {
            Activations q = new Activations((User)args.DataContext);
            q.ShowDialog();  
        }//showActivations

        /// <summary>
        /// Hides the edit, delete and activation actions for viewers without administrative rights,
        /// except on their own account. Matching is by title, so these strings must equal those
        /// used in rebuildPanel.
        /// </summary>
        private void panelCreated(object sender, PanelCreationArgs args)
        {
            if (args.Panel is TeacherPanel)
            {
                // Uses the same DataContext-then-combo fallback as the rest of the control.
                School s = DataContext as School ?? cbxSchools.SelectedItem as School;
                                    
                //hide edit for non-administrative school users
                if (!(User.Current.UserType == UserType.SysAdmin ||
                                    User.Current.AsAcademicUser.IsOrgAdmin ||
                                    User.Current.AsAcademicUser.IsSchoolAdmin && User.Current.AsAcademicUser.School == s))
                {
                    User tch = (User)args.Panel.DataContext;
                    if (User.Current != tch)
                    {
                        ((TeacherPanel)args.Panel).HideAction(T.U(576));
                        ((TeacherPanel)args.Panel).HideAction(T.U(322));
                        ((TeacherPanel)args.Panel).HideAction(T.U(577));
                    }
                }                 
            }
            else
            {
                //hide edit for non-adminstrative users
                if (!(User.Current.UserType == UserType.SysAdmin ||
                                    User.Current.AsProfessionalUser.IsCompanyAdmin))
                {
                    User mgr = (User)args.Panel.DataContext;
                    if (User.Current != mgr)
                    {
                        ((ManagerPanel)args.Panel).HideAction(T.U(576));
                        ((ManagerPanel)args.Panel).HideAction(T.U(322));
                        ((ManagerPanel)args.Panel).HideAction(T.U(577));
                    }//if
                }//if
            }//if..else
        }//panelCreated

        private void pnlAccounts_EditUserAccount(object sender, Allador.Util.ActionArgs args)
        {
            // Deferred with BeginInvoke so the dialog opens after the action handler returns. Only
            // an OK result refreshes the list, scrolled to the edited account.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                UserAccountEditor u = new UserAccountEditor((DalviLin.Data.User)args.DataContext);
                if (u.ShowDialog() == true)                
                    ((CollectionPanel)pnlAccounts.Child).Refresh(args.DataContext);
            }));
        }//pnlAccounts_EditUserAccount

        //public
        /// <summary>
        /// Refreshes the control's content. If an account item is provided the panel containing that account will
        /// be scrolled into view. If the account is not available no account will be scrolled in view. However, if 
        /// null is provided, the last viewed account will be scrolled into view.
        /// </summary>
        /// <param name="scrollIntoViewItem"></param>
        public void Refresh()
        {
            // Null means the last establishment stored in DefaultEstablishment is used as the
            // scroll target.
            Refresh(null);
        }//refresh

        /// <summary>
        /// Example: passing a teacher at school S stores S in Tag, selects S, then rebuilds
        /// scrolled to that teacher. Setting currentEstablishment to null makes any
        /// updateEstablishment triggered by the selection change rebuild rather than refresh.
        /// </summary>
        public void Refresh(object scrollIntoViewItem)
        {
            if (scrollIntoViewItem == null)
                scrollIntoViewItem = ManagementConsole.DefaultEstablishment;

            currentEstablishment = null;

            if (scrollIntoViewItem is User && ((User)scrollIntoViewItem).IsAcademicUser && 
                    ((User)scrollIntoViewItem).AsAcademicUser.School != null)
            {
                cbxSchools.Tag = ((User)scrollIntoViewItem).AsAcademicUser.School;
                cbxSchools.SelectedItem = ((User)scrollIntoViewItem).AsAcademicUser.School;
            }
            else if (scrollIntoViewItem is School)
            {
                cbxSchools.Tag = scrollIntoViewItem;
                cbxSchools.SelectedItem = scrollIntoViewItem;
            }

            rebuildPanel(scrollIntoViewItem);        
        }//refresh

        private void btnAdd_Click(object sender, RoutedEventArgs args)
        {
            // For a school, the T.U(379) entry is the default and T.U(507) is added only for
            // SysAdmins or organisation admins when the school has an organisation. A company
            // offers T.U(499) and T.U(506).
            Establishment e = DataContext as Establishment ?? cbxSchools.SelectedItem as Establishment;
            if (e != null)
            {
                List<string> actions = new List<string>();
                if (e is School)
                {
                    actions.Add(T.U(379));
                    actions.Add(((School)e).HigherEd ? T.U(505) : T.U(504));

                    //organization administrators can add administrators for new schools
                    if (((School)e).Organization != null && (User.Current.UserType == UserType.SysAdmin || User.Current.AsAcademicUser.IsOrgAdmin))
                        actions.Add(T.U(507));

                    UserAccountEditor uae = new UserAccountEditor(T.U(579), e, actions, T.U(379));
                    bool? res = uae.ShowDialog();
                    // ShowDialog returns a nullable bool; only true refreshes the list, scrolled
                    // to the new account.
                    if (res != null && res.Value)
                        ((CollectionPanel)pnlAccounts.Child).Refresh(uae.User);
                }
                else
                {
                    actions.Add(T.U(499));
                    actions.Add(T.U(506));

                    UserAccountEditor uae = new UserAccountEditor(T.U(580), e, actions, T.U(499));
                    bool? res = uae.ShowDialog();
                    if (res != null && res.Value)
                        ((CollectionPanel)pnlAccounts.Child).Refresh(uae.User);
                }
            }
        }//btnAdd_Click            

        private void btnEst_Click(object sender, RoutedEventArgs args)
        {
            Establishment e = DataContext as Establishment ?? cbxSchools.SelectedItem as Establishment;
            // Any establishment that is not a School is cast to Company.
            Window eui = e is School ? (Window)new ClassEditor(T.U(581), (School)e) : (Window)new TeamEditor(T.U(582), (Company)e);                        
            eui.ShowDialog();
        }//btnEst_Click

        private void ensureSchoolSelected()
        {
            // With an empty combo nothing happens. Otherwise Tag is chosen when the combo contains
            // it, and the first item is chosen when it does not.
            if (cbxSchools.SelectedItem == null)
               if (cbxSchools.Items.Count > 0)
               {
                   cbxSchools.SelectedItem = cbxSchools.Tag != null && cbxSchools.Items.Contains(cbxSchools.Tag) ? cbxSchools.Tag : cbxSchools.Items[0];
                   updateEstablishment(null);
               }
        }
        private void cbxSchools_LayoutUpdated(object sender, EventArgs args)
        {
            // LayoutUpdated fires often, but ensureSchoolSelected returns immediately once
            // something is selected.
            ensureSchoolSelected();
        }//cbxSchools_LayoutUpdated
    }//TeachersManagersCtl

}//Namespace
