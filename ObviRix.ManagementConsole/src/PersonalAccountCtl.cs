/*
 * Shows and edits the User held in DataContext through the uac account editor. For product admins
 * it adds progress clear and restore, copying settings from another user, and PIN deactivation.
 * Server work goes through DataClientQueue commands, and their completion handlers post message
 * boxes and button re-enabling through Dispatcher.BeginInvoke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using Allador.Util;
using System.Threading;
using ObviRix.Messages;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for PersonalAccountCtl.xaml
    /// </summary>
    public partial class PersonalAccountCtl : UserControl
    {
        public PersonalAccountCtl()
        {
            InitializeComponent();

            uac.SetRoles(null, null);

            // The three product-admin buttons are made visible only when a current user exists and
            // is a product admin.
            if (User.Current != null && User.Current.UserType == UserType.ProductAdmin)
            {
                btnClearUserProgress.Visibility = Visibility.Visible;
                btnRestoreUserProgress.Visibility = Visibility.Visible;
                btnFindUseridToCopy.Visibility = Visibility.Visible;
            }
        }

        private void SavePersonalAccount(object sender, RoutedEventArgs e)
        {
            // Nothing is applied while the email is invalid. Success is reported later by
            // uac_ApplyCompleted.
            if (!uac.HasValidEmail)
                MessageBox.Show(T.U(400), T.U(24), MessageBoxButtons.OK);
            else
                uac.Apply();
        }

        private void uac_ApplyCompleted(object sender, EventArgs e)
        {
            MessageBox.Show(T.U(393),
                T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void ActivationPIN_Click(object sender, EventArgs e)
        {
            Activations actWnd = new Activations((User)DataContext);
            actWnd.ShowDialog();
        }

        private void btnClearUserProgress_Click(object sender, EventArgs e)
        {
            // The product-admin check is repeated at click time, not only at construction.
            if (User.Current != null && User.Current.UserType == UserType.ProductAdmin)
            {
                ClearUserProgressWnd dlg = new ClearUserProgressWnd((User)DataContext);
                dlg.ShowDialog();
            }
        }

        private void btnRestoreUserProgress_Click(object sender, EventArgs e)
        {
            if (User.Current != null && User.Current.UserType == UserType.ProductAdmin)
            {
                RestoreUserProgressWnd dlg = new RestoreUserProgressWnd((User)DataContext);
                dlg.ShowDialog();
            }
        }

        private void SendMessageToPersonalSelf(object sender, EventArgs e)
        {
            SendMessage sendMessage = new SendMessage(DataContext);
            sendMessage.Show();
        }

        private void PersonalAccountCtl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Maintenance is shown only when viewing one's own account. PIN deactivation is shown
            // only when a product admin views someone else.
            adminMaint.Visibility = e.NewValue == User.Current ?
                Visibility.Visible : Visibility.Collapsed;
            deactivatePin.Visibility = e.NewValue != User.Current && User.Current != null && 
                User.Current.UserType == UserType.ProductAdmin ?
                Visibility.Visible : Visibility.Collapsed;
        }

        private void btnAdminMaint_Click(object sender, EventArgs e)
        {
            try
            {
                // The window type is found by name and constructed through reflection with four
                // bool arguments. A missing type makes CreateInstance throw, and any exception is
                // shown in full.
                Type t = Type.GetType(T.U(401));
                Window theWindow = (Window)Activator.CreateInstance(t, true, true, false, false);
                theWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        private void btnDeactivatePin_Click(object sender, EventArgs e)
        {
            // Disabled until a Succeeded or Failed result re-enables it.
            deactivatePin.IsEnabled = false;

            Command cDeactivatePin = new Command();
            cDeactivatePin.CommandType = CommandType.DeactivateUserPin;
            cDeactivatePin.SetParamByName(T.U(310),
                ((DalviLin.Data.User)DataContext).ID.ToString());
            DataClientQueue.Add(cDeactivatePin, 
                    new CommandHandler(CommandCompleted_DeactivatePin));
        }

        private void CommandCompleted_DeactivatePin(Command c)
        {
            try
            {
                // Only Succeeded and Failed post anything, and the try covers only the posting,
                // not the posted delegates.
                if (c.Status == CommandStatus.Succeeded)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
                    {

                        // The message wraps the value the command returned under the T.U(395)
                        // parameter between two fixed strings.
                        MessageBox.Show(T.U(394) + 
                            c.GetParamByName(T.U(395)) + 
                            T.U(396), T.U(24), MessageBoxButtons.OK);
                        deactivatePin.IsEnabled = true;
                    });
                }
                else if (c.Status == CommandStatus.Failed)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new ThreadStart(DeactivatePinFailed));
                }
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.ToString());
            }
        }

        private void DeactivatePinFailed()
        {
            MessageBox.Show(T.U(405), 
                T.U(24), MessageBoxButtons.OK);
            deactivatePin.IsEnabled = true;
        }

        private void btnFindUseridToCopy_Click(object sender, EventArgs e)
        {
            User currentUser = (User)DataContext;
            User targetUser = FindUser.DoFindUser();
            // A null result from FindUser ends the action. Picking the same user as the one shown
            // is refused before any confirmation.
            if (targetUser != null)
            {
                if (currentUser.ID == targetUser.ID)
                    MessageBox.Show(T.U(402),
                        T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                else
                {
                    if (MessageBox.Show(string.Format(T.U(403),
                        targetUser.DisplayName, currentUser.DisplayName),
                        T.U(24), MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                        == System.Windows.Forms.DialogResult.Yes)
                    {
                        // MoveUserSettings carries the shown user's ID and the chosen user's login
                        // as two named parameters.
                        Command cMoveSettings = new Command();
                        cMoveSettings.CommandType = CommandType.MoveUserSettings;
                        cMoveSettings.SetParamByName(T.U(359),
                            currentUser.ID.ToString());
                        cMoveSettings.SetParamByName(T.U(360),
                            targetUser.Login);
                        DataClientQueue.Add(cMoveSettings,
                            new CommandHandler(CommandCompleted_MoveSettings));
                    }
                }
            }
        }

        private void CommandCompleted_MoveSettings(Command c)
        {
            // The status is checked inside the dispatcher callback. A failure shows StatusDetail
            // with every T.U(399) occurrence removed.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                if (c.Status == CommandStatus.Succeeded)
                {
                    MessageBox.Show(T.U(397),
                        T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (c.Status == CommandStatus.Failed)
                {
                    MessageBox.Show(T.U(398) +
                        c.StatusDetail.Replace(T.U(399), ""),
                        T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            });
        }
    }
}
