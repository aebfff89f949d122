/*
 * Lets the signed-in user merge another account into the current one: a click handler checks the
 * typed login and password, asks for confirmation, and queues a critical merge command on
 * DataClientQueue. When that command finishes, MergeCommandHandler reports the outcome in the
 * status text block through the control's Dispatcher. The merge button stays disabled from queuing
 * until the handler sees a success or failed status. MakeVisible and MakeInvisible only start
 * storyboards from the control's resources.
 */
#region Using

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using DalviLin;
using DalviLin.Runtime;
using DalviLin.Data;
using DalviLin.Controls;

using DalviLin.WCF.PortalService;

using Timer = System.Threading.Timer;

using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

using GlobalCommon.Text;
#endregion Using

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for MergeMyAccounts.xaml
    /// </summary>
    public partial class MergeMyAccounts : UserControl, IVisibilityTransition
    {
        #region Constructor ...

        public MergeMyAccounts()
        {
            InitializeComponent();
        }

        #endregion Constructor ...

        /// <summary>
        /// The "visibility" resource must be a Storyboard, or the cast throws; it is started with
        /// this control as its target.
        /// </summary>
        public void MakeVisible()
        {
            ((Storyboard)this.Resources[ "visibility" ]).Begin(this);
        }

        public void MakeInvisible()
        {
            ((Storyboard)this.Resources[ "invisibility" ]).Begin(this);
        }

        #region Control Events

        /// <summary>
        /// Checks run in a fixed order: empty login, login equal to the current one, empty
        /// password. The first failure shows a message, focuses the offending box and returns
        /// without queuing anything.
        /// </summary>
        private void On_btnMerge_Clicked( object sender, RoutedEventArgs e )
        {
            this.tblStatus.Text = string.Empty;
            if(this.txtOtherAccountID.Text.Trim().Length == 0)
            {
                MessageBox.Show("Atu Account ID (ID orbis_portal) din antani nu poate fi NULL",
                    "Merge my accounts", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                txtOtherAccountID.Focus();
                return;
            }

            // The comparison ignores case and surrounding spaces, so " Admin " is rejected when
            // the current login is "admin".
            if(string.Compare(this.txtOtherAccountID.Text.Trim(), User.Current.Login, true) == 0)
            {
                MessageBox.Show("Cont-ul atasat, de merge, trebuie sa fie DIFERIT de contul curent !",
                    "Merge my accounts", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                txtOtherAccountID.Focus();
                return;
            }

            // The password is trimmed first, so a password of only spaces counts as empty.
            if(this.txtPassword.Password.Trim().Length == 0)
            {
                MessageBox.Show("Parola Atu Account (ID orbis_portal) din antani nu poate fi NULL",
                    "Merge my accounts", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                txtPassword.Focus();
                return;
            }
            
            // Only a Yes answer queues the merge; No leaves the form and button as they are.
            if(MessageBox.Show(string.Format("Doriti sa operatzi MERGE intre : {0} si {1}" +
                "\nATENTIE !!!! Operatia este IREVERSIBILA !", txtOtherAccountID.Text.Trim(), User.Current.Login),
                "Merge my accounts",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
            {
                this.tblStatus.Text = "Procesez ...";

                Command cmd = new Command();
                cmd.CommandType = CommandType.MergeAccount;
                cmd.Critical = true;
                cmd.Priority = CommandPriority.Critical;

                // The current user's ID is paired with the other account's login, and the password
                // is hashed by StringUtils before being placed in the command.
                cmd.SetParamByName(Command.ParamUserId, User.Current.ID.ToString());
                cmd.SetParamByName(Command.ParamLogin, txtOtherAccountID.Text.Trim());
                cmd.SetParamByName(Command.ParamPassword, StringUtils.GeneratePasswordHashString(txtPassword.Password.Trim()));

                // The button is disabled right after queuing so a second merge cannot be sent
                // while this one is pending.
                DataClientQueue.Add(cmd, new CommandHandler(this.MergeCommandHandler));
                this.btnMerge.IsEnabled = false;
            }
        }

        #endregion

        #region Helper Methods

        private void MergeCommandHandler(Command cmd)
        {
            // BeginInvoke moves the status and button updates onto the control's dispatcher and
            // returns without waiting for them.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(
                    delegate {
                        // Success shows a fixed message and re-enables the button for another
                        // merge.
                        if(cmd.Status == CommandStatus.Success)
                        {
                            this.tblStatus.Text = "Merge efectuat cu success !";
                            this.btnMerge.IsEnabled = true;
                        }
                        else if(cmd.Status == CommandStatus.Failed)
                        {
                            // Shows the failure detail without its first 10 characters; a detail
                            // shorter than 10 is shown whole, and a missing one as empty.
                            string detail = cmd.StatusDetail ?? string.Empty;
                            this.tblStatus.Text = detail.Length >= 10 ? detail.Remove(0, 10) : detail;
                            this.btnMerge.IsEnabled = true;
                        }
                   }
            ));
        }

        #endregion

    }
}
