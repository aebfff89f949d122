/*
 * Shows one license as a panel with a link label per supplied action, a line per product title,
 * and a status area. It registers with StatusPanel so that the monitor of an UpdateLicense or
 * ReloadLicense command for this license's ID is embedded in pnlStatus. While such a status is
 * shown, cmdPending is set. When the default status becomes visible again, the owning
 * establishment's license list is refreshed once.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DalviLin.Data;
using DalviLin.Controls;
using PortalService = DalviLin.WCF.PortalService;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for LicensePanel.xaml
    /// </summary>
    public partial class LicensePanel : UserControl
    {
        /// <summary>
        /// True from the moment a command status appears in pnlStatus until the default status
        /// shows again and the refresh runs.
        /// </summary>
        internal bool cmdPending = false;

        public LicensePanel(License lic, params Allador.Util.Action[] actions)
        {
            InitializeComponent();

            // Paired with the unregister in UserControl_Unloaded.
            StatusPanel.RegisterStatusContainer(this, EmbedStatus);

            this.DataContext = lic;

            foreach (Allador.Util.Action action in actions)
            {
                LinkLabel lbl = new LinkLabel();
                lbl.Tag = action;
                lbl.Text = action.Title;
                lbl.HorizontalAlignment = HorizontalAlignment.Left;
                lbl.Width = Double.NaN;
                lbl.Height = Double.NaN;
                lbl.Margin = new Thickness(0, 0, 0, 0);
                lbl.Padding = new Thickness(0, 0, 0, 0);
                // The action is read back from the label's Tag; its handler gets this panel and an
                // ActionArgs with the action and license, and an action without a handler does
                // nothing.
                lbl.Click += new EventHandler(delegate(object sender, EventArgs e)
                {
                    Allador.Util.Action act = (Allador.Util.Action)((LinkLabel)sender).Tag;
                    if (act.ActionHandler != null)
                        act.ActionHandler(this, new Allador.Util.ActionArgs(act, lic));
                });
                this.leftPanel.Children.Add(lbl);
            }

            foreach (Product title in lic.Titles)
            {
                TextBlock lbl = new TextBlock();
                lbl.Text = title.DisplayTitle;
                lbl.Margin = new Thickness(0, 0, 0, 0);
                lbl.Width = Double.NaN;
                lbl.Height = Double.NaN;
                this.titlePanel.Children.Add(lbl);
            }

            // With no actions the left column is collapsed.
            this.leftPanel.Visibility = this.leftPanel.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public void EmbedStatus(StatusPanel.EmbedStatusArgs statusArgs)
        {
            if (statusArgs.Status is CommandMonitor)
            {
                CommandMonitor monitor = (CommandMonitor)statusArgs.Status;
                // Commands are matched by type and by the LID parameter, compared as a string with
                // this license's ID.
                if (monitor.Command.CommandType == PortalService.CommandType.UpdateLicense &&
                    monitor.Command.GetParamByName("LID") == ((License)this.DataContext).ID.ToString())
                    statusArgs.EmbedStatusPanel(this.pnlStatus);

                if (monitor.Command.CommandType == PortalService.CommandType.ReloadLicense &&
                    monitor.Command.GetParamByName("LID") == ((License)this.DataContext).ID.ToString())
                    statusArgs.EmbedStatusPanel(this.pnlStatus);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StatusPanel.UnRegisterStatusContainer(this);
        }

        private void pnlStatus_LayoutUpdated(object sender, EventArgs e)
        {
            // The default status shows only while no command status is embedded.
            this.pnlDefaultStatus.Visibility = this.pnlStatus.Children.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            if (this.pnlDefaultStatus.Visibility == Visibility.Collapsed)
                cmdPending = true;
        }

        private void pnlDefaultStatus_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs once per pending command: cmdPending is cleared before the refresh so later
            // visibility changes do not refresh again.
            if (cmdPending && this.pnlDefaultStatus.IsVisible)
            {
                cmdPending = false;
                ((License)this.DataContext).Establishment.Licenses.Refresh();
            }
        }
    }
}
