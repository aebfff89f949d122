/*
 * Hosts an account-editing control, uac, in a borderless dialog. One constructor is for a new
 * account, built from a container, a role list and a default role. The other edits an existing
 * User that is bound as uac's data context. Apply disables both buttons and calls uac.Apply, and
 * the dialog stays open until the completion handler closes it with true or the failure handler
 * re-enables the buttons. The promote link closes with false but sets Promote, so the caller can
 * tell it apart from Cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using DalviLin;
using DalviLin.Data;
using DalviLin.Controls;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for UserAccountEditor.xaml
	/// </summary>
	public partial class UserAccountEditor : Window
	{
		public UserAccountEditor(string dialogTitle, object container, IEnumerable<string> roles, string defaultRole)
		{
			InitializeComponent();

			lblTitle.Content = dialogTitle;

			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, imgMax);

			uac.Container = container;
			uac.SetRoles(roles, defaultRole);

			showPass.Visibility = Visibility.Collapsed;
			// A null role skips the hint. Any role name containing "Test" makes the password hint
			// visible, with that role quoted in its text.
			if(defaultRole!= null && defaultRole.Contains( "Test" ))
			{
				showPass.Text = "Click to show the password for \"" + defaultRole;
				showPass.Visibility = Visibility.Visible;
			}
			btnApply.Content = "Apply";
		}

		public UserAccountEditor(User user)
		{
			InitializeComponent();

			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, imgMax);

			lblTitle.Content = "Edit An Account";

			uac.DataContext = user;
		}

		public User User
		{
			get
			{
				// Only the editing constructor sets uac.DataContext here, so for a new account
				// this returns whatever uac holds after applying.
				return (User)uac.DataContext;
			}
		}

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
			showPass.Visibility = Visibility.Hidden;
			applying = true;
			btnApply.IsEnabled = false;
			btnCancel.IsEnabled = false;
			uac.Apply();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
			this.DialogResult = false;
        }

		private void uac_ApplyCompleted(object sender, EventArgs e)
		{
			applying = false;
			this.DialogResult = true;
		}

		private void uac_ApplyFailed(object sender, EventArgs e)
		{
			applying = false;
			btnApply.IsEnabled = true;
			btnCancel.IsEnabled = true;
		}

		bool promoting;
		public bool Promote
		{
			get { return promoting; }
		}
		bool applying;

		private void lblPromote_LinkClicked(object sender, EventArgs e)
		{
			promoting = true;
			this.DialogResult = false;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// While an apply is in progress every close attempt is refused, including the
			// title-bar close, so the window cannot vanish before the completed or failed handler
			// runs.
			e.Cancel = applying;
		}
	}
}
