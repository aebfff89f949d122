/*
 * Dialog that has the current user set a new password, an email address or three security
 * questions with answers. The constructor picks which panels show. On load, two server commands
 * are queued: one for the list of questions and one for the user's current choices. Their
 * callbacks arrive off the UI thread and marshal to it through the Dispatcher. OK stays disabled
 * until the question list arrives. OK validates each visible panel and sends one update command. A
 * successful reply stores the new password hash locally and closes the dialog with true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using DalviLin;
using DalviLin.Controls;
using DalviLin.WCF.PortalService;
using GlobalCommon.Text;
using Allador.Util;
using DalviLin.Data;
using System.Threading;

namespace ObviRix
{
	public partial class UpdateUserSecurity : Window
	{
		public UpdateUserSecurity(bool showPassword, bool showEmail, bool showQuestions, bool force, bool showCancelTip)
		{
			InitializeComponent();

			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, LogoImage);

			this.LoginText.Text = ResourceStrings.GetString(3) + User.Current.Login;
			PasswordPanel.Visibility = (showPassword) ? Visibility.Visible : Visibility.Collapsed;
			if (DataStrings.IsValidEmail(User.Current.Email))
				this.EmailBox.Text = User.Current.Email;
			EmailPanel.Visibility = (showEmail) ? Visibility.Visible : Visibility.Collapsed;
			SecurityQuestionsPanel.Visibility = (showQuestions) ? Visibility.Visible : Visibility.Collapsed;
			this.CancelButton.Visibility = (force) ? Visibility.Collapsed : Visibility.Visible;
			// The cancel tip shows only when the dialog is not forced and showCancelTip is set.
			CancelTipText.Visibility = (force) ? Visibility.Collapsed : (showCancelTip) ? Visibility.Visible : Visibility.Collapsed;
			// UpdateQuestions enables OK once the question lists are filled.
			this.OkButton.IsEnabled = false;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Command getCommand, transCommand;
			var getcmd = new Command();
			getcmd.CommandType = CommandType.GetPasswordQuestions;
			getCommand = getcmd;
			var transcmd = new Command();
			transcmd.CommandType = CommandType.GetUserSecurity;
			transCommand = transcmd;
			transCommand.SetParamByName(
				ResourceStrings.GetString(4),
				User.Current.ID.ToString());
			// EndUpdate sits in finally so it runs even if an Add throws.
			DataClientQueue.BeginUpdate();
			try
			{
				DataClientQueue.Add(getCommand, UpdateQuestions);
				DataClientQueue.Add(transCommand, UpdateTransCommand);
			}
			finally
			{
				DataClientQueue.EndUpdate();
			}

			// Focus goes to the first visible panel and falls back to the first answer box.
			if (PasswordPanel.Visibility == Visibility.Visible)
				PasswordBox.Focus();
			else if (EmailPanel.Visibility == Visibility.Visible)
				EmailBox.Focus();
			else
				Answer1Box.Focus();
		}

		private void UpdateTransCommand(Command c)
		{
			// On any other status the boxes keep the index 0 that UpdateQuestions set.
			if (c.Status == CommandStatus.Success)
			{
				base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
				{
					// SetQuestions matches against items already in the boxes, so it relies on
					// UpdateQuestions having filled them first.
					SetQuestions(this.Question1Box, c.GetParamByName(ResourceStrings.GetString(0)));
					SetQuestions(this.Question2Box, c.GetParamByName(ResourceStrings.GetString(1)));
					SetQuestions(this.Question3Box, c.GetParamByName(ResourceStrings.GetString(2)));
				});
			}
			return;
		}

		/// <summary>
		/// Selects the first item whose Name equals q. If nothing matches, including when q is
		/// null, the selection is left unchanged.
		/// </summary>
		private static void SetQuestions(ComboBox c, string q)
		{
			for (int i = 0; i < c.Items.Count; i++)
				if (((CommandParameter)c.Items[i]).Name == q)
				{
					c.SelectedIndex = i;
					return;
				}
		}

		private void UpdateQuestions(Command c)
		{
			Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Normal,
				(ThreadStart)delegate
				{
					if (c.Status == CommandStatus.Success)
					{
						// Splits the list into thirds. With 10 parameters, third is 3, so boxes 1
						// and 2 take 3 each and box 3 takes the remaining 4.
						int third = c.Parameters.Length / 3;
						foreach (CommandParameter p in c.Parameters)
						{
							if (Question1Box.Items.Count < third)
								Question1Box.Items.Add(p);
							else if (Question2Box.Items.Count < third)
								Question2Box.Items.Add(p);
							else
								Question3Box.Items.Add(p);
						}

						Question1Box.SelectedIndex = 0;
						Question2Box.SelectedIndex = 0;
						Question3Box.SelectedIndex = 0;
						OkButton.IsEnabled = true;
					}
					else if (c.Status == CommandStatus.Failed)
					{
						// Showing Cancel lets Window_Closing allow the close that setting
						// DialogResult to false starts.
						this.CancelButton.Visibility = Visibility.Visible;
						this.DialogResult = false;
					}
				});
		}

		private void bOK_Click(object sender, RoutedEventArgs e)
		{
			if (PasswordPanel.Visibility == Visibility.Visible)
			{
				// Checks run in order. The first failure shows its message, focuses the field and
				// stops the click.
				if (PasswordBox.Password.Length == 0 || ConfirmPasswordBox.Password.Length == 0)
				{
					MessageBox.Show(ResourceStrings.GetString(5), ResourceStrings.GetString(6), MessageBoxButton.OK);
					PasswordBox.Focus();
					return;
				}
				// Any password of at least 3 characters is accepted.
				if (PasswordBox.Password.Length < 3)
				{
					MessageBox.Show(ResourceStrings.GetString(7), ResourceStrings.GetString(6), MessageBoxButton.OK);
					PasswordBox.Focus();
					return;
				}
				if (PasswordBox.Password != ConfirmPasswordBox.Password)
				{
					MessageBox.Show(ResourceStrings.GetString(8), ResourceStrings.GetString(6), MessageBoxButton.OK);
					PasswordBox.Focus();
					return;
				}
			}


			if (EmailPanel.Visibility == Visibility.Visible)
			{
				if (EmailBox.Text.Length == 0)
				{
					MessageBox.Show(ResourceStrings.GetString(9), ResourceStrings.GetString(6), MessageBoxButton.OK);
					EmailBox.Focus();
					return;
				}
				else if (!DataStrings.IsValidEmail(EmailBox.Text.Trim()))
				{
					MessageBox.Show(ResourceStrings.GetString(10), ResourceStrings.GetString(6), MessageBoxButton.OK);
					EmailBox.Focus();
					return;
				}
			}


			if (SecurityQuestionsPanel.Visibility == Visibility.Visible)
			{
				if (Answer1Box.Text.Trim().Length == 0)
				{
					MessageBox.Show(ResourceStrings.GetString(11), ResourceStrings.GetString(6), MessageBoxButton.OK);
					Answer1Box.Focus();
					return;
				}
				if (Answer2Box.Text.Trim().Length == 0)
				{
					MessageBox.Show(ResourceStrings.GetString(11), ResourceStrings.GetString(6), MessageBoxButton.OK);
					Answer2Box.Focus();
					return;
				}
				if (Answer3Box.Text.Trim().Length == 0)
				{
					MessageBox.Show(ResourceStrings.GetString(11), ResourceStrings.GetString(6), MessageBoxButton.OK);
					Answer3Box.Focus();
					return;
				}
			}

			this.OkButton.IsEnabled = true;
			CancelButton.IsEnabled = true;


			Command transCommand;
			var transcmd = new Command();
			transcmd.CommandType = CommandType.UpdateUserSecurity;
			transCommand = transcmd;
			transCommand.SetParamByName(
				ResourceStrings.GetString(12),
				User.Current.ID.ToString());

			// The new hash is saved locally only once the server has taken it (UpdateRequest).
			if (PasswordPanel.Visibility == Visibility.Visible)
			{
				// Kept in newPasswordHash so UpdateRequest can store it only after the server
				// reply.
				string pswHash = StringUtils.GeneratePasswordHashString(PasswordBox.Password);
				newPasswordHash = pswHash;
				transCommand.SetParamByName(
					ResourceStrings.GetString(13),
					pswHash);
			}
			if (EmailPanel.Visibility == Visibility.Visible)
			{
				transCommand.SetParamByName(
					ResourceStrings.GetString(14),
					EmailBox.Text.Trim()
					);
				// Unlike the password hash, the email is written to the local user before the
				// server has answered.
				User.Current.Email = EmailBox.Text.Trim();
			}

			if (SecurityQuestionsPanel.Visibility == Visibility.Visible)
			{
				transCommand.SetParamByName(
					ResourceStrings.GetString(15),
					((CommandParameter)Question1Box.SelectedItem).Name);
				transCommand.SetParamByName(
					ResourceStrings.GetString(16),
					((CommandParameter)Question2Box.SelectedItem).Name);
				transCommand.SetParamByName(
					ResourceStrings.GetString(17),
					((CommandParameter)Question3Box.SelectedItem).Name);

				// Answers are lowercased and trimmed before hashing, so later comparisons ignore
				// case and surrounding spaces.
				transCommand.SetParamByName(
					ResourceStrings.GetString(18),
					StringUtils.GeneratePasswordHashString(Answer1Box.Text.ToLower().Trim()));
				transCommand.SetParamByName(
					ResourceStrings.GetString(19),
					StringUtils.GeneratePasswordHashString(Answer2Box.Text.ToLower().Trim()));
				transCommand.SetParamByName(
					ResourceStrings.GetString(20),
					StringUtils.GeneratePasswordHashString(Answer3Box.Text.ToLower().Trim()));
			}


			DataClientQueue.Add(transCommand, this.UpdateRequest);
		}

		/// <summary>
		/// Stays null unless a click has sent a new password.
		/// </summary>
		string newPasswordHash;

		private void UpdateRequest(Command c)
		{
			Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Normal,
				(ThreadStart)delegate
				{
					// Success closes the dialog with true; a failure is shown and leaves it open,
					// as does any other status.
					if (c.Status == CommandStatus.Success)
					{
						if (newPasswordHash != null)
						{
							User.Current.PasswordHash = newPasswordHash;
							User.Current.Save();
						}
						this.DialogResult = true;
					}
					else if (c.Status == CommandStatus.Failed)
						MessageBox.Show(c.StatusDetail ?? string.Empty, ResourceStrings.GetString(6), MessageBoxButton.OK);
				});
		}

		private void bCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Closing is allowed only when DialogResult is true or Cancel is visible. A forced
			// dialog therefore cannot be closed until the update succeeds or the question load
			// fails.
			if ((this.DialogResult.HasValue && this.DialogResult.Value || (this.CancelButton.Visibility == Visibility.Visible)) == false)
				e.Cancel = true;
		}
	}
}
