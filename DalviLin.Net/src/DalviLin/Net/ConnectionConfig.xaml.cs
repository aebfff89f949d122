/*
 * Dialog for editing the proxy settings held by the static DefaultWebProxy properties. The
 * constructor fills the fields from those properties. OK writes the fields back through
 * ChangeProxySettings and closes with DialogResult true, and Cancel closes with false. UpdateView
 * enables the username, password and domain fields, and brightens their labels, only while the
 * custom-credentials option is checked.
 */
using System;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DalviLin.Runtime;
using DalviLin;
using System.Reflection;

namespace DalviLin.Net
{
    /// <summary>
    /// Interaction logic for ConnectionConfig.xaml
    /// </summary>
    public partial class ConnectionConfig : Window
    {
        public ConnectionConfig()
        {
            InitializeComponent();

			// Looks up the helper type by assembly-qualified name at run time and calls its public
			// static method, passing this window and the logo image.
			Type getImageDataFileT = Type.GetType("DalviLin.Controls.WindowUtils, DalviLin.Controls");
			MethodInfo GetImageMethod = getImageDataFileT.GetMethod("FixBorderlessWindow", BindingFlags.Public | BindingFlags.Static);

			GetImageMethod.Invoke(null, new object[] { this, 28, false, null, null, LogoImage });


            AddressBox.Text = DefaultWebProxy.Address;
            
            UsernameBox.Text = DefaultWebProxy.Username;
            PasswordBox.Password = DefaultWebProxy.Password;
            DomainBox.Text = DefaultWebProxy.Domain;

            // Exactly one of the two radio buttons is set, so UpdateView below always sees a
            // defined choice.
            if(DefaultWebProxy.UseWindowsCredentials)
                WindowsCredentialsButton.IsChecked = true;
            else
                CustomCredentialsButton.IsChecked = true;

            // Called explicitly so the credential fields start enabled or disabled to match the
            // stored option.
            UpdateView();

            DisableSslCheckBox.IsChecked = DefaultWebProxy.DisableSSL;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The proxy counts as enabled only when the trimmed address is non-empty, so an
            // address of "   " saves useProxy as false. Every text field, the password included,
            // is trimmed before it is stored.
            DefaultWebProxy.ChangeProxySettings(AddressBox.Text.Trim().Length > 0, 
                WindowsCredentialsButton.IsChecked == true, UsernameBox.Text.Trim(), PasswordBox.Password.Trim(),
                DomainBox.Text.Trim(), AddressBox.Text.Trim(), DisableSslCheckBox.IsChecked == true);

            // Setting DialogResult closes a window shown with ShowDialog and returns this value to
            // the caller.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void rdbtnCredentialOption_Checked(object sender, RoutedEventArgs e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            bool enable = CustomCredentialsButton.IsChecked == true;

            UsernameBox.IsEnabled = enable;
            PasswordBox.IsEnabled = enable;
            DomainBox.IsEnabled = enable;

            // White marks the labels as active and gray as inactive, following the same flag as
            // IsEnabled.
            Brush color = enable ? Brushes.White : Brushes.Gray;

            UsernameLabel.Foreground = color;
            PasswordLabel.Foreground = color;
            DomainLabel.Foreground = color;
        }
    }
}
