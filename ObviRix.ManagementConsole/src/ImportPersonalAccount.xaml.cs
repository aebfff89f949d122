/*
 * Lets the user pick an account from a lookup control and queue a high-priority, critical
 * AssociateEstablishment command that links it to the establishment passed to the constructor. The
 * lookup shows only the results FilterResults accepts and gives each row one action, which runs
 * ShowAction. While the command is pending, the lookup is disabled and busy stops the window from
 * closing. On a Complete status, LookupFinished restores the controls on the dispatcher and runs
 * the search again.
 */
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    public partial class ImportPersonalAccount : Window
    {
        private bool busy        = false;
        internal readonly Establishment establishment;

        public ImportPersonalAccount(Establishment establishment)
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, tileImage);

            this.establishment = establishment;

            accountLookup.SetSearchTypes(T.U(11), T.U(12), T.U(13));

            // The lookup control calls these two callbacks: one to build the actions for a result
            // row and one to decide whether a result is shown.
            accountLookup.GenerateActionsHandler = GenerateActions;
            accountLookup.FilterResultsHandler   = FilterResults;
        }

        private Action[] GenerateActions(object obj)
		{
			return new Action[]
			{		
				new Action(T.U(365), ShowAction),
			};
		}

        private void ShowAction(object sender, ActionArgs args)
		{
			// The results are cleared before the command is queued, so the list is empty while it
			// runs; DoFind(true) in LookupFinished fills it again.
			accountLookup.Clear();

            accountLookup.IsEnabled = false;
            busy               = true;
            
            waitMsg.Visibility      = Visibility.Visible;

            Command command = new Command
            {
                Critical    = true,
                Priority    = CommandPriority.High,
                CommandType = CommandType.AssociateEstablishment,
            };

            // args.DataContext must be a User; any other object makes this cast throw
            // InvalidCastException.
            command.SetParamByName(T.U(27),  ((User)args.DataContext).ID.ToString());
            command.SetParamByName(T.U(366), establishment.ID.ToString());

            // Only a School gets the Academic user-type parameter; for any other establishment the
            // command carries just the two IDs.
            if (establishment is School) command.SetParamByName(T.U(367), UserType.Academic.ToString());
            
            DataClientQueue.Add(command, LookupFinished);
        }

        private void LookupFinished(Command command)
        {
            if (command.Status == CommandStatus.Complete)
            {
                // The UI changes are posted to the window's Dispatcher so that the WPF controls
                // are touched on the thread that owns them.
                Dispatcher.BeginInvoke( DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate()
                {
                    busy                    = false;
                    waitMsg.Visibility      = Visibility.Collapsed;
                    accountLookup.IsEnabled = true;
                    accountLookup.DoFind(true);
                });
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ImportPersonalAccount_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled whenever busy is true, so the window stays open from ShowAction
            // until LookupFinished clears the flag.
            e.Cancel = busy;
        }

        /// <summary>
        /// A result passes only if it is a User with an empty OwnerGuid and an allowed type: Normal
        /// or Academic for a School, only Normal otherwise. For example, an unowned Academic user
        /// is shown for a School but hidden for any other establishment.
        /// </summary>
        private bool FilterResults(object obj)
        {
            PortalObject pobj = (PortalObject)obj;
            bool result       = (pobj.ObjectType == PortalObjectType.User);

            if (result)
            {
                User user = PortalObjectConverter.ToUser(pobj, null);

                result = (user.OwnerGuid == Guid.Empty);

                if (result)
                {
                    if (establishment is School) result = (user.UserType == UserType.Normal || user.UserType == UserType.Academic); 
                    else result = (user.UserType == UserType.Normal);
                }
            }

            return result;
        }
    }
}
