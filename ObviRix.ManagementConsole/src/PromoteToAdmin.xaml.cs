/*
 * A dialog lists the non-admin users of a School, Organization or Company and sends a command
 * making the chosen user an admin. The constructor takes the container's NonAdmins collection and
 * invalidates it before display. It then attaches a promote action to each user panel. onPromote
 * locks the controls, sets m_NoClose and queues a critical ADM_SetOrgAdmin command.
 * commandCompleted goes through the Dispatcher to clear m_NoClose and close the window with
 * success, while onClosing cancels any close attempted while m_NoClose is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.WCF.PortalService;
using DalviLin.Controls;
using DalviLin.Data;
using Allador.Util;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for PromoteToAdmin.xaml
    /// </summary>
    public partial class PromoteToAdmin
    {
        internal readonly object m_Container;
        /// <summary>
        /// True while a promote command is pending; onClosing refuses to close the window until
        /// commandCompleted clears it.
        /// </summary>
        internal bool m_NoClose;
        public PromoteToAdmin(object container)
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, m_Logo);

            m_Container = container;
            // For a School the header names the role as "instructeur" or "encadrant" depending on
            // HigherEd; any other container shows its type name, e.g. "Organization".
            if (container is School)
                m_HeaderLabel.Content = string.Format(Properties.Resources.SelectStudentForPromotion,
                                                       ((School) container).HigherEd ? "instructeur" : "encadrant");
            else 
                m_HeaderLabel.Content = string.Format(Properties.Resources.SelectStudentForPromotion,
                                                       container.GetType().Name);

            IManagedCollection nonAdmins;
            // Any container other than these three types aborts construction with an exception.
            if (container is School)
                nonAdmins = ((School) container).NonAdmins;
            else if (container is Organization)
                nonAdmins = ((Organization) container).NonAdmins;
            else if (container is Company)
                nonAdmins = ((Company) container).NonAdmins;
            else 
                throw new Exception(Properties.Resources.PromoteToAdminCant);
            nonAdmins.Invalidate();
            
            // Each user panel carries one promote action whose handler receives that user as the
            // action's DataContext.
            m_CandidateList.Child = new CollectionPanel(nonAdmins, typeof (UserPanel),
                                                        new Allador.Util.Action(Properties.Resources.PromoteToAdmin, onPromote));
        }

        private void onPromote(object sender, ActionArgs args)
        {
            m_NoClose = true;
            m_PromoteBtn.IsEnabled = false;
            m_CandidateList.IsEnabled = false;

            string ID;
            // The container's ID is sent under the "schoolid" parameter whether it is an
            // Organization or an Establishment.
            if (m_Container is Organization)
                ID = ((Organization) m_Container).ID.ToString();
            else if (m_Container is Establishment)
                ID = ((Establishment) m_Container).ID.ToString();
            else
                return;

            var cmd = new DalviLin.WCF.PortalService.Command
                          {
                              CommandType = CommandType.ADM_SetOrgAdmin,
                              Critical = true
                          };
            cmd.SetParamByName("schoolid", ID);
            cmd.SetParamByName("personid", ((User) args.DataContext).ID.ToString());
            // commandCompleted is called once the queue has finished with the command.
            DataClientQueue.Add(cmd, commandCompleted);
        }

        private void commandCompleted(DalviLin.WCF.PortalService.Command cmd)
        {
            // Window state is changed only on the UI thread, by posting the work through the
            // Dispatcher.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                         (System.Threading.ThreadStart) delegate
                                                                                {
                                                                                    m_NoClose = false;
                                                                                    // m_NoClose must be cleared first, because setting
                                                                                    // DialogResult closes the window and raises
                                                                                    // onClosing, which would otherwise cancel the close.
                                                                                    DialogResult = true;
                                                                                });
        }

        private void onCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void onClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = m_NoClose;
        }
    }
}
