using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalviLin.Runtime;
using Allador.Util;
using DalviLin.Data;
using System.Windows.Forms;
using System.Windows.Threading;
using Action = Allador.Util.Action;
namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for ManageAccountLookup.xaml
	/// </summary>
	public partial class ManageAccountLookup : System.Windows.Controls.UserControl, IVisibilityTransition
	{
		/// <summary>
		/// Runs InitializeComponent first because the named element accountLookup is assigned
		/// there. It then gives the lookup control GenerateActions, so the control asks this class
		/// for the context menu entries of whatever item is active.
		/// </summary>
		public ManageAccountLookup()
		{
			this.InitializeComponent();
			accountLookup.GenerateActionsHandler = GenerateActions;
		}

		/// <summary>
		/// Begins the FadeIn storyboard from the control's resources, then calls DoFind(true). The
		/// lookup therefore searches again each time the view is shown.
		/// </summary>
		public void MakeVisible()
		{
			(Resources["FadeIn"] as Storyboard).Begin(this);
			accountLookup.DoFind(true);
		}

		public void MakeInvisible()
		{
			(Resources["FadeOut"] as Storyboard).Begin(this);
		}

		/// <summary>
		/// Static, so every instance shares the last value. Only DoLogin, CreateProxyLogin and
		/// DisplayAccount set it, each storing the item the chosen entry acted on.
		/// </summary>
		public static object SelectedAccount { get; private set; }

		#region custom context menu items

		/// <summary>
		/// Picks entries by the runtime type of the active item: User, School or anything else. Any
		/// other type gets one entry named after its class; an item of class Foo gives "View Foo
		/// Information".
		/// </summary>
		private Action[] GenerateActions(object activeDataContext)
		{
			List<Action> actions = new List<Action>();
			if (activeDataContext is User)
			{
				// A deleted user gets only the reactivate entry, plus the client support entry
				// added below.
				if ((activeDataContext as User).Deleted)
					actions.Add(new Action("Return User to Active Status", ActivateUser));
				else
				{
					// The label word is University when Owner is a School with HigherEd set,
					// School when it is a School without it, and Organization for any other Owner
					// type.
					if ((activeDataContext as User).Owner != null)
						actions.Add(new Action(String.Format("Remove From {0}", (activeDataContext as User).Owner is School ? ((activeDataContext as User).Owner as School).HigherEd ? Lingo.University : Lingo.School : Lingo.Organization), CreateProxyLogin));
					actions.Add(new Action("View Login History", ViewHistory));
					// For a user with no owner, an academic user with no Organization gets the
					// University label and one with an Organization gets the Organization label. A
					// non-academic user gets University. All three call AddToOwner.
					if ((activeDataContext as User).Owner == null)
					{
						if ((activeDataContext as User).IsAcademicUser)
						{
							if ((activeDataContext as User).AsAcademicUser.Organization == null)
								actions.Add(new Action("Add To " + Lingo.University, AddToOwner));
							else
								actions.Add(new Action("Add To " + Lingo.Organization, AddToOwner));
						}
						else
							actions.Add(new Action("Add To " + Lingo.University, AddToOwner));
					}
					// Reaches through AsAcademicUser.School for the label, so a staff user with an
					// owner is read as an academic user with a School. The entry shares AddToOwner
					// with the "Add To" entries.
					if ((activeDataContext as User).Owner != null && (activeDataContext as User).UserType == UserType.Staff)
					{
						actions.Add(new Action("Manage Security Role in " + ((activeDataContext as User).AsAcademicUser.School.HigherEd ? Lingo.University : Lingo.School), AddToOwner));
					}
					actions.Add(new Action("Permanently Delete Account", DeleteUser));
				}
				// Tests the signed-in user, not the selected one, and is added for deleted and
				// active users alike.
				if (User.Current.UserType == UserType.ClientSupport)
					actions.Add(new Action("Login As This User (Use Caution)", DisplayAccount));
			}
			else if (activeDataContext is School)
			{
				actions.Add(new Action(String.Format("View {0} Information", (activeDataContext as School).HigherEd ? Lingo.University : Lingo.School), CreateProxyLogin));
				// Only a school with no Organization gets the add and move entries; any other
				// school gets just the view entry.
				if ((activeDataContext as School).Organization == null)
				{
					actions.Add(new Action("Add To " + Lingo.Organization, AddToOrganization));
					actions.Add(new Action(String.Format("Move {0} to Different Organization", (activeDataContext as School).HigherEd ? Lingo.University : Lingo.School), MoveSchool));
				}
			}
			else
				actions.Add(new Action(String.Format("View {0} Information", activeDataContext.GetType().Name), CreateProxyLogin));
			return actions.ToArray();
		}

		/// <summary>
		/// MessageBoxDefaultButton.Button2 makes No the default, so pressing Enter does not delete.
		/// Only a Yes answer queues the command, with DeleteUserHandler as its callback.
		/// </summary>
		private void DeleteUser(object sender, ActionArgs args)
		{
			if (MessageBox.Show(string.Format("Are you sure that you want to delete {0} account? This cannot be un-done!", (args.DataContext as User).DisplayName), Lingo.DalviLin, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
			{
				DalviLin.WCF.PortalService.Command command = new DalviLin.WCF.PortalService.Command();
				command.Critical = true;
				command.Priority = DalviLin.WCF.PortalService.CommandPriority.Critical;
				command.CommandType = DalviLin.WCF.PortalService.CommandType.DeleteUser;
				command.SetParamByName("userID", (args.DataContext as User).ID.ToString());
				DalviLin.Data.DataClientQueue.Add(command, DeleteUserHandler);
			}
		}

		/// <summary>
		/// Uses BeginInvoke on accountLookup's dispatcher, so the UI work is queued there. Only
		/// Complete refreshes and reports; any other status shows nothing.
		/// </summary>
		private void DeleteUserHandler(DalviLin.WCF.PortalService.Command command)
		{
			accountLookup.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
			{
				if (command.Status == DalviLin.WCF.PortalService.CommandStatus.Complete)
				{
					accountLookup.DoFind(true);
					MessageBox.Show("Account deleted.", Lingo.DalviLin, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			});
		}
		
		/// <summary>
		/// The login parameter has leading '?' characters removed, so "??abc" is sent as "abc".
		/// command2 is the same object as command.
		/// </summary>
		private void ActivateUser(object sender, ActionArgs args)
		{
			DalviLin.WCF.PortalService.Command command = new DalviLin.WCF.PortalService.Command();
			command.Critical = true;
			command.Priority = DalviLin.WCF.PortalService.CommandPriority.Critical;
			command.CommandType = DalviLin.WCF.PortalService.CommandType.ActivateUser;
			command.SetParamByName("userID", (args.DataContext as User).ID.ToString());
			command.SetParamByName("login", (args.DataContext as User).Login.TrimStart('?'));
			DalviLin.WCF.PortalService.Command command2 = command;
			DalviLin.Data.DataClientQueue.Add(command2, ActivateUserHandler);
		}

		/// <summary>
		/// Failed shows a warning. Complete purges the User by the userID read back from the
		/// command, then reports and refreshes. Any other status does nothing.
		/// </summary>
		private void ActivateUserHandler(DalviLin.WCF.PortalService.Command command)
		{
			accountLookup.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
			{
				if (command.Status == DalviLin.WCF.PortalService.CommandStatus.Failed)
				{
					MessageBox.Show("Unable to activate account.", Lingo.DalviLin, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else if (command.Status == DalviLin.WCF.PortalService.CommandStatus.Complete)
				{
					User.Purge(new Guid(command.GetParamByName("userID")));
					MessageBox.Show("Account active.", Lingo.DalviLin, MessageBoxButtons.OK, MessageBoxIcon.Information);
					accountLookup.DoFind(true);
				}
			});
		}

		/// <summary>
		/// ShowDialog returns a nullable bool, and only an explicit true refreshes the list. This
		/// call uses DoFind() with no argument, unlike the DoFind(true) calls after deletion and
		/// activation.
		/// </summary>
		private void AddToOwner(object sender, ActionArgs args)
		{
			JoinToOwner joinToOwner = new JoinToOwner(args.DataContext as User, false);
			var result = joinToOwner.ShowDialog();
			if (result.HasValue && result.Value)
				accountLookup.DoFind();
		}

		private void AddToOrganization(object sender, ActionArgs args)
		{
			JoinToOrganization joinToOrganization = new JoinToOrganization(args.DataContext as School);
			var result = joinToOrganization.ShowDialog();
			if (result.HasValue && result.Value)
				accountLookup.DoFind();
		}

		/// <summary>
		/// currentOrgID holds the school's own ID. It is compared with the destination so the
		/// school is not moved onto itself. A null result from FindSchool.DoFindSchool ends the
		/// method with no message.
		/// </summary>
		private static void MoveSchool(object sender, ActionArgs args)
		{
			Guid currentOrgID = (args.DataContext as School).ID;
			School destinationOrg = FindSchool.DoFindSchool();
			if (destinationOrg != null)
			{
				if (currentOrgID == destinationOrg.ID)
					MessageBox.Show("The destination is the same as the current organization.", Lingo.DalviLin);
				else
				{
					if(MessageBox.Show("Are you sure you want to move the " + Lingo.School + " '" + (args.DataContext as School).Name + "' to " + Lingo.Organization + " '" + destinationOrg.Name + "'?\r\n\r\nAny association this school may have with " + destinationOrg.Name + " will be removed, however associations that " + (args.DataContext as School).Name + " has for programs (such as Services and Collateral) will not be affected. If this school had any " + Lingo.InstitutionalProfiles + " asssociated with it, then the school association will be changed to " + destinationOrg.Name + ". The destination organization should re-use the associated profile when defining logon credentials for accounts associated with this " + Lingo.School + ".", Lingo.DalviLin, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK)
					{
						// Marked Critical like the other commands but given no Priority, so the
						// priority keeps whatever value the constructor gives it.
						DalviLin.WCF.PortalService.Command command = new DalviLin.WCF.PortalService.Command()
						{
							CommandType = DalviLin.WCF.PortalService.CommandType.ChangeEstablishmentOwner,
							Critical = true
						};
						command.SetParamByName("establishmentID", currentOrgID.ToString());
						command.SetParamByName("ownerID", destinationOrg.ID.ToString());
						DalviLin.Data.DataClientQueue.Add(command, MoveSchoolHandler);
					}
				}
			}
		}

		/// <summary>
		/// Complete and Failed show their message through Dispatcher.CurrentDispatcher, the
		/// dispatcher of whichever thread runs this handler. Failed shows the failReason parameter.
		/// New and Pending throw ArgumentOutOfRangeException, and any other status falls through
		/// silently.
		/// </summary>
		private static void MoveSchoolHandler(DalviLin.WCF.PortalService.Command command)
		{
			switch (command.Status)
			{
				case DalviLin.WCF.PortalService.CommandStatus.Complete:
					Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)(() => MessageBox.Show("The " + Lingo.School + " as been moved to the new " + Lingo.Organization + ".", Lingo.DalviLin)));
					break;
				case DalviLin.WCF.PortalService.CommandStatus.Failed:
					Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)(() => MessageBox.Show(command.GetParamByName("failReason"), Lingo.DalviLin, MessageBoxButtons.OK, MessageBoxIcon.Error)));
					break;
				case DalviLin.WCF.PortalService.CommandStatus.New:
				case DalviLin.WCF.PortalService.CommandStatus.Pending:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Queues the UserHistory dialog on the dispatcher instead of opening it directly. It
		/// therefore opens after the current dispatcher work, such as the menu click, has finished.
		/// </summary>
		private void ViewHistory(object sender, ActionArgs args)
		{
			accountLookup.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
			{
				UserHistory userHistory = new UserHistory(args.DataContext as User);
				userHistory.ShowDialog();
			});
		}

		/// <summary>
		/// Records the item, clears DefaultEstablishment and then displays the item. Any
		/// establishment set by an earlier CreateProxyLogin does not carry over.
		/// </summary>
		private static void DoLogin(object sender, ActionArgs args)
		{
			SelectedAccount = args.DataContext;
			ManagementConsole.DefaultEstablishment = null;
			ManagementConsole.Display(args.DataContext);
		}

		/// <summary>
		/// The as cast sets DefaultEstablishment to the item when it is an Establishment and to
		/// null otherwise, so choosing a User clears it.
		/// </summary>
		private static void CreateProxyLogin(object sender, ActionArgs args)
		{
			SelectedAccount = args.DataContext;
			ManagementConsole.DefaultEstablishment = SelectedAccount as Establishment;
			ManagementConsole.Display(args.DataContext);
		}

		/// <summary>
		/// Passes the item wrapped in a one-element array rather than the bare item.
		/// DefaultEstablishment is left as it was.
		/// </summary>
		private static void DisplayAccount(object sender, ActionArgs args)
		{
			SelectedAccount = args.DataContext;
			ManagementConsole.Display(new object[] { args.DataContext });
		}

		#endregion
	}
}
