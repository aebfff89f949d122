/*
 * A WPF user control for editing one portal user account or creating a new one. Setting Container
 * fills an optional school picker and decides whether the email-notification box is shown.
 * SetRoles, or a change of DataContext, fills rolesControl with role check boxes. Apply checks the
 * fields and then takes one of two paths. With no DataContext it queues a create command;
 * otherwise it queues admin grant or revoke commands plus an object save inside one
 * BeginUpdate/EndUpdate batch. The completion callbacks run on the dispatcher, re-enable the
 * control and raise ApplyCompleted or ApplyFailed. The role boxes are the shared state: their
 * Content strings are compared with T.U texts to work out the user type and admin flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GlobalCommon;
using DalviLin;
using ObviRix.Messages;
using ObviRix.ManagementConsole;
using Allador.Util;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for UserAccountCtl.xaml
	/// </summary>
	public partial class UserAccountCtl : UserControl
	{
		public UserAccountCtl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The establishment the user belongs to or will be created in: an Organization, School or
		/// Company, or null.
		/// </summary>
		object _container;

		public object Container
		{
			get { return _container; }
			set
			{
				_container = value;
				// The picker is collapsed first, so it stays hidden for other container types, for
				// a School without an organization, and for a viewer who is not an admin.
				schoolSelectCtl.Visibility = System.Windows.Visibility.Collapsed;
				// The picker is shown for any Organization, but for a School only when the current
				// user is a system admin or an organization admin.
				if (_container is Organization || (_container is School && (User.Current.UserType == UserType.Admin || (User.Current.IsAcademicUser && User.Current.AsAcademicUser.IsOrgAdmin))))
				{
					if (_container is Organization)
					{
						schoolsControl.ItemsSource = ((Organization)_container).Schools;
						schoolsLabel.Text = ((Organization)_container).HigherEd ? T.U(148) : T.U(147);
						schoolSelectCtl.Visibility = Visibility.Visible;
					}
					else if (_container is School)
					{
						if (((School)_container).Organization != null)
						{
							schoolsControl.ItemsSource = ((School)_container).Organization.Schools;
							// The school itself is preselected among its organization's schools,
							// so a new user defaults into it.
							schoolsControl.SelectedItem = _container;
							schoolsLabel.Text = ((School)_container).HigherEd ? T.U(148) : T.U(147);
							schoolSelectCtl.Visibility = Visibility.Visible;
						}
					}
				}

				// For a School inside an organization, the notification box shows only if both the
				// organization and the school use messages. A null container leaves the visibility
				// unchanged.
				if (_container is Organization)
					emailNotificationCheck.Visibility = ((Organization)_container).UseMessages ? Visibility.Visible : Visibility.Collapsed;
				else if (_container is School)
				{
					if (((School)_container).Organization != null)
						emailNotificationCheck.Visibility = ((School)_container).Organization.UseMessages && ((Establishment)_container).UseMessages ? Visibility.Visible : Visibility.Collapsed;
					else
						emailNotificationCheck.Visibility = ((Establishment)_container).UseMessages ? Visibility.Visible : Visibility.Collapsed;
				}
				else if (_container is Company)
					emailNotificationCheck.Visibility = ((Establishment)_container).UseMessages ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Replaces the role boxes with one per name. The defaultRole box is checked, disabled and
		/// grayed so it cannot be cleared. The admin label is shown only when defaultRole equals
		/// T.U(378). Null roles leave the panel empty.
		/// </summary>
		public void SetRoles(IEnumerable<string> roles, string defaultRole)
		{
			adminRoleLabel.Visibility = defaultRole == T.U(378) ? Visibility.Visible : Visibility.Collapsed;

			rolesControl.Children.Clear();
			if (roles != null)
			{
				CheckBox ck;
				foreach (string roleName in roles)
				{
					ck = new CheckBox() { Content = roleName, Foreground = Brushes.White };
					rolesControl.Children.Add(ck);
					if (roleName == defaultRole)
					{
						ck.IsChecked = true;
						ck.IsEnabled = false;
						ck.Foreground = Brushes.Gray;
					}
				}
			}
		}

		/// <summary>
		/// A collapsed box passes. A box that is blank after trimming sets an error with name
		/// filled in, raises ApplyFailed, takes focus and returns false.
		/// </summary>
		private bool VerifyTextBox(TextBox tb, string name)
		{
			if (tb.Visibility == Visibility.Collapsed)
				return true;

			if (tb.Text.Trim().Length == 0)
			{
				SetError(String.Format(T.U(498), name));
				if (ApplyFailed != null) ApplyFailed(this, new EventArgs());
				tb.Focus();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Walks every role box, and a later box overrides an earlier one, so the build order in
		/// UserAccountCtl_DataContextChanged matters. Example: a T.U(379) box alone gives Academic
		/// if checked and Student if unchecked. A T.U(378) box gives OrgAdmin whatever its check
		/// state. With no boxes, the type of a User DataContext is used, otherwise System.
		/// </summary>
		private UserType GetUserType()
		{
			UserType userType = UserType.System;
			if (rolesControl.Children.Count > 0)
			{
				foreach (CheckBox ck in rolesControl.Children)
				{
					string role = (string)ck.Content;
					if (role == T.U(378))
						userType = UserType.OrgAdmin;
					else if (role == T.U(379))
						userType = (ck.IsChecked.HasValue && ck.IsChecked.Value) ? UserType.Academic : UserType.Student;
					else if (role == T.U(499))
						userType = (ck.IsChecked.HasValue && ck.IsChecked.Value) ? UserType.Professional : UserType.System;
				}
			}
			else
			{
				if (DataContext is User)
					userType = ((User)DataContext).UserType;
			}
			return userType;
		}

		/// <summary>
		/// False for blank or whitespace-only text; otherwise the untrimmed text goes to
		/// DataStrings.IsValidEmail.
		/// </summary>
		public bool HasValidEmail
		{
			get
			{ return !String.IsNullOrEmpty(emailTextBox.Text.Trim()) && DataStrings.IsValidEmail(emailTextBox.Text); }
		}

		/// <summary>
		/// Checks run in order: login, first name and last name, then a password of at least 3
		/// characters (only when that box is shown), then the email if it is non-empty. The first
		/// failure returns with the control still enabled.
		/// </summary>
		public void Apply()
		{
			if (!VerifyTextBox(loginTextBox, T.U(455)) || !VerifyTextBox(firstNameTextBox, T.U(500)) ||
					!VerifyTextBox(lastNameTextBox, T.U(501)))
				return;

			if (passwordTextBox.Visibility == Visibility.Visible && passwordTextBox.Text.Length < 3)
			{
				SetError(T.U(502));
				if (ApplyFailed != null) ApplyFailed(this, new EventArgs());
				passwordTextBox.Focus();
				return;
			}
			else if (!String.IsNullOrEmpty(emailTextBox.Text) && !DataStrings.IsValidEmail(emailTextBox.Text))
			{
				SetError(T.U(503));
				if (ApplyFailed != null) ApplyFailed(this, new EventArgs());
				emailTextBox.Focus();
				return;
			}

			UserType userType = GetUserType();

			// a is set by any checked school or company admin box (T.U(504), T.U(505), T.U(506));
			// o by a checked T.U(507) box; c by any checked box at all.
			bool a = false, o = false, c = false;
			foreach (CheckBox ck in rolesControl.Children)
			{
				if (ck.IsChecked.HasValue && ck.IsChecked.Value)
				{
					c = true;
					string role = (string)ck.Content;
					if (role == T.U(504) || role == T.U(505) || role == T.U(506))
						a = true;
					else if (role == T.U(507))
						o = true;
				}
			}
			// A School or Organization container, or an existing academic user, needs at least one
			// checked role. A disabled, checked default role counts toward this.
			if ((this.Container != null && (this.Container is School || this.Container is Organization) || (this.DataContext != null && ((User)this.DataContext).IsAcademicUser)) && c == false)
			{
				SetError(T.U(508));
				if (ApplyFailed != null) ApplyFailed(this, new EventArgs());
				return;
			}

			// The control stays disabled until a completion callback re-enables it, which happens
			// only on a Successful or Failed status.
			IsEnabled = false;
			SetError(null);

			if (this.DataContext == null) // new user
			{
				var cmd = new Command() { CommandType = CommandType.PortalAccessUserCreate };
				cmd.SetParamByName(T.U(509), userType.ToString());
				if (Container != null)
				{
					object c2 = Container;
					// A school chosen in the visible picker replaces the container as the target.
					if (schoolSelectCtl.Visibility == Visibility.Visible && schoolsControl.SelectedItem != null)
						c2 = schoolsControl.SelectedItem;
					if (c2 is School || c2 is Company)
					{
						// School and Company are both handled through the Establishment ID; the
						// admin flag goes along only when a is set.
						cmd.SetParamByName(T.U(510), ((Establishment)c2).ID.ToString());
						if (a)
							cmd.SetParamByName(T.U(511), (true).ToString());

						// A school's organization ID is also sent, with the organization-admin
						// flag if o is set.
						if (c2 is School && ((School)c2).Organization != null)
						{
							cmd.SetParamByName(T.U(349), ((School)c2).Organization.ID.ToString());
							if (o)
								cmd.SetParamByName(T.U(512), (true).ToString());
						}
					}
					if (c2 is Organization)
					{
						cmd.SetParamByName(T.U(349), ((Organization)Container).ID.ToString());
						if (o)
							cmd.SetParamByName(T.U(512), (true).ToString());
					}
				}
				cmd.SetParamByName(T.U(455), loginTextBox.Text.Trim());
				if (passwordTextBox.Visibility == Visibility.Visible)
					cmd.SetParamByName(T.U(513), passwordTextBox.Text.Trim());
				cmd.SetParamByName(T.U(514), firstNameTextBox.Text.Trim());
				cmd.SetParamByName(T.U(515), lastNameTextBox.Text.Trim());
				cmd.SetParamByName(T.U(516), emailTextBox.Text.Trim());
				cmd.SetParamByName(T.U(517), (emailNotificationCheck.IsChecked.HasValue && emailNotificationCheck.IsChecked.Value) ? T.U(519) : T.U(518));
				// The customer ID is sent only when the current user has one.
				if (!String.IsNullOrEmpty(User.Current.CustomerId))
					cmd.SetParamByName(T.U(84), User.Current.CustomerId);
				cmd.Priority = CommandPriority.High;
				DataClientQueue.Add(cmd, CreateUser_CommandCompleted);
			}
			else
			{
				User user = (User)DataContext;

				// The admin commands and the save are queued as one batch. The finally block makes
				// sure EndUpdate runs even if a cast or property access throws on the way.
				DataClientQueue.BeginUpdate();
				try
				{
					if (user.IsAcademicUser)
					{
						// An organization admin has no school admin box either, so school admin is left
						// as it is for them.
						if (user.AsAcademicUser.School != null && user.UserType != UserType.OrgAdmin)
						{
							// Each command either sets or removes the right, so unchecking a box
							// revokes it.
							Command schCmd = new Command() { Critical = true, CommandType = a ? CommandType.PortalAccessSetAdmin : CommandType.PortalAccessRemoveAdmin };
							schCmd.SetParamByName(T.U(495), user.AsAcademicUser.School.ID.ToString());
							schCmd.SetParamByName(T.U(27), user.ID.ToString());
							DataClientQueue.Add(schCmd);
						}
						// An organization admin gets only the fixed role box and no organization admin
						// box, so their organization admin right is left as it is.
						if (user.AsAcademicUser.Organization != null && user.UserType != UserType.OrgAdmin)
						{
							Command orgCmd = new Command() { Critical = true, CommandType = o ? CommandType.PortalAccessSetAdmin : CommandType.PortalAccessRemoveAdmin };
							orgCmd.SetParamByName(T.U(495), user.AsAcademicUser.Organization.ID.ToString());
							orgCmd.SetParamByName(T.U(27), user.ID.ToString());
							DataClientQueue.Add(orgCmd);
						}
					}
					else
					{
						// Any user who is not academic is handled through AsProfessionalUser, and
						// the company admin right follows a.
						if (user.AsProfessionalUser.Company != null)
						{
							Command comCmd = new Command() { Critical = true, CommandType = a ? CommandType.PortalAccessSetAdmin : CommandType.PortalAccessRemoveAdmin };
							comCmd.SetParamByName(T.U(495), user.AsProfessionalUser.Company.ID.ToString());
							comCmd.SetParamByName(T.U(27), user.ID.ToString());
							DataClientQueue.Add(comCmd);
						}
					}
					Command updCmd = new Command() { Critical = true, CommandType = CommandType.PortalObjectSave };
					PortalObject po = new PortalObject() { ObjectType = PortalObjectType.User, ID = user.ID.ToString() };
					// A system admin keeps its own type string. Every other user is saved with the
					// type read from the role boxes.
					po.SetProperty(T.U(520), (user.UserType == UserType.Admin) ? user.UserTypeString : User.NameOf(userType));
					po.SetProperty(T.U(521), loginTextBox.Text.Trim());
					if (passwordTextBox.Visibility == Visibility.Visible)
						po.SetProperty(T.U(201), passwordTextBox.Text.Trim());
					po.SetProperty(T.U(313), firstNameTextBox.Text.Trim());
					po.SetProperty(T.U(311), lastNameTextBox.Text.Trim());
					po.SetProperty(T.U(522), emailTextBox.Text.Trim());
					po.SetProperty(T.U(523), (emailNotificationCheck.IsChecked.HasValue && emailNotificationCheck.IsChecked.Value) ? T.U(519) : T.U(518));
					updCmd.AddObject(po);
					// Only the save has a callback, so the results of the admin commands are not
					// checked here.
					DataClientQueue.Add(updCmd, UpdateUser_CommandCompleted);
				}
				finally
				{
					DataClientQueue.EndUpdate();
				}
			}
		}

		/// <summary>
		/// The callback may arrive off the UI thread, so it is marshalled through the Dispatcher.
		/// On success it loads the new user by the ID of the first returned object. That assignment
		/// raises UserAccountCtl_DataContextChanged, which hides the password and rebuilds the
		/// roles. On failure the login parameter carried by the command goes back into its box.
		/// </summary>
		void CreateUser_CommandCompleted(Command cmd)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
			{
				if (cmd.Status == CommandStatus.Successful)
				{
					DataContext = User.LoadById(new Guid(cmd.Objects[0].ID));
					IsEnabled = true;

					if (ApplyCompleted != null) ApplyCompleted(this, new EventArgs());
				}
				else if (cmd.Status == CommandStatus.Failed)
				{
					IsEnabled = true;
					loginTextBox.Text = cmd.GetParamByName(T.U(455));
					SetError(cmd.StatusDetail);
					if (ApplyFailed != null) ApplyFailed(this, new EventArgs());
				}
			}));
		}

		/// <summary>
		/// The local User is updated and saved only after the server accepts the save. GetUserType
		/// reads the role boxes as they are at callback time.
		/// </summary>
		void UpdateUser_CommandCompleted(Command cmd)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
			{
				if (cmd.Status == CommandStatus.Successful)
				{
					User user = (User)DataContext;
					user.UserType = GetUserType();
					user.Login = loginTextBox.Text.Trim();
					if (passwordTextBox.Visibility == Visibility.Visible)
						user.Password = passwordTextBox.Text.Trim();
					user.FirstName = firstNameTextBox.Text.Trim();
					user.LastName = lastNameTextBox.Text.Trim();
					user.Email = emailTextBox.Text.Trim();
					user.EmailNotification = (emailNotificationCheck.IsChecked.HasValue && emailNotificationCheck.IsChecked.Value);
					user.Save();

					IsEnabled = true;
					if (ApplyCompleted != null) ApplyCompleted(this, new EventArgs());
				}
				else if (cmd.Status == CommandStatus.Failed)
				{
					IsEnabled = true;
					SetError(T.U(497));
					if (ApplyFailed != null) ApplyFailed(this, new EventArgs());
				}
			}));
		}

		/// <summary>
		/// Null hides the error border; any other string, even an empty one, shows it.
		/// </summary>
		public void SetError(string error)
		{
			if (error == null)
				errorBorder.Visibility = Visibility.Collapsed;
			else
			{
				errorTextBlock.Text = error;
				errorBorder.Visibility = Visibility.Visible;
			}
		}

		public event EventHandler ApplyCompleted;
		public event EventHandler ApplyFailed;

		/// <summary>
		/// Runs on every layout pass and selects the first school when none is selected, so a
		/// visible picker with items always has a target.
		/// </summary>
		private void SchoolsLayoutUpdated(object sender, EventArgs e)
		{
			if (schoolsControl.SelectedItem == null && schoolsControl.Items.Count > 0)
				schoolsControl.SelectedIndex = 0;
		}

		/// <summary>
		/// Moves the PropertyChanged subscription from the old user to the new one, so outside
		/// edits refresh the fields. The password is shown only for a new user and the manage link
		/// only for an existing one. Returning early on null keeps the boxes from SetRoles.
		/// </summary>
		private void UserAccountCtl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			SetError(null);

			User o = e.OldValue as User;
			if (o != null)
				o.PropertyChanged -= DataContextPropertyChanged;

			User n = e.NewValue as User;
			passwordLabel.Visibility = n == null ? Visibility.Visible : Visibility.Collapsed;
			passwordTextBox.Visibility = n == null ? Visibility.Visible : Visibility.Collapsed;
			manageAccountLink.Visibility = n != null ? Visibility.Visible : Visibility.Collapsed;
			if (n == null)
				return;

			n.PropertyChanged += DataContextPropertyChanged;
			// Fills the text boxes once for the new user, queued through the dispatcher.
			User_PropertyChanged(null, null);

			rolesControl.Children.Clear();
			// A system admin gets no role boxes, so GetUserType falls back to the stored type.
			if (n.UserType != UserType.Admin)
			{
				if (n.IsAcademicUser)
				{
					// A school admin may grant school admin only for a user in the same school;
					// system and organization admins may grant it anywhere.
					bool canSchoolAdmin = User.Current.UserType == UserType.Admin || User.Current.AsAcademicUser.IsOrgAdmin || (User.Current.AsAcademicUser.IsSchoolAdmin && User.Current.AsAcademicUser.School == n.AsAcademicUser.School);
					bool canOrgAdmin = User.Current.UserType == UserType.Admin || User.Current.AsAcademicUser.IsOrgAdmin;

					CheckBox ck;
					// An organization admin gets a single fixed box, and Apply skips both admin
					// commands for such a user.
					if (n.UserType == UserType.OrgAdmin)
					{
						ck = new CheckBox() { Content = T.U(378), IsChecked = true, IsEnabled = false, Foreground = Brushes.Gray };
						rolesControl.Children.Add(ck);
					}
					else
					{
						ck = new CheckBox() { Content = T.U(379), IsChecked = n.UserType == UserType.Academic, IsEnabled = canSchoolAdmin };
						ck.Foreground = ck.IsEnabled ? Brushes.White : Brushes.Gray;
						rolesControl.Children.Add(ck);
						// This box is added if the user is already a school admin, or if the
						// viewer may grant the right and the user has a school. Its label depends
						// on HigherEd of the organization, or of the school when there is no
						// organization.
						if (n.AsAcademicUser.IsSchoolAdmin || (canSchoolAdmin && n.AsAcademicUser.School != null))
						{
							ck = new CheckBox();
							if (n.AsAcademicUser.Organization != null)
								ck.Content = n.AsAcademicUser.Organization.HigherEd ? T.U(505) : T.U(504);
							else if (n.AsAcademicUser.School != null)
								ck.Content = n.AsAcademicUser.School.HigherEd ? T.U(505) : T.U(504);
							ck.IsChecked = n.AsAcademicUser.IsSchoolAdmin;
							ck.IsEnabled = canSchoolAdmin;
							ck.Foreground = ck.IsEnabled ? Brushes.White : Brushes.Gray;
							rolesControl.Children.Add(ck);
						}
						// Added if the user is already an organization admin, or if the viewer may
						// grant the right and the user has an organization.
						if (n.AsAcademicUser.IsOrgAdmin || (canOrgAdmin && n.AsAcademicUser.Organization != null))
						{
							ck = new CheckBox() { Content = T.U(507), IsChecked = n.AsAcademicUser.IsOrgAdmin, IsEnabled = canOrgAdmin };
							ck.Foreground = ck.IsEnabled ? Brushes.White : Brushes.Gray;
							rolesControl.Children.Add(ck);
						}
					}
				}
				else
				{
					// The base box checked means Professional and unchecked means System in
					// GetUserType. The company admin box is added when the user already is one or
					// the viewer may grant it.
					bool canCompanyAdmin = User.Current.UserType == UserType.Admin || User.Current.AsProfessionalUser.IsCompanyAdmin;
					CheckBox ck = new CheckBox() { Content = T.U(499), IsChecked = n.UserType == UserType.Professional, IsEnabled = canCompanyAdmin };
					ck.Foreground = ck.IsEnabled ? Brushes.White : Brushes.Gray;
					rolesControl.Children.Add(ck);
					if (n.AsProfessionalUser.IsCompanyAdmin || canCompanyAdmin)
					{
						ck = new CheckBox() { Content = T.U(506), IsChecked = n.AsProfessionalUser.IsCompanyAdmin, IsEnabled = canCompanyAdmin };
						ck.Foreground = ck.IsEnabled ? Brushes.White : Brushes.Gray;
						rolesControl.Children.Add(ck);
					}
				}
			}
		}

		/// <summary>
		/// PropertyChanged may fire on any thread, so it is routed through User_PropertyChanged,
		/// which queues SetTextBoxes on the dispatcher.
		/// </summary>
		void DataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
		{ User_PropertyChanged(null, null); }

		private void User_PropertyChanged(object sender, EventArgs e)
		{ this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate { SetTextBoxes(); })); }

		/// <summary>
		/// Overwrites every field from the user and discards unsaved edits. The notification
		/// visibility set here replaces the one chosen by Container.
		/// </summary>
		private void SetTextBoxes()
		{
			User user = DataContext as User;
			if (user == null)
				return;

			loginTextBox.Text = user.Login;
			if (passwordTextBox.Visibility == Visibility.Visible)
				passwordTextBox.Text = user.Password;
			firstNameTextBox.Text = user.FirstName;
			lastNameTextBox.Text = user.LastName;
			emailTextBox.Text = user.Email;
			emailNotificationCheck.IsChecked = user.EmailNotification;
			emailNotificationCheck.Visibility = user.UseMessages ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// The getter reports true while rolesBorder does not exist yet; the setter needs the
		/// element to exist.
		/// </summary>
		public bool ShowRoles
		{
			get
			{
				if (rolesBorder == null)
					return true;
			
				return rolesBorder.Visibility == Visibility.Visible;
			}
			set
			{
				rolesBorder.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public void FocusLogin()
		{ loginTextBox.Focus(); }

		private void EnableControlsOnLoaded(object sender, RoutedEventArgs e)
		{ loginTextBox.Focus(); }

		/// <summary>
		/// Asks for a Stripe account management session for the current DataContext user; the link
		/// is visible only when that is a User.
		/// </summary>
		private void manageAccountLink_Click(object sender, EventArgs e)
		{
			Command manageAccountCmd = new Command() { CommandType = CommandType.StripeCreateAccountManagementSession };
			manageAccountCmd.SetParamByName(T.U(310), ((User)DataContext).ID.ToString());
			DataClientQueue.Add(manageAccountCmd, GotManageAccountCmd);
		}

		/// <summary>
		/// A success message wraps the returned T.U(395) parameter between T.U(394) and T.U(396). A
		/// failure shows a fixed message. Any other status shows nothing.
		/// </summary>
		void GotManageAccountCmd(Command cmd)
		{
			try
			{
				if (cmd.Status == CommandStatus.Successful)
				{
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
					{
						System.Windows.Forms.MessageBox.Show(T.U(394) + cmd.GetParamByName(T.U(395)) + T.U(396), T.U(24), System.Windows.Forms.MessageBoxButtons.OK);
					}));
				}
				else if (cmd.Status == CommandStatus.Failed)
				{
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
					{
						System.Windows.Forms.MessageBox.Show(T.U(405), T.U(24), System.Windows.Forms.MessageBoxButtons.OK);
					}));
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}
	}
}
