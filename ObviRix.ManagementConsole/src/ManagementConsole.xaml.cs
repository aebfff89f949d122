/*
 * Shows a tabbed management view for an organization, school, company or user. The static Display
 * overloads build a target chain with the outermost owner first (for example Organization, School,
 * User). They release the locks held for the previous chain, queue lock requests for the new one,
 * and store the chain in static fields. The live instance is then reset on its dispatcher, and the
 * client content switches to this control. SetupTabControl uses the first target and the current
 * user's role to choose which tabs are visible, their headers and their data, then picks the tab
 * to select. Selecting a tab refreshes the single IDataControl panel inside it.
 */
using System;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ICSharpCode.SharpZipLib.Zip;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using MB = System.Windows.Forms.MessageBox;
using Allador.Util;
using DalviLin.Data;
namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for ManagementConsole.xaml
	/// </summary>
	public partial class ManagementConsole : UserControl, IDataControl, IVisibilityTransition
	{
		public ManagementConsole()
		{
			InitializeComponent();
			// Static handle to the most recently constructed console, so the static Display
			// methods can reach its tabs and dispatcher.
			_inst = this;
		}
		static Establishment _defaultEstablishment;
		public static Establishment DefaultEstablishment
		{
			get { return _defaultEstablishment; }
			set { _defaultEstablishment = value; }
		}

		// IVisibilityTransition members

		public void MakeVisible()
			{ ((Storyboard)Resources["fadeIn"]).Begin(this); }

		public void MakeInvisible()
			{ ((Storyboard)Resources["fadeOut"]).Begin(this); }

		/// <summary>
		/// Last non-null target found by SetupTabControl; the first Refresh after loading passes it
		/// to the panel and then clears it.
		/// </summary>
		Object _userObj;
		static ManagementConsole _inst;
		/// <summary>
		/// Target chain, outermost owner first; trailing slots may be null.
		/// </summary>
		static Object[] _targets;
		static String _defSelTab;
		/// <summary>
		/// Targets whose locks are currently held, so the next Display can free them.
		/// </summary>
		static Object[] _backup;
		/// <summary>
		/// Tab whose panel was last refreshed; Scroll skips the refresh while the selection still
		/// equals it.
		/// </summary>
		Object _targetSelected;
		bool _refreshOnLoad;

		void SetupTabControl()
		{
			if (_targets.Length > 0)
			{
				// Portal administrators, organization or school admins, and company admins count
				// as admin or higher; this flag gates most of the tabs below.
				bool isAdminOrHigher = (User.Current.UserType == UserType.PortalAdministrator);
				if (!isAdminOrHigher)
				{
					if (User.Current.IsAcademicUser)
						isAdminOrHigher = (User.Current.AsAcademicUser.IsOrgAdmin || User.Current.AsAcademicUser.IsSchoolAdmin);
					else
						isAdminOrHigher = User.Current.AsProfessionalUser.IsCompanyAdmin;
				}

				// Organization

				if (_targets[0] is Organization && isAdminOrHigher)
				{
					((Organization)_targets[0]).Refresh();
					_organization.DataContext = _targets[0];
					_organization.Visibility = Visibility.Visible;
				}
				else
					_organization.Visibility = Visibility.Collapsed;

				// School or Company

				if (_targets[0] is Establishment)
				{
					if (_targets[0] is School)
						_establishment.Header = ((School)_targets[0]).HigherEd ? Strings.UI_HIGHER_ED : Strings.UI_K12;
					else
						_establishment.Header = Strings.UI_COMPANY;
					((Establishment)_targets[0]).Refresh();
					_establishment.DataContext = _targets[0];
					_establishment.Visibility = Visibility.Visible;
				}
				else
					_establishment.Visibility = Visibility.Collapsed;

				// Communications, sponsor and teams tabs need an owning organization, school or
				// company in the first slot; a bare User or null collapses them.
				if (_targets[0] is Organization || _targets[0] is School || _targets[0] is Company)
				{
					_comms.DataContext = _targets[0];
					_comms.Visibility = Visibility.Visible;

					_sponsor.DataContext = _targets[0];
					_sponsor.Visibility = Visibility.Visible;

					_teams.DataContext = _targets[0];
					_teams.Visibility = (isAdminOrHigher || User.Current.UserType == UserType.Instructor || (User.Current.IsProfessionalUser && User.Current.UserType != UserType.Manager)) ? Visibility.Visible : Visibility.Collapsed;
				
					if (_targets[0] is Company)
					{
						_comms.Header = Strings.UI_COMMSEC_COMPANY;
						_sponsor.Header = Strings.UI_SPONSOR_COMPANY;
						_teams.Header = Strings.UI_TEAMS_COMPANY;
					}
					else
					{
						// School or Organization...

						bool higherEd = (_targets[0] is Organization)? ((Organization)_targets[0]).HigherEd: ((School)_targets[0]).HigherEd;
						_comms.Header = higherEd? Strings.UI_COMMSEC_HIGHER_ED: Strings.UI_COMMSEC_K12;
						_sponsor.Header = Strings.UI_SPONSOR_ACAD;
						_teams.Header = Strings.UI_TEAMS_ACAD;
					}
				}
				else
				{
					_comms.Visibility = Visibility.Collapsed;
					_sponsor.Visibility = Visibility.Collapsed;
					_teams.Visibility = Visibility.Collapsed;
				}

				// Below applies to either Org or Establishment

				if ((_targets[0] is Organization || _targets[0] is Establishment) && isAdminOrHigher)
				{
					_subscribers.DataContext = _targets[0];
					_subscribers.Visibility = Visibility.Visible;

					_payment.DataContext = _targets[0];
					_payment.Visibility = Visibility.Visible;

					_curricula.DataContext = _targets[0];
					_curricula.Visibility = Visibility.Visible;
				}
				else
				{
					// Non-admin managers and students still get the payment tab, unless the first
					// target is itself a User, as happens when the user has no owner.
					if (User.Current.UserType == UserType.Manager || User.Current.UserType == UserType.Student)
					{
						_payment.DataContext = _targets[0];
						_payment.Visibility = (_targets[0] is User) ? Visibility.Collapsed : Visibility.Visible;
					}
					else
						_payment.Visibility = Visibility.Collapsed;

					_subscribers.Visibility = Visibility.Collapsed;
					_curricula.Visibility = Visibility.Collapsed;
				}

				if (_targets[0] is User)
				{
					// User...

					_name.Content = Strings.UI_ABOUT_USER;
					_nameImg.Source = new BitmapImage(new Uri(Strings.RES_USER));
					_userItem.Visibility = Visibility.Visible;
					_userItem.DataContext = _targets[0];
					// View Profile in Preferences is useful for authorized users only
					if (User.Current.UserType == UserType.PortalAdministrator)
					{
						_profilePref.Visibility = Visibility.Visible;
						_profilePref.DataContext = _targets[0];
					}
					else _profilePref.Visibility = Visibility.Collapsed;
				}
				else
				{
					// Establishment...

					_name.Content = Strings.UI_ABOUT_ESTABLISHMENT;
					_nameImg.Source = new BitmapImage(new Uri(Strings.RES_ESTABLISHMENT));
					_userItem.Visibility = Visibility.Collapsed;
					_profilePref.Visibility = Visibility.Collapsed;
				}

				// The logo tab shows for any chain headed by a User, or for admins whatever the
				// target.
				if (_targets[0] is User || isAdminOrHigher)
				{
					_logo.DataContext = _targets[0];
					_logo.Visibility = Visibility.Visible;
				}
				else
					_logo.Visibility = Visibility.Collapsed;
			}
			
			// Set probe to object for which tab control should be positioned...


			Object probe = null;
	
			// Scans from the end for the innermost non-null target. For [Org, School, User] the
			// probe is the User; for [Company, User, null] it is also the User.
			for (int i = _targets.Length - 1; i >= 0; i--)
			{
				probe = _targets[i];
				if (probe != null) break;
			}

			Object sel = null; 

			//Choose what tab should be shown

			switch (_defSelTab)
			{
				// A requested default tab is used only if the rules above left it visible;
				// otherwise the role-based choice below applies.
				case Strings.UI_SUBSCRIBERS: 
					if (_inst._subscribers.Visibility == Visibility.Visible)
						sel = _inst._subscribers;
					break;
				case Strings.UI_ORGANIZATION_CONTACTS:
				case Strings.UI_COMPANY_CONTACTS:
					if (_inst._logo.Visibility == Visibility.Visible)
						sel = _inst._logo;
					break;
				case Strings.UI_CURRICULA:
					if (_inst._curricula.Visibility == Visibility.Visible)
						sel = _inst._curricula;
					break;
				
				default:
					break;
			}
			if (sel == null)
			{
				// With no usable default, a User probe picks a tab by role. For example, a school
				// admin lands on communications and an instructor lands on teams.
				if (probe is User)
				{
					User user = (User)probe;
					if (user.IsAcademicUser && (user.AsAcademicUser.School != null || user.AsAcademicUser.Organization != null))
					{
						if (user.AsAcademicUser.IsOrgAdmin)
							sel = _inst._organization;
						else if (user.AsAcademicUser.IsSchoolAdmin)
							sel = _inst._comms;
						else if (user.UserType == UserType.Student)
							sel = _inst._sponsor;
						else if (user.UserType == UserType.Instructor)
							sel = _inst._teams;
					}
					else if (user.IsProfessionalUser && user.AsProfessionalUser.Company != null)
					{
						if (user.AsProfessionalUser.IsCompanyAdmin)
							sel = _inst._comms;
						else if (user.UserType == UserType.Manager)
							sel = _inst._sponsor;
						else
							sel = _inst._teams;
					}
				}
			}
			// The role-based pick may have been collapsed above, so it is checked again before
			// being selected.
			if (sel != null && ((FrameworkElement)sel).Visibility == Visibility.Visible)
				_inst._tabs.SelectedItem = sel;
			else
			{
				// If above didn't succeed, select the first tab control in the list.
				// Note there must be at least one tab control in the list should be visible
				// otherwise user should not be permitted to get to this control.
				foreach (FrameworkElement ctl in _tabs.Items)
				{
					if (ctl.Visibility == Visibility.Visible)
					{
						_tabs.SelectedItem = ctl;
						break;
					}
				}
			}

			// Saved for the load-time refresh, which passes it to the selected panel to scroll
			// into view.
			_userObj = probe;
		}
		
		// Display targets should contain target objects of the following types:
		// 
		// null, Organization, Establishment, User.

	
		public static void Display(Object target)
		{
			Display(target, null);
		}

		/// <summary>
		/// Expands a single target into a three-slot chain. A School with an Organization becomes
		/// [Org, School, null]. An academic User with both School and Organization first becomes
		/// [School, User, null] and then [Org, School, User]. A User with neither stays [User,
		/// null, null].
		/// </summary>
		public static void Display(Object target, String defaultSelTab)
		{
			Object[] targets = new Object[3];
			targets[0] = target;

			if (targets[0] is School && ((School)targets[0]).Organization != null)
			{
				targets[1] = targets[0];
				targets[0] = ((School)targets[0]).Organization;
			}

			if (targets[0] is User)
			{
				User user = (User)targets[0];
				if (user.IsAcademicUser)
				{
					if (user.AsAcademicUser.School != null)
					{
						targets[1] = user;
						targets[0] = user.AsAcademicUser.School;
					}

					if (user.AsAcademicUser.Organization != null)
					{
						// Shifts the slots right by one, so a user without a School ends as [Org,
						// User, null].
						targets[2] = targets[1];
						targets[1] = targets[0];
						targets[0] = user.AsAcademicUser.Organization;
					}
				}
				else
				{
					if (user.AsProfessionalUser.Company != null)
					{
						targets[1] = targets[0];
						targets[0] = user.AsProfessionalUser.Company;
					}
				}
			}
			Display(targets, defaultSelTab);
		}

		/// <summary>
		/// Locks on the type object, so concurrent Display calls cannot interleave freeing and
		/// requesting locks. Every non-null target must implement IID, because its ID is sent with
		/// each command.
		/// </summary>
		private static void Backup(Object[] newTargets)
		{
			lock (typeof(ManagementConsole))
			{
				// Make sure no object is left behind if the control is not visible
				// and hence will not be refreshed...

				if (_backup != null && _backup.Length > 0)
				{
					foreach (Object target in _backup)
					{
						if (target == null)
							continue;
						Command command = new Command();
						command.CommandType = CommandType.FreeObjectLock;
						command.SetParamByName(Strings.RES_ID, ((IID)target).ID.ToString());
						DataClientQueue.Add(command);
					}
				}

				// Cleared before locking, so a null or empty new chain leaves nothing recorded to
				// free later.
				_backup = null;

				// Lock new targets...

				if (newTargets != null && newTargets.Length > 0)
				{
					foreach (Object target in newTargets)
					{
						if (target == null)
							continue;
						Command command = new Command();
						command.CommandType = CommandType.RequestInstanceAndLock;
						command.SetParamByName(Strings.RES_ID, ((IID)target).ID.ToString());
						DataClientQueue.Add(command);
					}

					_backup = newTargets;
				}
			}
		}

		public static void Display(Object[] targets)
		{
			Display(targets, null);
		}

		/// <summary>
		/// Backup runs before _targets is replaced and needs only the new array. Dispatcher.Invoke
		/// blocks until the tabs are rebuilt on the UI thread.
		/// </summary>
		public static void Display(Object[] targets, String defaultSelTab)
		{
			_defSelTab = defaultSelTab;
			Backup(targets);
			_targets = targets;

			// Make sure the console is up-to-date...
			
			if (_inst != null)
				_inst.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate()
					{
						// Clearing the refreshed-tab marker forces the next Scroll to refresh the
						// panel, even if the same tab stays selected.
						_inst._targetSelected = null;
						_inst.SetupTabControl();
					}));

			ClientUI.SetContentControl(typeof(ManagementConsole));
		}

		void Tabs_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			// Selection can change while the XAML is still loading, before the named elements
			// exist, so those changes are ignored.
			if (IsInitialized)
				Scroll(null);			
		}

		private void Scroll(Object obj)
		{
			if (_tabs.SelectedItem != null && _tabs.SelectedItem != _targetSelected)
			{
				_targetSelected = _tabs.SelectedItem;
				// Each tab's content is cast to a Grid. Only a grid holding exactly one child has
				// that child refreshed, and only if it implements IDataControl.
				if (((Grid)((TabItem)_tabs.SelectedItem).Content).Children.Count == 1)
				{
					Object panel = ((Grid)((TabItem)_tabs.SelectedItem).Content).Children[0];
					if (panel is IDataControl)
						((IDataControl)panel).Refresh(obj);
				}
			}
		}

		public void Refresh()
		{
			// Before the first load this does nothing. The first refresh afterwards passes the
			// saved probe, and later ones pass null.
			if (_refreshOnLoad)
			{
				Refresh(_userObj);
				_userObj = null; // clear handle
			}
		}

		public void Refresh(Object scrollIntoViewItem)
		{
			_targetSelected = null; // refresh any target since at least one must be refreshed...
			Scroll(scrollIntoViewItem);
		}

		private void _loaded(Object sender, RoutedEventArgs ea)
		{
			// The tabs are set up again on every load, because Display may have changed the
			// targets while the control was not shown.
			SetupTabControl();
			_refreshOnLoad = true;
			Refresh(); // To refresh tabs content
		}

		void Refresh_Click(Object sender, EventArgs e)
		{
			Refresh();
		}
	}
}
