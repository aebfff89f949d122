/*
 * Confirms and sends a request to delete one user's program data before a chosen cutoff date, for
 * the products ticked in a list. The user is kept as the DataContext and read back from it
 * wherever a name, ID or product list is needed. Each product panel is recorded in _panelGroup as
 * it is created, so ShouldClear can read its selection. RequestClear queues a critical command and
 * starts a five-minute watchdog; OnCommandComplete posts the outcome to the UI thread, where a
 * failure unlocks the form and success closes it. CancelTimer blocks closing while the watchdog
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DalviLin.Controls;
using DalviLin.Controls.DateControls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using MessageBox = System.Windows.Forms.MessageBox;
using Timer = System.Windows.Forms.Timer;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for ClearUserProgressWnd.xaml
    /// </summary>
    public partial class ClearUserProgressWnd
    {
        /// <summary>
        /// Enabled only between queuing the command and handling its outcome or timing out;
        /// CancelTimer checks it.
        /// </summary>
        readonly Timer _watchdog = new Timer();
        /// <summary>
        /// Maps a product ID to the newest selection panel for it; ShouldClear treats a product
        /// without an entry as unselected.
        /// </summary>
        readonly Dictionary<int, ISelectPanel> _panelGroup = new Dictionary<int, ISelectPanel>();

        public ClearUserProgressWnd(User user)
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, CloseImage);

            // Later methods cast DataContext back to User, so it has to stay a User while the
            // window is open.
            DataContext = user;

            _watchdog.Interval = 300000; // create one for a 5 minute interval
            _watchdog.Tick += TimedOut;

            lblUserName.Text = user.DisplayName;

            CollectionPanel p = new CollectionPanel(user.Products, typeof(ProductSelectPanel), OnPanelCreated);

            PanelHost.Child = p;
            DatePicker.Value = DateTime.Today;
        }

        /// <summary>
        /// Copies the Selected state of any earlier panel for the same product onto the new one,
        /// then stores the new panel under that ID, adding the key the first time.
        /// </summary>
        void OnPanelCreated(object a, PanelCreationArgs b)
        {
            var p = (Product) b.Panel.DataContext;
            int Pid = p.ID;

            ISelectPanel panel = null;
            if (_panelGroup.ContainsKey(Pid))
                panel = _panelGroup[Pid];

            ((ISelectPanel)b.Panel).Selected = panel != null ? panel.Selected : false ;

            if (_panelGroup.ContainsKey(Pid))
                _panelGroup[Pid] = (ISelectPanel) b.Panel;
            else
                _panelGroup.Add(Pid, (ISelectPanel) b.Panel);
        }

        /// <summary>
        /// Stops the watchdog first so CancelTimer no longer blocks the close that setting
        /// DialogResult causes.
        /// </summary>
        void TimedOut(object a, EventArgs b)
        {
            _watchdog.Stop();
            MessageBox.Show(@"This request is taking longer than five minutes to process, and has timed out.", @"Allador");
            DialogResult = true;
        }

        void RequestClear(object sender, RoutedEventArgs e)
        {
            int count = 0;
            var list = new StringBuilder();
            // Each ticked product adds its OutlineGuid and a trailing comma, so two ticked
            // products give "g1,g2,".
            foreach (ProductActivation a in ((User) DataContext).Products)
            {
                var p = a.Product;

                if (!ShouldClear(p)) continue;

                list.Append(p.OutlineGuid + @",");
                count++;
            }


            // An empty selection is reported before a missing date.
            if (count == 0)
            {
                MessageBox.Show("You must select at least one product before proceeding.", "Allador");
                return;
            }

            if (!DatePicker.Value.HasValue)
            {
                MessageBox.Show("You must choose a cutoff date before proceeding.", "Allador");
                return;
            }

            // One product reads "1 product" and two read "2 products".
            string productMessage = "";
            if (count > 1) productMessage = "s";

            var confirmation =
                "You are about to delete active program data before " +
                DatePicker.Value.Value.ToString(@"MM/dd/yyy") +
                " for the following " + count + " product" + productMessage + " for the following " + ((User) DataContext).DisplayName + 
                ".  This operation cannot be undone.  Do you want to continue?";
            
            if (MessageBox.Show(confirmation, @"Allador", System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Warning) ==
                System.Windows.Forms.DialogResult.Yes)
            {
                // Locks the inputs while the request is out; only OnClearFailed turns them back
                // on.
                ClearButton.IsEnabled = false;
                CancelButton.IsEnabled = false;
                PanelHost.IsEnabled = false;
                DatePicker.IsEnabled = false;
                PanelHost.Opacity = .5;
                PleaseWaitText.Visibility = Visibility.Visible;

                var cmd = new Command {CommandType = CommandType.ClearUserProgress, Critical = true};
                cmd.SetParamByName(@"pd_guids", list.ToString());
                // usr_id is the current user's ID and given_id the ID of the user whose data is
                // cleared.
                cmd.SetParamByName(@"usr_id", User.Current.ID.ToString());
                cmd.SetParamByName(@"date", DatePicker.Value.Value.ToString(@"yyyy-MM-dd"));
                cmd.SetParamByName(@"given_id", ((User) DataContext).ID.ToString());

                // The result handlers are posted to the dispatcher and run after this method
                // returns, so their Stop follows this Start.
                DataClientQueue.Add(cmd, OnCommandComplete);
                _watchdog.Start();
            }
        }

        /// <summary>
        /// May run off the UI thread, so the result is posted through the Dispatcher; a status
        /// other than Failed or Completed posts nothing and the form waits for the watchdog.
        /// </summary>
        void OnCommandComplete(Command a)
        {
            if (a.Status == CommandStatus.Failed)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(OnClearFailed));
            else if (a.Status == CommandStatus.Completed)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(OnClearCompleted));
        }

        bool ShouldClear(Product p)
        {
            bool f = false;

            if (_panelGroup.ContainsKey(p.ID))
                f = ((ProductSelectPanel) _panelGroup[p.ID]).Selected;

            return f;
        }


        /// <summary>
        /// Refuses a close while the watchdog is enabled, that is while a request is outstanding.
        /// </summary>
        private void CancelTimer(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_watchdog.Enabled)
                e.Cancel = true;
        }


        #region Boilerplates

        /// <summary>
        /// Unlocks the form so the request can be tried again with the same selection.
        /// </summary>
        private void OnClearFailed()
        {
            _watchdog.Stop();

            MessageBox.Show(@"Some entries for " + ((User) DataContext).DisplayName +
                            @" were not cleared.  Please contact Allador Support to investigate.", @"Allador");

            ClearButton.IsEnabled = true;
            CancelButton.IsEnabled = true;
            PanelHost.IsEnabled = true;
            DatePicker.IsEnabled = true;
            PanelHost.Opacity = 1.0;
            PleaseWaitText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stops the watchdog first so CancelTimer lets the close through, then closes with
        /// DialogResult true after the message.
        /// </summary>
        private void OnClearCompleted()
        {
            _watchdog.Stop();

            MessageBox.Show(@"Progress for " + ((User) DataContext).DisplayName, @"Allador");
            DialogResult = true;
        }

        #endregion Boilerplates

    }
}
