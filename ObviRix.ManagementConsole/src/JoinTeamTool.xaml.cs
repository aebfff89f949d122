/*
 * Edits which of a professional member's company teams the member belongs to, then sends the
 * chosen set as one UpdateMemberTeams command. Loading runs as a chain. Refreshing the company's
 * teams leads to LoadTeams, which copies them into availableTeams and refreshes the member's
 * teams. ApplyMemberTeams then moves the member's teams into joinedTeams and builds both panels.
 * JoinTeam and LeaveTeam move one team between the two lists, and the panels read the lists
 * through the getter methods. After OK, a completed command triggers another refresh of the
 * member's teams, and the window closes when that refresh finishes.
 */
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    public partial class JoinTeamTool : Window
    {
        private bool      busy = false;
        private readonly  Company              company;
        private readonly  User                 member;
        /// <summary>
        /// These two lists hold the dialog's working state; nothing is sent to the server until
        /// ok_Click runs.
        /// </summary>
        private readonly  List<Team>           joinedTeams   = new List<Team>();
        private readonly  List<Team>           availableTeams = new List<Team>();

        public JoinTeamTool(User member) 
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, tileImage);

            this.DataContext = member;
            this.member      = member;
            this.company     = member.AsProfessionalUser.Company;

            LoadCompanyTeams();
        }

        private void LoadCompanyTeams()
        {
            // The handler is attached before Refresh so that a completion raised during the call
            // is still caught. It removes itself in CompanyTeamsLoaded, so later refreshes do not
            // start the load again.
            company.Teams.RequestItemsCompleted += CompanyTeamsLoaded;
            company.Teams.Refresh();
        }

        private void CompanyTeamsLoaded(object sender, EventArgs e)
        {
            company.Teams.RequestItemsCompleted -= CompanyTeamsLoaded;
            // The rest of the chain runs on the Dispatcher because it fills lists that the UI
            // panels read.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)LoadTeams);
        }

        private void TeamsLoaded(object sender, EventArgs e)
        {
            // The handler detaches itself so that the ok_Click refresh does not run
            // ApplyMemberTeams a second time.
            member.AsProfessionalUser.Teams.RequestItemsCompleted -= TeamsLoaded;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)ApplyMemberTeams);
        }

        private void UpdateTeamLists()
        {
            // Each panel gets a getter rather than a list, so a Refresh on the panel reads the
            // current contents of joinedTeams or availableTeams.
            ManagedCollection<Team> teams = new ManagedCollection<Team>(CommandType.NONE, string.Empty, GetJoinedTeams);
            myTeams.Child        = new CollectionPanel(teams, typeof(TeamWithManagerPanel), new Action(T.U(407), LeaveTeam));

            teams                = new ManagedCollection<Team>(CommandType.NONE, string.Empty, GetAvailableTeams);            
            otherTeams.Child     = new CollectionPanel(teams, typeof(TeamWithManagerPanel), new Action(T.U(71), JoinTeam));
            // The progress message stays visible during the whole load chain and is hidden only
            // once both panels exist.
            progressMsg.Visibility = Visibility.Collapsed;
        }

        private void LeaveTeam(object sender, ActionArgs e)
        {
            // The team is moved and the target list is re-sorted. The panel that gained the team
            // is refreshed with it, and the panel that lost it is refreshed without an argument.
            availableTeams.Add((Team)e.DataContext);
            // List.Sort without a comparer needs Team to be comparable, or it throws
            // InvalidOperationException.
            availableTeams.Sort();

            joinedTeams.Remove((Team)e.DataContext);

            ((CollectionPanel)otherTeams.Child).Refresh(e.DataContext);
            ((CollectionPanel)myTeams.Child).Refresh();
        }

        private void JoinTeam(object sender, ActionArgs e) 
        {
            joinedTeams.Add((Team)e.DataContext);
            joinedTeams.Sort();

            availableTeams.Remove((Team)e.DataContext);
      
            ((CollectionPanel)myTeams.Child).Refresh(e.DataContext);
            ((CollectionPanel)otherTeams.Child).Refresh();
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are disabled and busy is set, so the command cannot be sent twice and
            // the window cannot close while it is pending.
            busy                      = true;
            ok.IsEnabled              = false;
            cancel.IsEnabled          = false;
            progressMsg.Text          = T.U(408);
            progressMsg.Visibility    = Visibility.Visible;

            Command command = new Command
            {
                Critical = true,
                Priority = CommandPriority.High,
                CommandType = CommandType.UpdateMemberTeams,
            };

            command.SetParamByName(T.U(409), member.ID.ToString());

            StringBuilder teamIDs = new StringBuilder();

            // T.U(78) is appended after each ID; TrimEnd then removes a trailing ','. With no
            // teams joined, an empty list is sent.
            foreach (Team team in joinedTeams) teamIDs.Append(team.ID + T.U(78));

            command.SetParamByName(T.U(410), teamIDs.ToString().TrimEnd(','));

            DataClientQueue.Add(command, CommandFinished);
        }

        private void CommandFinished(Command command)
        {
            if (command.Status == CommandStatus.Complete)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)LeaveAccount);
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void JoinTeamTool_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = busy;
        }

        private void LoadTeams()
        {
            // availableTeams starts with every company team; ApplyMemberTeams later takes out the
            // ones the member already belongs to.
            foreach (Team team in company.Teams)
            {
                availableTeams.Add(team);
            }

            member.AsProfessionalUser.Teams.RequestItemsCompleted += TeamsLoaded;
            member.AsProfessionalUser.Teams.Refresh();
        }
        private void ApplyMemberTeams() 
        {
            // A member team that is missing from the company list is still added to joinedTeams,
            // because Remove just returns false.
            foreach (Team team in member.AsProfessionalUser.Teams)
            {
                availableTeams.Remove(team);
                joinedTeams.Add(team);
            }

            UpdateTeamLists();           
        }

        private Team[] GetJoinedTeams()
        {
            // ToArray hands the panel a copy, so the panel cannot change the working list.
            return joinedTeams.ToArray();
        }

        private Team[] GetAvailableTeams()
        {
            return availableTeams.ToArray();
        }

        private void LeaveAccount()
        {
            // The member's teams are read again after the update, and the window closes only when
            // that refresh completes.
            member.AsProfessionalUser.Teams.RequestItemsCompleted += TeamsAdded;
            member.AsProfessionalUser.Teams.Refresh();
        }

        private void TeamsAdded(object sender, EventArgs e) 
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)CloseAfterUpdate);
        }

        private void CloseAfterUpdate()
        {
            // TeamsAdded is detached here, on the Dispatcher, rather than inside the event handler
            // itself.
            member.AsProfessionalUser.Teams.RequestItemsCompleted -= TeamsAdded;

            busy              = false;
            // busy is cleared before DialogResult is set, because setting DialogResult starts a
            // close that JoinTeamTool_Closing would otherwise cancel.
            DialogResult      = true;  
        }
    }
}
