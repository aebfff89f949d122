/*
 * Shows one user as a panel: type and owner text, one link per supplied action and, for
 * professional users, a list of team panels that each carry a remove link.
 * EmployeePanel_EndGetItems rebuilds the team list. It runs at construction, on Loaded, after a
 * successful join dialog, on ResumeCommands and whenever the user's team collection reports a
 * finished request. A started request only changes the status text. Collection events are passed
 * to the dispatcher before any control is touched, and rebuilds are skipped while commands are
 * suspended.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

using Allador.Util;

using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for EmployeePanel.xaml
    /// </summary>
    public partial class EmployeePanel : UserControl, IDataPanel
    {
        #region Private Fields
        /// <summary>
        /// While true, EmployeePanel_EndGetItems returns without touching the team list or the
        /// status text; it starts from the constructor argument.
        /// </summary>
        private bool _suspendCommands;
        /// <summary>
        /// Stays null unless the user is professional; Loaded and Unloaded are hooked only in that
        /// case, so their handlers can use this field without a null check.
        /// </summary>
        private readonly ProfessionalUser professional;
        #endregion

        #region Public Constructors
        public EmployeePanel(User u, bool suspendCommands, params Action[] actions)
        {
            InitializeComponent();

            if (u.IsProfessionalUser)
            {
                professional = u.AsProfessionalUser;
                // Handlers are attached here and again on Loaded; Loaded removes them first, so
                // the two attachments never stack.
                professional.Teams.RequestItemsStarted += new EventHandler(EmployeePanel_BeginGetItems);
                professional.Teams.RequestItemsCompleted += new EventHandler(EmployeePanel_EndGetItems);
                Loaded += new RoutedEventHandler(EmployeePanel_Loaded);
                Unloaded += new RoutedEventHandler(EmployeePanel_Unloaded);
            }            

            _suspendCommands = suspendCommands;
            this.DataContext = u;
            // Only the panel showing the account selected in ManageAccountLookup gets a gold glow
            // of size 15 on its type label.
            if (ManageAccountLookup.SelectedAccount == u)
            {
                OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
                glow.GlowColor = Color.FromRgb(0xFF, 0xD7, 0x00);
                glow.GlowSize = 15;
                userType.BitmapEffect = glow;
            }            
            // A professional user with no owner shows the unassigned text instead of its type;
            // every other user shows UserTypeString, and the separator is appended in both cases.
            content.Text = (u.IsProfessionalUser
                ? u.Owner == null
                    ? "management console.employee.unassigned"
                    : u.UserTypeString
                : u.UserTypeString) + "management console.employee.status and role separator";
            school.Text = u.Owner != null ? u.Owner.Name : "management console.employee.none assigned";
            foreach (Action a in actions)
            {
                LinkLabel lbl = new LinkLabel();
                // The action is carried in Tag so the shared click handler can recover which
                // action was clicked.
                lbl.Tag = a;
                lbl.Text = a.Title;
                lbl.HorizontalAlignment = HorizontalAlignment.Left;
                lbl.Width = double.NaN;
                lbl.Height = double.NaN;
                lbl.Margin = new Thickness(0, 0, 0, 0);
                lbl.Padding = new Thickness(0, 0, 0, 0);
                // A click passes this panel as sender and the displayed user as data; an action
                // with no handler does nothing.
                lbl.Click += new EventHandler(delegate(object sender, EventArgs e)
                {
                    Action clickedAction = (Action)((LinkLabel)sender).Tag;
                    if (clickedAction.ActionHandler != null)
                        clickedAction.ActionHandler(this, new ActionArgs(clickedAction, u));
                });
                actionList.Children.Add(lbl);
            }
            // With no actions the list is collapsed so it takes no space.
            actionList.Visibility = actionList.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Builds the team list immediately instead of waiting for a collection event; this is
            // skipped if commands start suspended.
            EmployeePanel_EndGetItems();
        }

        /// <summary>
        /// new EventHandler compares equal to the delegate attached earlier because delegate
        /// equality checks target and method, so these removals match.
        /// </summary>
        ~EmployeePanel()
        {
            if (professional != null)
            {
                professional.Teams.RequestItemsStarted -= new EventHandler(EmployeePanel_BeginGetItems);
                professional.Teams.RequestItemsCompleted -= new EventHandler(EmployeePanel_EndGetItems);
            }
        }

        private void EmployeePanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription however often Loaded fires;
            // removing a handler that is not attached does nothing.
            professional.Teams.RequestItemsStarted -= new EventHandler(EmployeePanel_BeginGetItems);
            professional.Teams.RequestItemsCompleted -= new EventHandler(EmployeePanel_EndGetItems);
            professional.Teams.RequestItemsStarted += new EventHandler(EmployeePanel_BeginGetItems);
            professional.Teams.RequestItemsCompleted += new EventHandler(EmployeePanel_EndGetItems);
            // Redraws in case the teams changed while the panel was detached.
            EmployeePanel_EndGetItems();
        }

        private void EmployeePanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops collection events from updating the panel while it is out of the visual tree.
            professional.Teams.RequestItemsStarted -= new EventHandler(EmployeePanel_BeginGetItems);
            professional.Teams.RequestItemsCompleted -= new EventHandler(EmployeePanel_EndGetItems);
        }

        /// <summary>
        /// true shows the update-teams text, used while a request runs; false shows the
        /// retrieve-teams text, used after each rebuild.
        /// </summary>
        private void EmployeePanel_BeginGetItems(bool loading)
        {
            statusMessage.Text = loading ? "management console.employee.update teams" : "management console.employee.retrieve teams";
        }
        #endregion

        #region Public Methods
        public void SuspendCommands()
        {
            // The team list stays as it is until ResumeCommands.
            _suspendCommands = true;
        }

        public void ResumeCommands()
        {
            _suspendCommands = false;
            // Catches up on any changes ignored while suspended.
            EmployeePanel_EndGetItems();
        }

        public void HideAction(string action)
        {
            // Matches by displayed title, so every label with that text is collapsed and no match
            // changes nothing; every child is a LinkLabel because only the constructor adds to
            // this list.
            foreach (LinkLabel l in actionList.Children)
                if (l.Text == action)
                    l.Visibility = Visibility.Collapsed;
        }
        #endregion

        private void EmployeePanel_EndGetItems()
        {
            if (!_suspendCommands)
            {
                // The list is cleared and rebuilt from the collection each time, so repeated calls
                // never duplicate panels.
                teams.Children.Clear();
                if (DataContext != null && ((User)DataContext).IsProfessionalUser)
                {
                    // Only a professional user has a team list.
                    foreach (Team t in ((User)DataContext).AsProfessionalUser.Teams)
                    {
                        // Each team panel gets its own remove action, which calls TeamPanel_Remove
                        // with that team as data.
                        TeamPanel p = new TeamPanel(t, new Action("management console.employee.remove team", new ActionHandler(TeamPanel_Remove)));
                        p.ShowManager = true;
                        teams.Children.Add(p);
                    }
                }
                // Resets the status text after every rebuild.
                EmployeePanel_BeginGetItems(false);
            }
        }

        private void TeamPanel_Remove(object sender, ActionArgs e)
        {
            User u = (User)DataContext;
            Team t = (Team)e.DataContext;
            string message;
            // The prompt differs when the panel shows the signed-in user.
            if (User.Current == u)
                message = string.Format("management console.employee.confirm remove own team", t.Name);
            else
                message = string.Format("management console.employee.confirm remove member team", u.DisplayName, t.Name);
            // Button2 makes No the default, so pressing Enter cancels; only Yes goes on.
            if (System.Windows.Forms.MessageBox.Show(message, "general title confirmation", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
            {
                // The command is queued as critical and immediate, carrying the team and user IDs
                // as text.
                Command cmd = new Command();
                cmd.Critical = true;
                cmd.Priority = CommandPriority.Immediate;
                cmd.CommandType = CommandType.UnenrollTeam;
                cmd.SetParamByName("management console.employee.team id param", t.ID.ToString());
                cmd.SetParamByName("management console.employee.user id param", u.ID.ToString());
                DataClientQueue.Add(cmd);
                // No redraw happens here; the panel updates through the team collection's request
                // events handled below.
                u.AsProfessionalUser.Teams.Refresh();
            }
        }
        private void joinTeam_Click(object sender, EventArgs e)
        {
            JoinTeamTool tool = new JoinTeamTool((User)DataContext);
            bool? dialogResult = tool.ShowDialog();
            // Only an explicit true result rebuilds; false or null leaves the list as it is.
            if (dialogResult.HasValue && dialogResult.Value) EmployeePanel_EndGetItems();
        }

        /// <summary>
        /// BeginInvoke runs the UI work on the panel's dispatcher thread, and the thread raising
        /// the event does not wait for it.
        /// </summary>
        private void EmployeePanel_BeginGetItems(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(EmployeePanel_ShowLoading));
        }

        private void EmployeePanel_EndGetItems(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(EmployeePanel_EndGetItems));
        }

        /// <summary>
        /// Wraps the call with true so it fits the parameterless ThreadStart delegate.
        /// </summary>
        private void EmployeePanel_ShowLoading()
        {
            EmployeePanel_BeginGetItems(true);
        }
    }
}
