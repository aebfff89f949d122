/*
 * Lets an operator pick which of a user's products to restore progress reports for, then sends one
 * GetBackup command covering all of them. A CollectionPanel builds a select panel per product and
 * reports each one to panels_PanelCreation, which files it by product ID. Restore_Click reads the
 * selection back through that dictionary and joins the chosen outline GUIDs into one parameter.
 * Once the command is queued, the controls are locked and a five-minute timer runs. The command
 * callback posts to the UI thread, where success or failure stops the timer, and the Closing
 * handler refuses to close while the timer runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using Allador.Util;
using GlobalCommon;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for RestoreUserProgressWnd.xaml
    /// </summary>
    public partial class RestoreUserProgressWnd : Window
    {
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Holds the newest select panel for each product ID, so a product whose panel is recreated
        /// keeps only its latest entry.
        /// </summary>
        readonly Dictionary<int, ISelectPanel> panels = new Dictionary<int, ISelectPanel>();

        public RestoreUserProgressWnd(User user)
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, imageClose);

            DataContext = user;

            timer.Interval = 300000; // 5 minutes
            // The timer is started only in Restore_Click after the command is queued, so its tick
            // acts as a timeout for that one request.
            timer.Tick += new EventHandler(timer_Tick);

            label1.Text = user.DisplayName;

            // Content area
            borderContent.Child = new CollectionPanel(user.Products, typeof(ProductSelectPanel), new PanelCreationHandler(panels_PanelCreation));
        }

        /// <summary>
        /// The timer must be stopped before DialogResult is set, because the Closing handler
        /// cancels any close while the timer is enabled.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            System.Windows.Forms.MessageBox.Show(Properties.Resources.COMMUNICATION_PROBLEM, Properties.Resources.WIN_QUESTION);

            DialogResult = true;
        }


        /// <summary>
        /// The same product may get a new panel more than once. The new panel takes over the old
        /// panel's Selected state and replaces it in the dictionary, and a first-time panel starts
        /// unselected.
        /// </summary>
        void panels_PanelCreation(object sender, PanelCreationArgs e)
        {
            Product product = (Product)e.Panel.DataContext;
            int id = product.ID;

            //Preserve check state
            ISelectPanel previous = null;
            if (panels.ContainsKey(id)) previous = panels[id];
            ((ISelectPanel)e.Panel).Selected = previous != null ? previous.Selected : false;

            if (panels.ContainsKey(id)) panels[id] = (ISelectPanel)e.Panel;
            else panels.Add(id, (ISelectPanel)e.Panel);
        }

        void Restore_Click(object sender, RoutedEventArgs e)
        {
            int length = 0;
            System.Text.StringBuilder outline = new System.Text.StringBuilder();
            // Each selected product appends its outline GUID and a semicolon, so two selections
            // give "A;B;", and length counts them.
            foreach (ProductActivation activation in ((User)DataContext).Products)
            {
                Product product = activation.Product;
                if (OneOfProductsSelected(product))
                {
                    outline.AppendFormat("{0};", product.OutlineGuid);
                    length++;
                }
            }
            if (length == 0)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.NO_PROGRESS_SELECTED, Properties.Resources.WIN_QUESTION);
                return;
            }
            string p = String.Empty;
            if (length > 1) p = "es";
            if (System.Windows.Forms.MessageBox.Show(String.Format("Proceeding with this action will overwrite {0} progress report{1} for {2}. Any changes made since a backup occurred will be lost.\n\nContinue restore?",
                length, p, ((User)DataContext).DisplayName), Properties.Resources.WIN_QUESTION,
                MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
            {
                // Locks the window for the duration of the request. RestoreFailed reverses each of
                // these steps, while success closes the window instead.
                label3.Visibility = System.Windows.Visibility.Visible;
                buttonRestore.IsEnabled = false;
                buttonCancel.IsEnabled = false;
                borderContent.IsEnabled = false;
                borderContent.Opacity = 0.5;

                Command command = new Command();
                command.CommandType = CommandType.GetBackup;
                command.Critical = true;

                command.SetParamByName(Parameter.USER_ID, ((User)DataContext).ID.ToString());
                command.SetParamByName(Parameter.PRODUCT_IDS, outline.ToString());
                DataClientQueue.Add(command, new CommandHandler(DataClientQueue_CommandReturned));

                timer.Start();
            }
        }

        void DataClientQueue_CommandReturned(Command command)
        {
            // Results are posted to the Dispatcher so the UI work runs on the window's thread. Any
            // status other than Failed or Success does nothing and leaves the timer running.
            if (command.Status == CommandStatus.Failed)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(RestoreFailed));

            if (command.Status == CommandStatus.Success)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(RestoreSucceeded));
        }


        /// <summary>
        /// A product with no registered panel counts as unselected.
        /// </summary>
        bool OneOfProductsSelected(Product product)
        {
            bool result = false;
            if (panels.ContainsKey(product.ID)) result = ((ProductSelectPanel)panels[product.ID]).Selected;
            return result;
        }

        void RestoreUserProgressWnd_Closing(object sender, CancelEventArgs e)
        {
            // Blocks every close, including the title-bar close, while a request is outstanding.
            if (timer.Enabled) e.Cancel = true;
        }

        #region Restore finish event handlers

        void RestoreFailed()
        {
            timer.Stop();
            System.Windows.Forms.MessageBox.Show("Could not restore " + ((User)DataContext).DisplayName + ".\nNo backup files were found.", Properties.Resources.WIN_QUESTION);
            buttonRestore.IsEnabled = true;
            buttonCancel.IsEnabled = true;
            borderContent.IsEnabled = true;
            borderContent.Opacity = 1;
            label3.Visibility = System.Windows.Visibility.Collapsed;
        }

        void RestoreSucceeded()
        {
            timer.Stop();
            System.Windows.Forms.MessageBox.Show("Restored progress reports for " + ((User)DataContext).DisplayName + ".", Properties.Resources.WIN_QUESTION);
            DialogResult = true;
        }

        #endregion
    }
}
