/*
 * Password prompt that closes with DialogResult true only when the typed text matches the string
 * given to the constructor. A wrong entry shows an error and selects the text for retyping, and
 * Cancel closes with false.
 */
using System.Windows;
using System.Windows.Controls;
using DalviLin.Controls;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for VerifyPasswordWnd.xaml
	/// </summary>
	public partial class VerifyPasswordWnd : Window
	{
		readonly string correctPassword;

		public VerifyPasswordWnd(string correctPassword)
		{
			this.InitializeComponent();

			this.correctPassword = correctPassword;

			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, this.logoImage);

			this.passwordBox.Focus();
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// The != comparison is ordinal and case-sensitive.
			if (this.passwordBox.Password != correctPassword)
			{
				this.showMessage("Incorrect password.");
				this.passwordBox.Focus();
				this.passwordBox.SelectAll();
			}
			else
			{
				this.showMessage(null);
				this.DialogResult = true;
			}
		}

		/// <summary>
		/// A null or empty message hides the error text.
		/// </summary>
		private void showMessage(string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				this.errorText.Text = message;
				this.errorText.Visibility = Visibility.Visible;
			}
			else
				this.errorText.Visibility = Visibility.Collapsed;
		}

		public string Password
		{
			get { return this.passwordBox.Password; }
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
