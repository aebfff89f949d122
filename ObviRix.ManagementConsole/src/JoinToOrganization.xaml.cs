/*
 * Lets the user pick an organization from a lookup and queues a high-priority, critical
 * JoinOrganization command that links it to the school given to the constructor. While the command
 * runs, the lookup is disabled and busy makes Closing cancel. JoinFinished then closes the window
 * with DialogResult true on a Complete status, or re-enables the lookup so the user can try again.
 */
using System;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    public partial class JoinToOrganization : Window
    {
        private bool busy = false;
        internal readonly School school;

        public JoinToOrganization(School school)
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, tileImage);

            this.school = school;

            accountLookup.SetSearchTypes(T.U(16));

            accountLookup.GenerateActionsHandler = GenerateActions;
        }

        private Action[] GenerateActions(object obj)
		{
			return new Action[]
			{		
				new Action(T.U(369), ShowAction),
			};
		}

        private void ShowAction(object sender, ActionArgs args)
		{
            accountLookup.IsEnabled = false;
            busy               = true;

            Command command     = new Command
            {
                Priority        = CommandPriority.High,
                Critical        = true,
                CommandType     = CommandType.JoinOrganization,
            };

            command.SetParamByName(T.U(370), school.ID.ToString());
            // args.DataContext must be an Organization; any other object makes the cast throw.
            command.SetParamByName(T.U(349), ((Organization)args.DataContext).ID.ToString());

            DataClientQueue.Add(command, JoinFinished);
        }

        private void JoinFinished(Command command)
        {
            if (command.Status == CommandStatus.Complete)
            {
                Dispatcher.BeginInvoke( DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate()
                {
                    // The HasValue check keeps DialogResult from being set a second time if the
                    // window already has a result.
                    if (!DialogResult.HasValue)
                    {
                        // busy is cleared first, because setting DialogResult starts a close that
                        // JoinToOrganization_Closing would cancel while busy is still true.
                        busy         = false;
                        DialogResult = true;  
                    }
                });
            }
            else
            {
                // Every non-Complete status ends here: the window stays open and the lookup
                // accepts a new choice.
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

        private void JoinToOrganization_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = busy;
        }
    }
}
