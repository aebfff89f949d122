/*
 * Confirms and sends a request to delete a class's recorded program data before a chosen cutoff
 * date, for the products ticked in a list. The constructor fills the labels and builds one panel
 * list for the students and one for the products. Each product panel is recorded in _panelGroup as
 * it is created, so that RequestClear can later read its tick through ShouldClear. RequestClear
 * queues one critical command and starts a five-minute watchdog. OnCommandComplete moves the
 * outcome to the UI thread, where OnClearFailed unlocks the form again and OnClearCompleted closes
 * the dialog, while CancelTimer blocks closing as long as the watchdog runs.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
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
    /// Interaction logic for ClearStudentProgressWnd.xaml
    /// </summary>
    public partial class ClearStudentProgressWnd
    {
        readonly Class _class;
        /// <summary>
        /// Maps a product ID to the latest selection panel created for that product; ShouldClear
        /// reads selections only from here, so a product whose panel was never created counts as
        /// unselected.
        /// </summary>
        readonly Hashtable _panelGroup = new Hashtable();
        /// <summary>
        /// Runs only between queuing the command and receiving its outcome; its Enabled state is
        /// what CancelTimer checks.
        /// </summary>
        readonly Timer _watchdog = new Timer();
        readonly User _teacher;

        public ClearStudentProgressWnd(User teacher, Class classToClear)
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, CloseImage);

            _class = classToClear;
            _teacher = teacher;

            _watchdog.Interval = 300000; // create one for a 5 minute interval
            _watchdog.Tick += TimedOut;

            lblClassName.Text = _class.DisplayName;
            lblTeacherName.Text = _teacher.FirstName + @" " + _teacher.LastName;
            lblUserNote.Text = @"You are about to reset date and product information for the users listed above on behalf of user " + _teacher.DisplayName + ".";

            InitPanels();

            DatePicker.Value = DateTime.Today;
            ProductsExpander.IsExpanded = false;

            ((Storyboard) Resources["HoverOff"]).Begin(this);
        }

        /// <summary>
        /// Stops the watchdog before setting DialogResult, because CancelTimer cancels any close it
        /// handles while the timer is enabled and would keep the window open.
        /// </summary>
        void TimedOut(object a, EventArgs b)
        {
            _watchdog.Stop();
            MessageBox.Show(@"This request is taking longer than five minutes to process, and has timed out.", @"Allador");
            DialogResult = true;
        }


        void InitPanels()
        {
            var spliceStudents = new CollectionPanel(_class.Students, typeof (UserPanel));
            var spliceProducts = new CollectionPanel(_class.Products, typeof (ProductSelectPanel), OnProductPanelCreated);

            StudentList.Child = spliceStudents;
            ProductList.Child = spliceProducts;
        }

        /// <summary>
        /// A CollectionPanel may create a new panel for a product already shown; the new panel
        /// takes over the old one's Selected state, so a tick survives, and then replaces it in the
        /// map. A product seen for the first time starts unselected.
        /// </summary>
        void OnProductPanelCreated(object a, PanelCreationArgs b)
        {
            var p = (Product) b.Panel.DataContext;
            int Pid = p.ID;

            var panel = (ISelectPanel) _panelGroup[Pid];

            ((ISelectPanel) b.Panel).Selected = panel != null ? panel.Selected : false;

            _panelGroup[Pid] = b.Panel;
        }

        void RequestClear(object sender, RoutedEventArgs e)
        {
            int count = 0;
            var list = new StringBuilder();
            // Builds pd_guids with a comma after each entry, so two ticked products give "g1,g2,"
            // and a count of 2.
            foreach (ProductActivation a in _class.Products)
            {
                var p = a.Product;

                if (!ShouldClear(p)) continue;

                list.Append(p.OutlineGuid + @",");
                count++;
            }


            // Product selection is checked before the date, so with neither given only the product
            // message shows.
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

            // One product reads "1 product" and three read "3 products"; the student count comes
            // from the whole class, not from any selection.
            string productMessage = "";
            if (count > 1) productMessage = "s";

            string studentMessage = "";
            if (_class.Students.Count > 1) studentMessage = "s";

            var confirmation =
                "You are about to delete active program data before " +
                 DatePicker.Value.Value.ToString(@"MM/dd/yyy") +
                " for the following " + count + " product" + productMessage + " for the following " + _class.Students.Count +
                " student" + studentMessage + " in " + _class.Name +
                ".  This operation cannot be undone.  Do you want to continue?";

            // Only Yes goes on; No leaves the form as it was.
            if (MessageBox.Show(confirmation, "Allador", System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Warning) ==
                System.Windows.Forms.DialogResult.Yes)
            {
                // The inputs stay locked until OnClearFailed unlocks them or the window closes;
                // the student list is not part of this.
                ClearButton.IsEnabled = false;
                CancelButton.IsEnabled = false;
                ProductList.IsEnabled = false;
                DatePicker.IsEnabled = false;
                ProductList.Opacity = .5;
                PleaseWaitText.Visibility = Visibility.Visible;

                var cmd = new Command {CommandType = CommandType.ClearClassProgress, Critical = true};
                cmd.SetParamByName(@"cls_id", _class.ID.ToString());
                cmd.SetParamByName(@"pd_guids", list.ToString());
                // The date is sent as yyyy-MM-dd, whatever format the confirmation text used.
                cmd.SetParamByName(@"date", DatePicker.Value.Value.ToString(@"yyyy-MM-dd"));
                // usr_id is User.Current's ID; _teacher is used only for the labels.
                cmd.SetParamByName(@"usr_id", User.Current.ID.ToString());

                // OnClearFailed and OnClearCompleted are posted to the dispatcher and so run after
                // this method returns, which puts their Stop after this Start.
                DataClientQueue.Add(cmd, OnCommandComplete);
                _watchdog.Start();
            }
        }

        /// <summary>
        /// May run off the UI thread, so the result is posted through the Dispatcher; any status
        /// other than Failed or Completed posts nothing and leaves the form waiting until the
        /// watchdog fires.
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
            bool c = false;
            if (_panelGroup.Contains(p.ID))
                c = ((ProductSelectPanel) _panelGroup[p.ID]).Selected;

            return c;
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
        /// Restores every control locked in RequestClear so the user can try again with the same
        /// selection.
        /// </summary>
        private void OnClearFailed()
        {
            _watchdog.Stop();

            MessageBox.Show(@"Some entries for " + _class.Name +
                            @" were not cleared.  Please contact Allador Support to investigate.", @"Allador");

            ClearButton.IsEnabled = true;
            CancelButton.IsEnabled = true;
            ProductList.IsEnabled = true;
            DatePicker.IsEnabled = true;
            ProductList.Opacity = 1.0;
            PleaseWaitText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The watchdog is stopped first so CancelTimer lets the DialogResult close through;
        /// CheckForClearedProgress is called on the class's teacher before closing.
        /// </summary>
        private void OnClearCompleted()
        {
            _watchdog.Stop();

            MessageBox.Show(@"Progress for " + _class.Name, @"Allador");
            _class.Teacher.CheckForClearedProgress();

            DialogResult = true;
        }

        #endregion Boilerplates
    }
}
