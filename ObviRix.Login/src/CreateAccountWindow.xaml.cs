/*
 * Collects the fields for a new account, checks them on the UI thread, then sends a create-account
 * request through the portal service on a thread-pool thread so the window stays responsive.
 * CreateAccount runs its checks in a fixed order and stops at the first failure. When every check
 * passes, it disables Create and starts CreateAccountContinue through the delegate's BeginInvoke;
 * cb only ends that invocation. CreateAccountContinue queues its outcome back to the window's
 * Dispatcher. An empty server message closes the dialog with a true result; any other message is
 * shown and Create is re-enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalviLin.Controls;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using GlobalCommon.Text;
using ObviRix.ManagementConsole;

namespace ObviRix
{
	public partial class CreateAccountWindow : Window
	{
		/// <summary>
		/// Its parameter list matches CreateAccountContinue, so that method can be started with
		/// BeginInvoke and ended in cb.
		/// </summary>
		private delegate void CreateAccountHandler(
			string actCode,
			string login,
			string password,
			string fName,
			string lName,
			string email,
			string promoCode);

		public CreateAccountWindow()
		{
			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, this.LogoImage);
			AddressConfig.PopulateCountryPicklist(this.CountryComboBox, true);
			// CreateAccount rejects index 0 as no country chosen, so the window opens with the
			// user still having to pick another entry.
			this.CountryComboBox.SelectedIndex = 0;
			this.LoginTextBox.Focus();
		}

		private void bCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void bCreate_Click(object sender, RoutedEventArgs e)
		{
			CreateAccount();
		}

		private void Field_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return || e.Key == Key.Enter)
				CreateAccount();
		}

		private void CreateAccount()
		{
			// Hiding the message first means text from an earlier failed attempt disappears once
			// this attempt gets further.
			this.ErrorTextBlock.Visibility = Visibility.Collapsed;

			uint key = 0;
			uint checksum = 0;
			// Only the first failing check reports. For example, an empty login together with an
			// empty e-mail shows only the login message and focuses the login box.
			if (this.CountryComboBox.SelectedIndex < 1)
			{
				this.ErrorTextBlock.Text = "You must select a country.";
				this.ErrorTextBlock.Visibility = Visibility.Visible;
				this.CountryComboBox.Focus();
			}
			else if (this.LoginTextBox.Text.Length == 0)
			{
				this.ErrorTextBlock.Text = "Please type a login ID.";
				this.ErrorTextBlock.Visibility = Visibility.Visible;
				this.LoginTextBox.Focus();
			}
			else if (this.PasswordBox.Password.Length < 3)
			{
				this.ErrorTextBlock.Text = "Password must be at least three characters.";
				this.ErrorTextBlock.Visibility = Visibility.Visible;
				this.PasswordBox.Focus();
			}
			else if (this.EmailTextBox.Text.Length == 0)
			{
				this.ErrorTextBlock.Text = "Please enter your e-mail address.";
				this.ErrorTextBlock.Visibility = Visibility.Visible;
				this.EmailTextBox.Focus();
			}
			else if (this.SerialNumberTextBox.Text.Trim().Length == 0)
			{
				this.ErrorTextBlock.Text = "Please type the Serial Number that came with your paperback book.";
				this.ErrorTextBlock.Visibility = Visibility.Visible;
				this.SerialNumberTextBox.Focus();
			}
			else if (!SerialNumbers.DecodeSerial(this.SerialNumberTextBox.Text.Trim(), out key, out checksum))
			{
				this.ErrorTextBlock.Text = "You did not enter a valid, unused Serial Number.";
				this.ErrorTextBlock.Visibility = Visibility.Visible;
				this.SerialNumberTextBox.Focus();
			}
			else
			{
				// Stays disabled while the request runs, so Enter or another click cannot start a
				// second one. Only the failure branch of CreateAccountContinue turns it back on.
				this.CreateButton.IsEnabled = false;
				// The country is stored before the worker starts, so it stays set even when
				// account creation later fails.
				MachineID.Country = (string)this.CountryComboBox.SelectedItem;
				var itc = new CreateAccountHandler(CreateAccountContinue);
				// Runs CreateAccountContinue on a thread-pool thread with trimmed values. The
				// delegate itself is passed as the state so cb can call EndInvoke on it.
				itc.BeginInvoke(
					this.SerialNumberTextBox.Text.Trim(),
					this.LoginTextBox.Text.Trim(),
					this.PasswordBox.Password.Trim(),
					this.FirstNameTextBox.Text.Trim(),
					this.LastNameTextBox.Text.Trim(),
					this.EmailTextBox.Text.Trim(),
					string.Empty,
					cb,
					itc);
			}
		}

		/// <summary>
		/// Static because it needs nothing but the delegate carried in AsyncState. Any exception
		/// that EndInvoke rethrows from the worker is discarded here.
		/// </summary>
		private static void cb(IAsyncResult result)
		{
			try
			{
				if (result.IsCompleted)
				{
					((CreateAccountHandler)result.AsyncState).EndInvoke(result);
				}
			}
			catch { }
		}

		private void CreateAccountContinue(string actCode, string login, string password, string fName, string lName, string email, string promoCode)
		{
			string userMessage = "Account creation failed for unknown reason.  You might try renretec.com if the problem persists.";
			// Passed by ref to CreateAccount. On failure, whatever the service leaves in it is
			// written back into the login box; if the call throws, it still holds the login that
			// was typed.
			string creationMessage2 = login;

			if (OrbisServer.Current.OrbisServerIsAccessible)
			{
				try
				{
					userMessage = OrbisServer.Current.PortalService.CreateAccount(
						OrbisServer.Current.ServiceId,
						new NameValue[] {
                        new NameValue ("Machine ID", MachineID.Current),
                        new NameValue ("Login", login),
                        new NameValue ("Password", password),
                        new NameValue ("First Name", fName),
                        new NameValue ("Last Name", lName),
                        new NameValue ("Email", email),
                        new NameValue ("Serial", actCode)
                      }, ref creationMessage2);
				}
				catch
				{
					// Any exception from the service call ends up as this generic failure text
					// rather than escaping the worker thread.
					userMessage = "Account creation failed for unknown reason.  You might try renretec.com if the problem persists.";
				}
			}
			else
			{
				userMessage = "Account creation failed because the server name could not be resolved.";
			}
			// This method runs on a worker thread, so every change to controls is queued to the
			// window's Dispatcher.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				(System.Threading.ThreadStart)delegate
				{
					// An empty string from the service marks success; any other text is treated as
					// the error to display.
					if (userMessage.Length == 0)
					{
						System.Windows.Forms.MessageBox.Show("Creation of your account was successful at renretec.com. Use the assigned login ID and password to log in to this window.", "DalviLin", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
						// Setting DialogResult closes the window when it was opened with
						// ShowDialog.
						this.DialogResult = true;
					}
					else
					{
						this.ErrorTextBlock.Text = userMessage;
						this.ErrorTextBlock.Visibility = Visibility.Visible;
						this.LoginTextBox.Text = creationMessage2;
						this.CreateButton.IsEnabled = true;
					}
				}
			);
		}
	}
}
