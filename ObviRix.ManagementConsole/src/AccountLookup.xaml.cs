/*
 * Searches portal accounts and shows each match as a panel with actions. DoFind queues an
 * ObjectSearch command built from the chosen search type, the query text and, optionally, the
 * user's customer id, and disables the inputs until a reply arrives. OnFind receives the reply,
 * applies FilterResultsHandler and warns when nothing matched. Otherwise it builds, on the
 * dispatcher, a panel for each object of a kind the search type allows, using
 * GenerateActionsHandler. foundObjects and suppressNoObjectsWarning carry state from DoFind to
 * OnFind. btnNew opens AccountCreator and, on success, searches for the account just created.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Data;
using DalviLin.Controls;
using DalviLin.WCF.PortalService;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for AccountLookup.xaml
    /// </summary>
    public partial class AccountLookup : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Supplies the actions for each result panel; a null array leaves that object out of the
        /// results. It is called without a null check for every object of a shown kind, so it has
        /// to be set before such results arrive.
        /// </summary>
        public GenerateActionsHandler GenerateActionsHandler;
        /// <summary>
        /// Optional predicate applied to each returned object before anything else. When it is
        /// null, every object is kept.
        /// </summary>
        public FilterMatchHandler FilterResultsHandler;

        /// <summary>
        /// When true, the search sends the current user's CustomerId; otherwise it sends an empty
        /// one.
        /// </summary>
        bool restrictToCustomerId = true;
        bool suppressNoObjectsWarning = false;
        /// <summary>
        /// Becomes true once any call since the last DoFind has kept a filtered result, and decides
        /// whether the no-match warning appears.
        /// </summary>
        bool foundObjects = false;
        public AccountLookup()
        {
            InitializeComponent();
            
            // The Users Organizations search is dropped for users bound to a customer id.
            // SetSearchTypes applies the same rule.
            if (!string.IsNullOrEmpty(User.Current.CustomerId))
                cboSearchType.Items.Remove(T._(18, "Users Organizations"));
        }
        public void SetSearchTypes(params string[] searchTypes)
        {
            cboSearchType.Items.Clear();
            foreach (string type in searchTypes)
            {
                // The comparison ignores case, so any casing of that entry is dropped for such
                // users.
                if (string.Compare(T._(18, "Users Organizations"), type, true) == 0 && !string.IsNullOrEmpty(User.Current.CustomerId))
                {
                    // This option only available at the main site
                }
                else
                    cboSearchType.Items.Add(type);
            }

            // Selects the first remaining type so that the next search has a type to send.
            cboSearchType.SelectedIndex = 0;
        }
        public bool RestrictToCustomerId
        {
            get { return restrictToCustomerId; }
            set
            {
                restrictToCustomerId = value;
            }
        }
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            DoFind();
        }
        public void DoFind()
        {
            DoFind(false);
        }
        /// <summary>
        /// Passing true suppresses the no-match message box for this search only, since every call
        /// stores the flag afresh.
        /// </summary>
        public void DoFind(bool suppressNoObjectsWarning)
        {
            this.foundObjects = false;
            this.suppressNoObjectsWarning = suppressNoObjectsWarning;

            // Old panels are cleared even when the query is empty. In that case nothing is queued
            // and the inputs stay enabled.
            grdFilterResults.Children.Clear();

            if (txtQuery.Text.Length > 0)
            {
                // OnFind re-enables these through SearchFailed on each of its paths: failure, no
                // match, or rendered results.
                txtQuery.IsEnabled = false;
                btnNew.IsEnabled = false;
                btnFind.IsEnabled = false;

                Command cmd = new Command() 
                {
                    CommandType = CommandType.ObjectSearch, 
                    Parameters = new CommandParameter[] 
                    { 
                        new CommandParameter(T._(10, "SearchType"), (string)cboSearchType.SelectedItem),
                        new CommandParameter(T._(20, "QueryText"), txtQuery.Text),
                        new CommandParameter(T._(21, "CustomerId"), RestrictToCustomerId ? User.Current.CustomerId : "")
                    } 
                };
                DataClientQueue.Add(cmd, new CommandHandler(OnFind));
            }
        }
        private void OnFind(Command cmd)
        {
            // A failed command shows a not-found warning and unlocks the inputs; nothing is
            // rendered.
            if (cmd.Status == CommandStatus.Failed)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                {
                    System.Windows.Forms.MessageBox.Show(
                        T._(23, "The specified organization(s) could not be found."),
                        T._(24, "Find"),
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                    SearchFailed();
                    txtQuery.Focus();
                });
                return;
            }

            // Filtering runs here, on the callback thread. For example, three returned objects
            // that the handler all rejects give an empty list and, unless suppressed, the no-match
            // box.
            List<PortalObject> objects = new List<PortalObject>();
            foreach (PortalObject obj in cmd.Objects)
            {
                if (FilterResultsHandler != null)
                {
                    if (FilterResultsHandler(obj))
                        objects.Add(obj);
                }
                else
                    objects.Add(obj);
            }
            this.foundObjects = this.foundObjects || objects.Count > 0;

            if (!suppressNoObjectsWarning)
            {
                // The warning needs a Completed status. With any other non-failed status, an empty
                // list falls through and only unlocks the inputs.
                if (cmd.Status == CommandStatus.Completed && this.foundObjects == false)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                    {
                        System.Windows.Forms.MessageBox.Show(
                            T._(25, "No matching accounts were found."),
                            T._(24, "Find"),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Asterisk);
                        SearchFailed();
                        txtQuery.Focus();
                    });
                    return;
                }
            }

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
            {
                bool evalStudents = false;
                bool evalSchools = false;
                bool evalOrganizations = false;
                bool evalCompanies = false;

                // The search type is read back from the command, not the combo box, so a selection
                // changed after DoFind does not affect how this reply is shown.
                string searchType = cmd.GetParamByName(T._(10, "SearchType"));
                if (searchType != null)
                {
                    // Each search type enables the object kinds it may display. Users
                    // Organizations shows schools, companies and organizations together, while an
                    // unknown type enables none, so every result is skipped.
                    switch (searchType)
                    {
                        case "User Logins":
                            evalStudents = true;
                            break;
                        case "Student Names":
                        case "Teacher Names":
                        case "Parent Names":
                            evalStudents = true;
                            break;
                        case "Schools":
                            evalSchools = true;
                            break;
                        case "Organizations":
                            evalOrganizations = true;
                            break;
                        case "Companies":
                            evalCompanies = true;
                            break;
                        case "Users Organizations":
                            evalSchools = true;
                            evalCompanies = true;
                            evalOrganizations = true;
                            break;
                        case "Staff Names":
                            evalStudents = true;
                            break;
                        default:
                            break;
                    }
                }
                foreach (PortalObject obj in objects)
                {
                    FrameworkElement ctl = null;
                    // An object whose kind is not enabled above, or of any other type, gets no
                    // panel even though it passed the filter.
                    switch (obj.ObjectType)
                    {
                        case PortalObjectType.User:
                            if (evalStudents)
                            {
                                User user = PortalObjectConverter.ToUser(obj);
                                Allador.Util.Action[] actions = this.GenerateActionsHandler(user);
                                if (actions != null)
                                    ctl = new UserPanel(user, actions);
                            }
                            break;
                        case PortalObjectType.School:
                            if (evalSchools)
                            {
                                School school = PortalObjectConverter.ToSchool(obj);
                                Allador.Util.Action[] actions = this.GenerateActionsHandler(school);
                                if (actions != null)
                                    ctl = new SchoolPanel(school, actions);
                            }
                            break;
                        case PortalObjectType.Organization:
                            if (evalOrganizations)
                            {
                                Organization org = PortalObjectConverter.ToOrganization(obj);
                                Allador.Util.Action[] actions = this.GenerateActionsHandler(org);
                                if (actions != null)
                                    ctl = new OrganizationPanel(org, actions);
                            }
                            break;
                        case PortalObjectType.Company:
                            if (evalCompanies)
                            {
                                Company company = PortalObjectConverter.ToCompany(obj);
                                Allador.Util.Action[] actions = this.GenerateActionsHandler(company);
                                if (actions != null)
                                    ctl = new CompanyPanel(company, actions);
                            }
                            break;
                    }
                    if (ctl != null)
                    {
                        // Setting both bounds fixes each panel at a width of 350.
                        ctl.MinWidth = 350;
                        ctl.MaxWidth = 350;
                        grdFilterResults.Children.Add(ctl);
                    }
                }
                // Re-enables the inputs after a successful render too.
                SearchFailed();
            });
        }
        /// <summary>
        /// Posts to the dispatcher, so it can be called from either thread. When called from inside
        /// a dispatcher block, the unlock runs after that block finishes.
        /// </summary>
        private void SearchFailed()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
            {
                txtQuery.IsEnabled = true;
                btnNew.IsEnabled = true;
                btnFind.IsEnabled = true;
            });
        }
        private void cboSearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the selection changing before txtQuery has been assigned.
            if (txtQuery != null)
                txtQuery.Focus();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtQuery.Focus();
        }

        public bool AllowCreateAccount
        {
            // Backed directly by the New button's visibility. False collapses the button, so it
            // takes no layout space.
            get { return btnNew.Visibility == System.Windows.Visibility.Visible; }
            set { btnNew.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            AccountCreator dlg = new AccountCreator();
            bool? ok = dlg.ShowDialog();
            // A cancelled or closed dialog returns false or null, and nothing happens.
            if (ok.HasValue && ok.Value == true)
            {
                object account = dlg.Account;
                // The new account is found again by switching to its search type and querying its
                // name; a user is looked up by login instead.
                if (account is DalviLin.Data.Organization)
                {
                    cboSearchType.SelectedItem = T._(16, "Organizations");
                    txtQuery.Text = ((DalviLin.Data.Organization)account).Name;
                    DoFind();
                }
                else if (account is DalviLin.Data.School)
                {
                    cboSearchType.SelectedItem = T._(15, "Schools");
                    txtQuery.Text = ((DalviLin.Data.School)account).Name;
                    DoFind();
                }
                else if (account is DalviLin.Data.Company)
                {
                    cboSearchType.SelectedItem = T._(17, "Companies");
                    txtQuery.Text = ((DalviLin.Data.Company)account).Name;
                    DoFind();
                }
                else if (account is DalviLin.Data.User)
                {
                    cboSearchType.SelectedItem = T._(11, "User Logins");
                    txtQuery.Text = ((DalviLin.Data.User)account).Login;
                    DoFind();
                }
            }
        }
        /// <summary>
        /// Removes the shown panels only; the query text and search type are kept.
        /// </summary>
        public void Clear()
        {
            grdFilterResults.Children.Clear();
        }
    }
}
