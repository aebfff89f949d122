/*
 * Runs a dialog that creates a new team or edits an existing one for a company. It fills a manager
 * selector, loads the company's employees and, when editing, the team's members, then lets the
 * user move users between the lists `blinded` and `visible` before saving. Loading is chained
 * through completion events: the employee refresh leads to AddTop, which either builds the two
 * list panels at once or first waits for the member refresh and UpdateTeams. Saving queues one
 * CreateOrUpdateTeam command, and its callback reloads the team and, when the team has a manager,
 * that manager's teams before closing with a true result. The `waiting` flag is shared by OnSave,
 * its callbacks and OnClosing, and keeps the window open while a save is pending.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using DalviLin.WCF.PortalService;
using DalviLin.Data;

using Allador.Util;

using DalviLin.Controls;

using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    using StringResources = Resources.StringResources;

    public partial class TeamEditor : System.Windows.Window
    {
        /// <summary>
        /// Company whose managers and employees are offered; assigned only in the constructors and
        /// read by manager population, employee loading and OnSave.
        /// </summary>
        internal readonly Company company;
        /// <summary>
        /// Null while creating; otherwise the team being edited, and after a successful save the
        /// team reloaded by the ID in the command result, which the Team property returns.
        /// </summary>
        internal Team team = null;

        /// <summary>
        /// Users not sent with the save; starts as every company employee, minus the team's members
        /// when editing.
        /// </summary>
        internal readonly List<User> blinded = new List<User>();
        /// <summary>
        /// Users whose IDs are sent as VisibleUserIDs on save; starts as the team's members when
        /// editing, otherwise empty.
        /// </summary>
        internal readonly List<User> visible = new List<User>();

        /// <summary>
        /// True from the moment a save command is queued until it fails or the dialog result is
        /// set; OnClosing cancels any close while it is true.
        /// </summary>
        internal bool waiting = false;

        public TeamEditor(string dialogTitle, Company company)
        {
            InitializeComponent();

            label.Content = dialogTitle;

            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, icon_maximized);

            this.company = company;

            OnManagerSelectorPopulating();

            LoadEmployees();

            // Labels the save button for creation; team stays null here, so OnSave sends no ID
            // parameter.
            save.Content = StringResources.id_LS_CREATE;
        }

        public TeamEditor(Team team)
        {
            InitializeComponent();

            this.company = team.Company;

            // Falls back to the manager's company when the team carries none, because both the
            // manager selector and employee loading read this.company.
            if (this.company == null && team.Manager != null)
            {
                this.company = team.Manager.Company;
            }

            this.team = team;

            label.Content = StringResources.id_LS_EDIT_TEAM;

            // Runs after this.team is set so that the current manager can be preselected.
            OnManagerSelectorPopulating();

            teamTitle.Text = team.Name;

            LoadEmployees();
        }

        // load

        private void OnManagerSelectorPopulating()
        {
            // Administrators and company admins pick any of the company's managers; other users
            // see only their own name, and OnSave sends their own ID because the selector is
            // collapsed.
            if (DalviLin.Data.User.Current.UserType == UserType.Administrator ||
                DalviLin.Data.User.Current.AsProfessionalUser.IsCompanyAdmin)
            {
                Company company = this.company;

                foreach (User manager in company.Managers)
                {
                    managers.Items.Add(manager);

                    // Matches the edited team's manager right after Add, so the last index is the
                    // matching entry.
                    if (this.team != null && this.team.Manager != null && manager == this.team.Manager.User)
                    {
                        managers.SelectedIndex = managers.Items.Count - 1;
                    }
                }
            }
            else
            {
                managers.Visibility = Visibility.Collapsed;
                managerDisplayName.Text = DalviLin.Data.User.Current.DisplayName;
                managerDisplayName.Visibility = Visibility.Visible;
            }
        }

        private void LoadEmployees()
        {
            // Subscribe before Refresh so the completion is not missed; the handler unsubscribes
            // itself, making this a one-shot load.
            this.company.Employees.RequestItemsCompleted += new EventHandler(OnInitialLoadEmployeesCompleted);
            this.company.Employees.Refresh();
        }

        private void OnInitialLoadEmployeesCompleted(object source, EventArgs e)
        {
            // Removing a newly built delegate works because delegates for the same method on the
            // same instance compare equal.
            this.company.Employees.RequestItemsCompleted -= new EventHandler(OnInitialLoadEmployeesCompleted);
            // Continues on the window's dispatcher thread, since AddTop fills the lists and may go
            // on to build the panels.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate { AddTop(); });
        }

        private void OnLoadTeamMembersCompleted(object source, EventArgs e)
        {
            team.Members.RequestItemsCompleted -= new EventHandler(OnLoadTeamMembersCompleted);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate { UpdateTeams(); });
        }

        /// <summary>
        /// Each ManagedCollection is given a loader delegate returning an array copy of one list.
        /// The blindedUsers panel is fed from `visible` and offers Add; the visibleUsers panel is
        /// fed from `blinded` and offers Remove.
        /// </summary>
        private void AddEmployees()
        {
            ManagedCollection<User> blindedCollection = new ManagedCollection<User>(CommandType.Null,
                                                                                    "",
                                                                                    LoadVisible);
            blindedUsers.Child = new CollectionPanel(blindedCollection,
                                                        typeof(UserPanel),
                                                        new Action(StringResources.id_LS_ADD, OnAdd));

            ManagedCollection<User> visibleCollection = new ManagedCollection<User>(CommandType.Null,
                                                                                        "",
                                                                                        LoadBlinded);
            visibleUsers.Child = new CollectionPanel(visibleCollection,
                                                        typeof(UserPanel),
                                                        new Action(StringResources.id_LS_REMOVE, OnRemove));

            // visibleTitle doubles as the waiting message during a save, so it starts hidden.
            visibleTitle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Both lists are changed before either panel refreshes, so each loader returns the new
        /// contents.
        /// </summary>
        private void OnAdd(object source, ActionArgs e)
        {
            blinded.Add((User)e.DataContext);
            blinded.Sort();
            visible.Remove((User)e.DataContext);

            ((CollectionPanel)visibleUsers.Child).Refresh(e.DataContext);
            ((CollectionPanel)blindedUsers.Child).Refresh();
        }

        /// <summary>
        /// Mirror of OnAdd: moves the clicked user from `blinded` back to `visible`, keeping
        /// `visible` sorted.
        /// </summary>
        private void OnRemove(object source, ActionArgs e)
        {
            visible.Add((User)e.DataContext);
            visible.Sort();
            blinded.Remove((User)e.DataContext);

            ((CollectionPanel)blindedUsers.Child).Refresh(e.DataContext);
            ((CollectionPanel)visibleUsers.Child).Refresh();
        }

        public Team Team
        {
            get
            {
                return team;
            }
        }

        // events

        private void OnSave(object source, RoutedEventArgs e)
        {
            // With managers present, OnManagersLayoutUpdated usually selects one, so this mainly
            // catches an empty manager list; it also guards the cast to User further down.
            if (managers.Visibility == Visibility.Visible && managers.SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show(StringResources.id_ED_EMPTY_TEAM_MANAGER, StringResources.id_LS_WARNING, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            // Whitespace-only names count as empty; the trimmed name is what gets sent.
            if (teamTitle.Text.Trim().Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(StringResources.id_ED_EMPTY_NAME, StringResources.id_LS_WARNING, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                teamTitle.Focus();
                return;
            }

            // From here until the callback, OnClosing refuses to close and both buttons are
            // disabled, so the command cannot be queued twice.
            waiting = true;

            save.IsEnabled = false;
            reset.IsEnabled = false;
            visibleTitle.Text = StringResources.id_LS_WAITING;
            visibleTitle.Visibility = Visibility.Visible;

            Command command = new Command();

            command.Critical = true;
            command.Priority = CommandPriority.Normal;
            command.CommandType = CommandType.CreateOrUpdateTeam;

            // Only an edit sends ID; a new team goes out without one.
            if (team != null)
            {
                command.SetParamByName("ID", team.ID.ToString());
            }
            
            command.SetParamByName("CompanyID", company.ID.ToString());

            if (managers.Visibility == Visibility.Visible)
            {
                command.SetParamByName("ManagerID", ((User)managers.SelectedItem).ID.ToString());
            }
            else
            {
                command.SetParamByName("ManagerID", DalviLin.Data.User.Current.ID.ToString());
            }

            command.SetParamByName("Name", teamTitle.Text.Trim());

            // Example: visible users with IDs A and B build "A,B,", which TrimEnd turns into
            // "A,B"; an empty `visible` sends an empty string.
            System.Text.StringBuilder userIDs = new System.Text.StringBuilder();

            foreach (User user in visible)
            {
                userIDs.Append(user.ID + ",");
            }

            command.SetParamByName("VisibleUserIDs", userIDs.ToString().TrimEnd(','));

            // OnSaveCompleted hands all its work to the Dispatcher before touching the window or
            // its fields.
            DataClientQueue.Add(command, new CommandHandler(OnSaveCompleted));
        }

        private void OnSaveCompleted(Command command)
        {
            // On any other status waiting is cleared and save and reset are enabled again.
            if (command.Status == CommandStatus.Complete)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate { OnSaveUpdateCompleted(command); });
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    waiting = false;
                    save.IsEnabled = true;
                    reset.IsEnabled = true;
                    visibleTitle.Visibility = Visibility.Collapsed;
                });
            }
        }

        private void OnUpdateManagedTeamsCompleted(object source, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate { OnUpdateManagedTeamsUI(); });
        }

        private void OnReset(object source, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; reset is disabled while waiting, so
            // OnClosing does not cancel this.
            this.DialogResult = false;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Blocks any close, including one caused by setting DialogResult, while a save is
            // pending; this is why the callbacks clear waiting before setting DialogResult.
            e.Cancel = waiting;
            base.OnClosing(e);
        }

        /// <summary>
        /// Selects the first manager whenever none is chosen, which covers new teams and teams
        /// whose manager is not in the list.
        /// </summary>
        private void OnManagersLayoutUpdated(object source, EventArgs e)
        {
            if (managers.SelectedItem == null && managers.Items.Count > 0)
            {
                managers.SelectedItem = managers.Items[0];
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            teamTitle.Focus();
        }

        // methods

        private void AddTop()
        {
            // Every employee starts in `blinded`; members are moved out later by UpdateTeams.
            foreach (User visibleEmployee in company.Employees)
            {
                blinded.Add(visibleEmployee);
            }

            if (this.team != null)
            {
                // When editing, the panels are built only after the members load, so they open
                // with the split already made.
                this.team.Members.RequestItemsCompleted += new EventHandler(OnLoadTeamMembersCompleted);
                this.team.Members.Refresh();
            }
            else
            {
                AddEmployees();
            }
        }

        private void UpdateTeams()
        {
            foreach (User member in this.team.Members)
            {
                // Remove finds the employee by equality; a member not found among the employees is
                // still added to `visible`.
                blinded.Remove(member);
                visible.Add(member);
            }

            AddEmployees();
        }

        private User[] LoadBlinded()
        {
            return blinded.ToArray();
        }

        private User[] LoadVisible()
        {
            return visible.ToArray();
        }

        private void OnSaveUpdateCompleted(Command command)
        {
            // Reloads the team from the first object ID in the command result, so after creating,
            // the Team property returns the stored team instead of null.
            this.team = DalviLin.Data.Team.LoadById(new Guid(command.Objects[0].ID));
            this.team.Members.Refresh();

            if (this.team.Manager != null)
            {
                // The dialog closes only when the manager's team list has finished refreshing.
                this.team.Manager.ManagedTeams.RequestItemsCompleted += new EventHandler(OnUpdateManagedTeamsCompleted);
                this.team.Manager.ManagedTeams.Refresh();
            }
            else
            {
                // Clear waiting first, or OnClosing would cancel the close that setting
                // DialogResult triggers.
                waiting = false;
                this.DialogResult = true;
            }
        }

        private void OnUpdateManagedTeamsUI()
        {
            this.team.Manager.ManagedTeams.RequestItemsCompleted -= new EventHandler(OnUpdateManagedTeamsCompleted);

            // Calls InvalidateTeams only on users sent as visible; users moved out of `visible`
            // are not included.
            foreach (User user in visible)
            {
                user.AsProfessionalUser.InvalidateTeams();
            }

            // Cleared before DialogResult for the same reason as in OnSaveUpdateCompleted.
            waiting = false;
            this.DialogResult = true;
        }
    }
}
