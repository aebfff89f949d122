/*
 * Lets an operator grant product activations to one user. The constructor subscribes to the shared
 * product list and refreshes it, and when items arrive the filtered selection panel is built on
 * the UI thread. Save checks the chosen type, the activation count and the expiry date, then joins
 * the IDs of ticked product panels into one list and queues an AddActivations command. The reply
 * handler goes back through the dispatcher to either close the window or re-enable it. _panels
 * keeps each product's latest panel so that ticks survive panel recreation, and _saving blocks
 * closing while a command is in flight.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using Forms = System.Windows.Forms;

namespace ObviRix.ManagementConsole
{
    public partial class AddActivations : Window
    {
        /// <summary>
        /// The user who receives the activations: the ID goes into the command and the display name
        /// into the header.
        /// </summary>
        private readonly User _user;
        /// <summary>
        /// True from the moment the command is queued until a reply arrives; while set,
        /// Window_Closing refuses to close the window.
        /// </summary>
        private bool _saving;
        /// <summary>
        /// Checked by Unsubscribe before it detaches the product-list handler.
        /// </summary>
        private bool _subscribed = true;
        /// <summary>
        /// Maps a product ID to the latest panel created for it. OnPanelCreated reads it to carry a
        /// tick over to a new panel, and btnSave_Click reads it to decide which products are
        /// selected.
        /// </summary>
        private readonly Hashtable _panels = new Hashtable();

        public AddActivations(User user)
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, SearchIcon);
            _user = user;
            txtOrderNumber.Content = global::T.U(96) + _user.DisplayName;
            // The expiry date defaults to one year after today's date.
            dpExpireDate.Value = DateTime.Today.AddYears(1);
            // The handler is attached before Refresh, so a completion raised by this refresh is
            // not missed.
            Product.Products.RequestItemsCompleted += new EventHandler(Products_RequestItemsCompleted);
            Product.Products.Refresh();

            // Pre-selects the activation type from the user's role. Any other UserType leaves both
            // options unchecked, and btnSave_Click then refuses to save until one is chosen.
            switch (user.UserType)
            {
                case UserType.Student:
                case UserType.Guest:
                    sTypeByTitle.IsChecked = true;
                    break;
                case UserType.Instructor:
                case UserType.Administrator:
                case UserType.SuperUser:
                    sTypeByISBN.IsChecked = true;
                    break;
            }
        }

        private void Products_RequestItemsCompleted(object sender, EventArgs e)
        {
            // Queues the build onto the window's dispatcher, because CollectionPanel and the
            // panels it makes are UI elements.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(BuildProductPanel));
        }

        private void BuildProductPanel()
        {
            // Each filter pairs a caption with a predicate over Product. The first filter matches
            // everything and is the only one given true as its second argument.
            Filter[] filters = new Filter[]
            {
                new Filter(global::T.U(0), true, new FilterMatchHandler(MatchAll), true),
                new Filter(global::T.U(1), false, new FilterMatchHandler(MatchIsbn), true),
                new Filter(global::T.U(2), false, new FilterMatchHandler(MatchOutlineOrTitle), true),
                new Filter(global::T.U(3), false, new FilterMatchHandler(MatchOther), true),
                new Filter(global::T.U(4), false, new FilterMatchHandler(MatchOutlineExtension), true)
            };
            // CollectionPanel calls OnPanelCreated for the panels it creates, which is how _panels
            // gets filled.
            pnlAvailProducts.Child = new CollectionPanel(Product.Products, typeof(ProductSelectPanel), new PanelCreationHandler(OnPanelCreated), filters);
        }

        private static bool MatchAll(object item)
        {
            return true;
        }

        /// <summary>
        /// Together with MatchOther and MatchOutlineExtension, this places every product in at
        /// least one group. An outline with the first suffix comes here. Otherwise, an outline with
        /// either of the other two suffixes goes to MatchOutlineExtension even when the title
        /// matches. A title match without those suffixes comes here, and everything else goes to
        /// MatchOther.
        /// </summary>
        private static bool MatchOutlineOrTitle(object item)
        {
            Product product = (Product)item;
            // The outline and title are lowered before comparing, so case is ignored only if the
            // comparison strings are themselves lower case.
            string outline = product.OutlineFile.ToLower();
            return outline.EndsWith(global::T.U(6))
                || (product.Title.ToLower().Contains(global::T.U(7))
                    && !outline.EndsWith(global::T.U(8))
                    && !outline.EndsWith(global::T.U(9)));
        }

        private static bool MatchIsbn(object item)
        {
            // Unlike the other matchers, this ISBN test is case-sensitive.
            return ((Product)item).ISBN.Contains(global::T.U(5));
        }

        private static bool MatchOther(object item)
        {
            Product product = (Product)item;
            string outline = product.OutlineFile.ToLower();
            // This is the exact negation of MatchOutlineOrTitle OR MatchOutlineExtension, so a
            // product lands here only when neither of them accepts it.
            return !outline.EndsWith(global::T.U(6))
                && !product.Title.ToLower().Contains(global::T.U(7))
                && !outline.EndsWith(global::T.U(8))
                && !outline.EndsWith(global::T.U(9));
        }

        private static bool MatchOutlineExtension(object item)
        {
            string outline = ((Product)item).OutlineFile.ToLower();
            return outline.EndsWith(global::T.U(8)) || outline.EndsWith(global::T.U(9));
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from the shared product list once the window leaves the tree, so later
            // refreshes don't call back into it.
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            if (_subscribed)
            {
                // Removing with a new delegate works because delegates compare equal by target and
                // method.
                Product.Products.RequestItemsCompleted -= new EventHandler(Products_RequestItemsCompleted);
                _subscribed = true;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (sTypeByISBN.IsChecked != true && sTypeByTitle.IsChecked != true)
            {
                Forms.MessageBox.Show(global::T.U(97), global::T.U(24), Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
                return;
            }

            int activations = 0;
            if (optExpireAfter.IsChecked == true)
            {
                // The count is checked only when the count option is chosen. For example, "0",
                // "-3" or "abc" are rejected. Otherwise activations stays 0 and is never sent.
                if (!int.TryParse(txtActivations.Text.Trim(), out activations) || activations < 1)
                {
                    Forms.MessageBox.Show(global::T.U(98), global::T.U(24), Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
                    return;
                }
            }

            if (optExpireDate.IsChecked == true && !dpExpireDate.Value.HasValue)
            {
                Forms.MessageBox.Show(global::T.U(99), global::T.U(24), Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
                dpExpireDate.Focus();
                return;
            }

            string productIds = string.Empty;
            // Walking Product.Products rather than _panels keeps the IDs in list order. A product
            // with no recorded panel counts as unselected.
            foreach (Product product in Product.Products)
            {
                bool selected = false;
                if (_panels.ContainsKey(product.ID))
                    selected = ((ProductSelectPanel)_panels[product.ID]).Selected;
                if (selected)
                    productIds = productIds + product.ID + global::T.U(78);
            }
            // Each ID is followed by a separator, and Trim(',') strips commas from both ends of
            // the joined result.
            productIds = productIds.Trim(',');

            if (productIds.Length == 0)
            {
                Forms.MessageBox.Show(global::T.U(100), global::T.U(24), Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
                return;
            }

            // Detaching, disabling and setting _saving before queueing stops a refresh from
            // rebuilding the panels, and stops the user from editing, saving twice or closing
            // while the command runs.
            Unsubscribe();
            LayoutGrid.IsEnabled = false;
            _saving = true;

            Command command = new Command();
            command.CommandType = CommandType.AddActivations;
            command.SetParamByName(global::T.U(101), _user.ID.ToString());
            // Count and date parameters are added only for the option that is checked. The last
            // parameter sends the by-ISBN choice as the string "True" or "False".
            if (optExpireAfter.IsChecked == true)
                command.SetParamByName(global::T.U(102), activations.ToString());
            if (optExpireDate.IsChecked == true)
                command.SetParamByName(global::T.U(103), GlobalCommon.TimeStamp.Encode(dpExpireDate.Value.Value.Date));
            command.SetParamByName(global::T.U(104), productIds);
            command.SetParamByName(global::T.U(105), (sTypeByISBN.IsChecked == true).ToString());
            DataClientQueue.Add(command, new CommandHandler(SaveCompleted));
        }

        /// <summary>
        /// On failure the window is re-enabled, _saving is cleared and the status is shown.
        /// </summary>
        private void SaveCompleted(Command command)
        {
            // Both outcomes touch UI state, so each is queued onto the dispatcher. The status text
            // is read into a local first, so the message shows the status as it was here.
            if (command.Status == CommandStatus.Success)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(CloseAfterSave));
            else
            {
                string status = command.Status.ToString();
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { SaveFailed(status); }));
            }
        }

        private void SaveFailed(string status)
        {
            _saving = false;
            LayoutGrid.IsEnabled = true;
            Forms.MessageBox.Show(status, global::T.U(24), Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog window; during a save, Window_Closing cancels
            // that close.
            DialogResult = false;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = _saving;
        }

        private void OnPanelCreated(object sender, PanelCreationArgs e)
        {
            int productId = ((Product)e.Panel.DataContext).ID;
            // If a panel for this product already exists, the new panel inherits its tick and
            // replaces it in the table. A new product starts unticked.
            ISelectPanel previous = (ISelectPanel)_panels[productId];
            ((ISelectPanel)e.Panel).Selected = previous != null && previous.Selected;
            _panels[productId] = e.Panel;
        }

        private void CloseAfterSave()
        {
            // Skips the close if a result is already set. _saving must be cleared before
            // DialogResult is set, because setting it closes the window and Window_Closing would
            // otherwise cancel the close.
            if (!DialogResult.HasValue)
            {
                _saving = false;
                DialogResult = true;
            }
        }
    }
}
