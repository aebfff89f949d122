/*
 * Dialog that collects FTP server names, an account, a password and a directory. A true result
 * means at least one non-empty server was entered. The server list is shown as one comma-separated
 * text box.
 */
using System.Windows;
using DalviLin.Controls;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ObviRix.Setup
{
    public partial class FTPInfoWnd
    {
        public FTPInfoWnd()
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 26, false, null, null, LogoImage);
        }

        public string[] Servers
        {
            get
            {
                string temp = ServersBox.Text.Trim();
                // An empty box yields an array holding one empty string, never an empty array.
                // Entries are not trimmed individually.
                return temp.Split(',');
            }
            set
            {
                string temp = "";
                if (value != null)
                {
                    // For example, {"a","b"} gives "a,b," here, and the trim below turns it into
                    // "a,b". A null value gives an empty box.
                    foreach (string s in value) temp += s + @",";
                }
                ServersBox.Text = temp.TrimEnd(',');
            }
        }

        public string Account
        {
            get
            {
                return AccountBox.Text;
            }
            set
            {
                // Null becomes empty text. FTPDirectory passes its value through unchanged.
                AccountBox.Text = (value ?? "");
            }
        }

        public string Password
        {
            get
            {
                return PasswordInput.Password;
            }
            set
            {
                PasswordInput.Password = (value ?? "");
            }
        }

        public string FTPDirectory
        {
            get
            {
                return FTPDirectoryBox.Text;
            }
            set
            {
                FTPDirectoryBox.Text = value;
            }
        }

        public bool ShowSecurityWarning
        {
            get
            {
                return SecurityWarningText.Visibility == Visibility.Visible;
            }
            set
            {
                SecurityWarningText.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The check on the first entry catches the one-empty-string result from the getter.
            if (Servers.Length > 0 && Servers[0].Length > 0) DialogResult = true;
            else MessageBox.Show(@"Please enter the name of at least one server.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
