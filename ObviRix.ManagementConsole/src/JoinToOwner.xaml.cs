/*
 * Associates a user with a school or company chosen from a lookup. The prompt and the search types
 * depend on whether the user is academic. GenerateActions offers different actions for each
 * result, based on the result's type and the user's type. Each of these actions ends in
 * JoinAssociation, with a level string or with none. JoinAssociation picks one of two commands.
 * AssociateFinished then closes the window on success or re-enables the lookup, and busy keeps the
 * window open in between.
 */
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Action = Allador.Util.Action;


namespace ObviRix.ManagementConsole
{
    public partial class JoinToOwner : Window
    {
        private bool busy = false;
        internal readonly User user;
        /// <summary>
        /// When true, Normal users are not offered the limited action on school results.
        /// </summary>
        internal readonly bool forceLimitedAccount;

        public JoinToOwner(User user, bool forceLimitedAccount)
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, tileImage);

            this.user                = user;
            this.forceLimitedAccount = forceLimitedAccount;
            
            // Academic users can search only by T.U(15); other users can also search by
            // T.U(17).
            if (this.user.IsAcademicUser)
            {
                message.Content = string.Format(T.U(372), this.user.DisplayName);

                accountLookup.SetSearchTypes(T.U(15));
            }
            else
            {
                message.Content = string.Format(T.U(373), this.user.DisplayName);
                
                accountLookup.SetSearchTypes(T.U(15), T.U(17));
            }

            accountLookup.GenerateActionsHandler = GenerateActions;
        }

        /// <summary>
        /// For a School and a Normal user, this offers ShowAction plus ShowLimitedAction unless
        /// forceLimitedAccount is set. For a School and any other user type it offers ShowAction2,
        /// and for a Company it offers ShowAction2. Any other result gets no actions. School labels
        /// use T.U(340) when HigherEd is true and T.U(339) when it is false.
        /// </summary>
        private Action[] GenerateActions(object obj)
        {
            List<Action> actions = new List<Action>();

            if (obj is School)
            {
                if (user.UserType == UserType.Normal)
                {
                    actions.Add(new Action(string.Format(T.U(374), ((School)obj).HigherEd ? T.U(340) : T.U(339)), ShowAction));

                    if (!forceLimitedAccount) actions.Add(new Action(string.Format(T.U(375), ((School)obj).HigherEd ? T.U(340) : T.U(339)), ShowLimitedAction));
                }
                else actions.Add(new Action(string.Format(T.U(376), ((School)obj).HigherEd ? T.U(340) : T.U(339)), ShowAction2));

            }
            else if (obj is Company) actions.Add(new Action(T.U(377), ShowAction2));

            return actions.ToArray();
        }

        private void ShowAction(object sender, ActionArgs args)
		{
            // ShowAction and ShowLimitedAction differ only in the level string. ShowAction2 passes
            // null, so no level parameter is sent.
            JoinAssociation((Establishment)args.DataContext, T.U(378));
        }
		private void ShowLimitedAction(object sender, ActionArgs args)
		{
            JoinAssociation((Establishment)args.DataContext, T.U(379));
        }

        private void ShowAction2(object sender, ActionArgs args)
		{
            JoinAssociation((Establishment)args.DataContext, null);
        }

        private void JoinAssociation(Establishment account, string level)	
        {
            accountLookup.IsEnabled = false;
            busy               = true;

            Command command;

            // An Academic user with a non-empty OwnerGuid gets AssociateAccount with the user and
            // account IDs, and level is ignored. Every other user gets AssociateEstablishment,
            // with level added only when it is non-empty. For example, ShowAction2 on a Company
            // for a Normal user sends AssociateEstablishment with only the two IDs.
            if (user.UserType == UserType.Academic && user.OwnerGuid != Guid.Empty)
            {
                command         = new Command
                {
                    Priority    = CommandPriority.High,
                    Critical    = true,
                    CommandType = CommandType.AssociateAccount,
                };

                command.SetParamByName(T.U(380), user.ID.ToString());
                command.SetParamByName(T.U(76),  account.ID.ToString());
            }
            else
            {
                command         = new Command
                {
                    Priority    = CommandPriority.High,
                    Critical    = true,
                    CommandType = CommandType.AssociateEstablishment,
                };

                command.SetParamByName(T.U(27),  user.ID.ToString());
                command.SetParamByName(T.U(366), account.ID.ToString());

                if (!string.IsNullOrEmpty(level)) command.SetParamByName(T.U(367), level);
            }

            DataClientQueue.Add(command, AssociateFinished);
        }

        private void AssociateFinished(Command command)
        {
            // If the status is not Complete, busy is cleared and the lookup is enabled again.
            if (command.Status == CommandStatus.Complete)
            {
                Dispatcher.BeginInvoke( DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate()
                {
                    // The result is set only if the window does not already have one. busy is
                    // cleared first so that JoinToOwner_Closing does not cancel the close.
                    if (!DialogResult.HasValue)
                    {
                        busy         = false;
                        DialogResult = true;
                    }
                });
            }
            else
            {
                // Every non-Complete status leaves the window open and lets the user choose
                // another account.
                Dispatcher.BeginInvoke( DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate()
                {
                    busy                    = false;
                    accountLookup.IsEnabled = true;
                });
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void JoinToOwner_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = busy;
        }
    }
}
