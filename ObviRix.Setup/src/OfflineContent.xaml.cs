/*
 * Shows and drives the current user's offline preload content. Refresh queues a
 * GetOfflineContentInfo request, and command_Done applies the reply on the dispatcher thread
 * before calling Update. Update creates a PreloadThread for the selected content when none exists
 * yet. The thread's progress events come back through the dispatcher into UpdateContent, which
 * also cancels the preload when it reports an error. Changing the selection saves it with a
 * critical command, cancels any running preload and refreshes. Close asks the user before
 * cancelling an unfinished preload.
 */
using System;
using System.Threading;
using DalviLin.WCF.PortalService;
using DalviLin.Data;
using DalviLin.Runtime;
using Allador.Util;
using GlobalCommon;
using System.Windows.Controls;

namespace ObviRix.Setup
{
    /// <summary>
    /// Interaction logic for OfflineContent.xaml
    /// </summary>
    public partial class OfflineContent: UserControl, IClosableControl, IDataControl, IVisibilityTransition
    {
        /// <summary>
        /// Null means no content is selected. A server value of 0 is mapped to null.
        /// </summary>
        private Nullable<int> SelectedCdId;
        /// <summary>
        /// Non-null while a preload exists, and Cancel sets it back to null. The start button is
        /// enabled only while this is null and a selection exists.
        /// </summary>
        private PreloadThread Preloader;

        public OfflineContent()
        {
            InitializeComponent();
        }

        #region IVisibilityTransition Members

        public void MakeVisible()
        {
            ((System.Windows.Media.Animation.Storyboard)Resources["show"]).Begin(this);
        }

        public void MakeInvisible()
        {
            ((System.Windows.Media.Animation.Storyboard)Resources["hide"]).Begin(this);
        }

        #endregion


        #region IDataControl Members

        public void Refresh()
        {
            Refresh(null);
        }

        /// <summary>
        /// Loads the upper panel of the control - retrieves the status info
        /// </summary>
        public void Refresh(object scrollIntoViewItem)
        {
            CacheSizeBox.Text = WebCache.MaxCacheSizeInGB.ToString();
            // The panel stays disabled until command_Done receives a ResponseOK status and enables
            // it again.
            ContentBorder.IsEnabled = false;
            ErrorText.Visibility = System.Windows.Visibility.Collapsed;

            Command command = new Command();
            command.CommandType = CommandType.GetOfflineContentInfo;
            command.Priority = CommandPriority.High;
            command.SetParamByName("userid", User.Current.ID.ToString());
            // The reply is handled in command_Done, which moves its work onto the dispatcher
            // because it touches controls.
            DataClientQueue.Add(command, new CommandHandler(command_Done));
        }

        private void command_Done(Command c)
        {
            if (c.Status == CommandStatus.ResponseOK)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                {
                    // A reply of "0" gives null and the text "No content selected". A reply of
                    // "42" loads product 42 and shows its title.
                    this.SelectedCdId = Convert.ToInt32(c.GetParamByName("UserOfflineContentID"));
                    if (this.SelectedCdId.Value == 0)
                        this.SelectedCdId = null;
                    Product p = (this.SelectedCdId != null) ? Product.LoadById(this.SelectedCdId.Value) : null;
                    this.ProductTitleText.Text = (p != null) ? p.DisplayTitle : "No content selected";

                    // When this flag is true a fetch is in progress, so choosing another preload
                    // is blocked until it finishes.
                    bool fetchTimeAvailable = Convert.ToBoolean(c.GetParamByName("FetchTimePrntAvailable"));
                    SelectPreloadButton.IsEnabled = !fetchTimeAvailable;
                    if (fetchTimeAvailable)
                        StatusText.Text = "In progress...";
                    else
                    {
                        string encodedFetchTime = c.GetParamByName("FetchTime");
                        // Otherwise the date of the last fetch is shown as day, full month name
                        // and year. An empty value is shown as "[Never]".
                        StatusText.Text = (string.IsNullOrEmpty(encodedFetchTime)) ? "[Never]" : TimeStamp.Decode(encodedFetchTime).Date.ToString("d MMMM yyyy");
                    }

                    ContentBorder.IsEnabled = true;
                    ProgressText.Text = "";
                    // Once the info arrives, Update starts a preloader automatically if content is
                    // selected.
                    Update();
                });
            }
        }

        #endregion

        #region handlers

        private void btnSetSize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string s = CacheSizeBox.Text.Trim();
            int x;
            // Only whole numbers from 4 to 999 inclusive are accepted. For example, "3", "1000"
            // and "abc" are all rejected.
            if (!int.TryParse(s, out x) || x < 4 || x > 999)
            {
                System.Windows.Forms.MessageBox.Show("The cache size is not valid", ClientApp.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            WebCache.MaxCacheSizeInGB = x;
            System.Windows.Forms.MessageBox.Show(string.Format("The new cache size is {0} GB. Please restart the application", WebCache.MaxCacheSizeInGB), ClientApp.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        private void btnChange_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectPreloadWnd window = new SelectPreloadWnd(this.SelectedCdId);
            bool? result = window.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                // save the new CDID as command
                this.SelectedCdId = window.SelectedCDID;

                Command command = new Command();
                command.CommandType = CommandType.SavePreloadContent;
                // The save is marked Critical, unlike the info request.
                command.Critical = true;
                command.Priority = CommandPriority.High;
                command.SetParamByName("userid", User.Current.ID.ToString());
                command.SetParamByName("UserOfflineContentID", this.SelectedCdId.Value.ToString());
                DataClientQueue.Add(command);

                // Cancel runs before Refresh so that Preloader is null. The next Update, triggered
                // through command_Done, then creates a preloader for the newly chosen content.
                Cancel();
                Refresh();
            }
        }

        /// <summary>
        /// Start the download thread
        /// </summary>
        private void Update()
        {
            // The lock makes the null check and the creation of Preloader a single step.
            lock (this)
            {
                if (this.Preloader == null && this.SelectedCdId != null)
                {
                    ErrorText.Visibility = System.Windows.Visibility.Collapsed;
                    this.Preloader = new PreloadThread(User.Current.ID, this.SelectedCdId.Value);
                    // Progress events drive the display through UpdateContent.
                    this.Preloader.ProgressChanged += new EventHandler(workerThread_ProgressChanged);
                }
                UpdateContent();
            }
        }

        void workerThread_ProgressChanged(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread, so the update is posted to the
            // dispatcher.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                UpdateContent();
            });
        }

        private void Cancel()
        {
            if (this.Preloader != null)
            {
                this.Preloader.Cancel();
                this.Preloader = null;
                ProgressText.Text = "";
            }

            UpdateContent();
        }

        /// <summary>
        /// Update the display for download info
        /// </summary>
        private void UpdateContent()
        {
            if (this.Preloader != null && !string.IsNullOrEmpty(this.Preloader.ErrorMessage))
            {
                ProgressText.Text = string.Empty;
                ErrorText.Text = this.Preloader.ErrorMessage;
                ErrorText.Visibility = System.Windows.Visibility.Visible;
                // Cancel clears Preloader and calls UpdateContent again. That second pass takes
                // the else branch, which re-enables start, disables cancel and resets progress to
                // 0, while the error text stays visible.
                Cancel();
            }
            else
            {
                if (this.Preloader != null)
                    ProgressText.Text = (this.Preloader.RetrieverStatus == null) ? "" : this.Preloader.RetrieverStatus;
                else
                    ProgressText.Text = "";
                StartPreloadButton.IsEnabled = (this.SelectedCdId != null && this.Preloader == null);
                CancelPreloadButton.IsEnabled = (this.Preloader != null);
                // A null Progress is shown as 0.
                PreloadProgress.Value = (this.Preloader != null && this.Preloader.Progress != null) ? this.Preloader.Progress.Value : 0;
            }
        }

        private void btnStart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Update();
        }

        private void btnStop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Cancel();
        }

        #endregion

        #region IClosableControl

        public bool Close()
        {
            // The prompt appears only while a preloader exists and its progress is unknown or
            // below 100. At 100 the control closes without asking.
            if (this.Preloader != null && (this.Preloader.Progress == null || this.Preloader.Progress.Value < 100))
            {
                if (System.Windows.Forms.MessageBox.Show("There is an update operation currently running.\nDo you want to quit the window and cancel the operation?", ClientApp.Title, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                    return false;
            }

            // Cancel runs whether or not a preload existed. Returning true tells the caller the
            // control may close.
            Cancel();
            return true;
        }

        #endregion

    }
}
