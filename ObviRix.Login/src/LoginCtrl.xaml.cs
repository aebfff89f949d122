/*
 * A login panel checks that the user name and password are not blank, hashes the password and
 * starts a workflow activity with the name, the hash and this control. While the activity runs,
 * the input grid stays disabled; the public ShowError method shows a message and turns the grid
 * back on. Close plays a slide-out storyboard and removes the control from its parent panel when
 * it finishes. Other handlers open the connection settings, account recovery, account creation and
 * the local help page.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.IO;

using DalviLin.Runtime;
using DalviLin.Net;
using DalviLin.Controls;
using ObviRix.Login;

namespace ObviRix
{
    /// <summary>
    /// Логика взаимодействия для LoginCtrl.xaml
    /// </summary>
    public partial class LoginCtrl : UserControl
    {
        public LoginCtrl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UserNameBox.Focus();
        }

        private void bLogin_Click(object sender, RoutedEventArgs e)
        {
            DoLogin();
        }

        private void DoLogin()
        {
            // A name that is only whitespace is rejected here, but the untrimmed text is what gets
            // passed to the activity.
            if (UserNameBox.Text.Trim().Length == 0)
            {
                ShowError("Введите логин");
                return;
            }

            // The trim applies only to this check; the hash is built from the raw password, so
            // leading or trailing spaces change it.
            if (PasswordInput.Password.Trim().Length == 0)
            {
                ShowError("Введите пароль");
                return;
            }

            ErrorText.Visibility = Visibility.Hidden;
            // Disabling the grid stops a second submit while the activity runs; in this file only
            // ShowError enables it again.
            ContentGrid.IsEnabled = false;

            string password = GlobalCommon.Text.StringUtils.GeneratePasswordHashString(PasswordInput.Password);
            Workflow.StartActivity(typeof(PerformLoginActivity), new PerformLoginActivityParameter(UserNameBox.Text, password, this));
        }

        public void ShowError(string errorText)
        {
            ErrorText.Text = errorText;
            ErrorText.Visibility = Visibility.Visible;
            ContentGrid.IsEnabled = true;

            // Focus is chosen by substring, so "Введите логин" selects the name box. A message
            // containing both words leaves focus on the password box because that check runs last.
            if (errorText.Contains("логин"))
            {
                UserNameBox.SelectAll();
                UserNameBox.Focus();
            }

            if (errorText.Contains("пароль"))
            {
                PasswordInput.SelectAll();
                PasswordInput.Focus();
            }
        }

        private void textPasswordRemind_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AccountRecoveryWnd passwordRemind = new AccountRecoveryWnd(this);

                passwordRemind.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        public void Close()
        {
            Storyboard storyboard = (Storyboard)this.Resources["slideOutStoryboard"];

            storyboard.Completed += new EventHandler(PutAgainHomeBackgroudCtrl_Completed);
            storyboard.Begin(this);
        }

        void PutAgainHomeBackgroudCtrl_Completed(object sender, EventArgs e)
        {
            try
            {
                // The detach runs under a lock on the ClientUI type, and any exception from it is
                // swallowed.
                lock (typeof(DalviLin.Runtime.ClientUI))
                {
                    if (Parent != null && Parent is Panel)
                    {
                        ((Panel)Parent).Children.Remove(this);
                    }
                }
            }
            catch
            {
            }
        }

        private void bProxy_Click(object sender, RoutedEventArgs e)
        {
            ConnectionConfig config = new ConnectionConfig();

            config.ShowDialog();
        }

        private void bCreate_Click(object sender, RoutedEventArgs e)
        {
            CreateAccountWindow wnd = new CreateAccountWindow();

            // Only a true result continues; false or null leaves the fields as they were.
            if (wnd.ShowDialog() == true)
            {
                UserNameBox.Text = wnd.LoginTextBox.Text.Trim();
                PasswordInput.Password = wnd.PasswordBox.Password.Trim();

                DoLogin();
            }
        }

        private void llHelp_Click(object sender, EventArgs e)
        {
            // The help page is found one folder above the executing assembly's folder, under docs.
            var pi = new ProcessStartInfo
            {
                FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\docs\index.html"),
                UseShellExecute = true,
                Verb = "open"
            };
            Process.Start(pi);
        }
    }
}
