/*
 * Shows a user's team access and, for managers, the teams they manage, each as a TeamPanel. For a
 * Manager the constructor subscribes to the managed-team list's request events. Those handlers
 * marshal to the UI thread to show an updating state and then rebuild the team panels. The actions
 * passed in become link labels that call their handler with the user. While commands are
 * suspended, team rebuilding stops until ResumeCommands rebuilds once.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DalviLin;
using DalviLin.Controls;
using DalviLin.WCF.PortalService;
using MB = System.Windows.Forms.MessageBox;
using Action = Allador.Util.Action;
using Allador.Util;
using DalviLin.Data;
namespace ObviRix.ManagementConsole
{
	public partial class ManagerPanel : UserControl, IDataPanel
	{
		/// <summary>
		/// Set only for Manager users; null otherwise, and the event wiring and finalizer check for
		/// that.
		/// </summary>
		readonly internal Manager _manager;
		bool _suspendCommands;

		public ManagerPanel(User u, bool suspendCommands, params Action[] actions)
		{
			InitializeComponent();

			if (u.UserType == UserType.Manager)
			{
				_manager = u.AsManager;
				_manager.ManagedTeams.RequestItemsStarted += new EventHandler(ManagedTeams_RequestItemsStarted);
				_manager.ManagedTeams.RequestItemsCompleted += new EventHandler(ManagedTeams_RequestItemsCompleted);
				// Unhooked while unloaded, so the team list does not keep a discarded panel alive.
				Loaded += delegate
				{
					_manager.ManagedTeams.RequestItemsStarted -= new EventHandler(ManagedTeams_RequestItemsStarted);
					_manager.ManagedTeams.RequestItemsCompleted -= new EventHandler(ManagedTeams_RequestItemsCompleted);
					_manager.ManagedTeams.RequestItemsStarted += new EventHandler(ManagedTeams_RequestItemsStarted);
					_manager.ManagedTeams.RequestItemsCompleted += new EventHandler(ManagedTeams_RequestItemsCompleted);
					UpdateTeams();
				};
				Unloaded += delegate
				{
					_manager.ManagedTeams.RequestItemsStarted -= new EventHandler(ManagedTeams_RequestItemsStarted);
					_manager.ManagedTeams.RequestItemsCompleted -= new EventHandler(ManagedTeams_RequestItemsCompleted);
				};
			}

			_suspendCommands = suspendCommands;
			DataContext = u;
			// A professional user with no owner reads as the company label; everyone else shows
			// their user type, followed by the "are" suffix.
			_accessType.Text = (u.IsProfessionalUser ? (u.Owner==null? Strings.UI_TEAMS_COMPANY: u.UserTypeString): u.UserTypeString) + " " + Strings.UI_TEAMS_ARE;
			_owner.Text = u.Owner != null ? u.Owner.Name : Strings.UI_PORTAL;

			foreach (Action action in actions)
			{
				LinkLabel labelLink = new LinkLabel();
					
				// The action rides in Tag, so the shared click handler can recover which action
				// was clicked.
				labelLink.Tag = action;
				labelLink.Text = action.Title;
				labelLink.HorizontalAlignment = HorizontalAlignment.Left;
				// NaN width and height let the label size to its text.
				labelLink.Width = Double.NaN;
				labelLink.Height = Double.NaN;
				labelLink.Margin = new Thickness(0,0,0,0);
				labelLink.Padding = new Thickness (0,0,0,0);
				labelLink.Click += new EventHandler(delegate(Object sender, System.EventArgs e)
				{
					Action act = (Action)((LinkLabel)sender).Tag;
					if (act.ActionHandler != null)
						act.ActionHandler(this, new ActionArgs(act, u));
				});

				_actions.Children.Add(labelLink);
			}

			// The action area collapses when no actions were passed.
			_actions.Visibility = _actions.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

			UpdateTeams();
		}

		~ManagerPanel()
		{
			if (_manager != null)
			{
				_manager.ManagedTeams.RequestItemsStarted -= new EventHandler(ManagedTeams_RequestItemsStarted);
				_manager.ManagedTeams.RequestItemsCompleted -= new EventHandler(ManagedTeams_RequestItemsCompleted);
			}
		}

		private void UpdateState(bool refreshing)
		{
			_state.Text = refreshing? Strings.RES_UPDATING: Strings.UI_TEAMS_CURRENT;
		}

		private void UpdateTeams()
		{
			if (!_suspendCommands)
			{
				// The panels are rebuilt from scratch, so repeated calls do not duplicate teams.
				_teams.Children.Clear();
				if (DataContext != null)
				{
					Action[] actions = new Action[0];

					// Edit and delete links are offered when the panel shows the current user, or
					// the current user is a portal administrator or company admin; otherwise the
					// team panels get no actions.
					if (DataContext == User.Current || User.Current.UserType == UserType.PortalAdministrator || User.Current.AsProfessionalUser.IsCompanyAdmin)
					{
						actions = new Action[] { new Action(Strings.UI_TEAM_EDIT, _edit), new Action(Strings.UI_TEAM_DELETE, _delete) };
					}

					foreach (Team t in ((User)DataContext).AsManager.ManagedTeams)
						_teams.Children.Add(new TeamPanel(t, actions));
				}
				UpdateState(false);
			}
		}

		private static void _edit(Object sender, ActionArgs e)
		{
			TeamEditor editor = new TeamEditor((Team)e.DataContext);
			editor.ShowDialog();
		}

		private void _delete(Object sender, ActionArgs e)
		{
			User u = (User)DataContext;
			Team t = (Team)e.DataContext;

			// No is the default button, so pressing Enter does not delete.
			if (MB.Show(String.Format(Strings.RES_DELETE_TEAM_NOTICE, t.Name), Strings.UI_TITLE, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
			{
				Command command = new Command();
				command.CommandType = CommandType.DeleteTeam;
				// A delete command marked critical and high priority is queued for the server.
				command.Critical = true;
				command.Priority = CommandPriority.High;

				command.SetParamByName(Strings.RES_TEAM_ID, t.ID.ToString());
				DataClientQueue.Add(command);

				// The team is also marked deleted and saved locally before the list is refreshed
				// and redrawn.
				t.Deleted = true;
				t.Save();

				u.AsManager.ManagedTeams.Refresh();
				UpdateTeams();
			}

		}

		private void ManagedTeams_RequestItemsStarted(Object sender, EventArgs e)
		{
			// The list raises this event on an arbitrary thread, so the UI update is posted to the
			// dispatcher without waiting.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate() { UpdateState(true); }));
		}

		private void ManagedTeams_RequestItemsCompleted(Object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate() { UpdateTeams(); }));
		}

		/// <summary>
		/// Stops team rebuilds, including those triggered by list events, until ResumeCommands.
		/// </summary>
		public void SuspendCommands()
		{
			_suspendCommands = true;
		}

		public void ResumeCommands()
		{
			_suspendCommands = false;
			UpdateTeams();
		}

		public void HideAction(string action)
		{
			// Hides every link whose text equals the given title; links with no match are left as
			// they are.
			foreach (LinkLabel l in _actions.Children)
			{
				if (l.Text == action) l.Visibility = Visibility.Collapsed;
			}
		}
	}
}
