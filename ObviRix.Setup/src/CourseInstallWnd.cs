/*
 * A WPF dialog that installs a course from its source disks into a target folder, one disk at a
 * time. Window_Loaded hooks a registered window message and starts the run. If no outline is known
 * yet, BeginInstall scans CD-ROM drives on a worker thread. That scan loads the outline XML, fills
 * FileQueue and posts BeginInstall again. BeginInstall then runs CopyCDToTarget for the entry at
 * CurrentIndex. That starts a task tagged with CurrentTaskId, and TaskProgress's completion report
 * advances CurrentIndex and re-enters BeginInstall. Once the queue is used up, CheckPatches offers
 * patches and closes the dialog, while InstallComplete decides whether the window may close.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Xml;
using MessageBox = System.Windows.Forms.MessageBox;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;

namespace ObviRix.Setup
{
    /// <summary>
    /// Interaction logic for CourseInstallWnd.xaml
    /// </summary>
    public partial class CourseInstallWnd : Window
    {
        /// <summary>
        /// Backing field for ForceUpdates; when true, CheckPatches opens the patch window for a
        /// matching product without asking the user first.
        /// </summary>
        private bool ForceUpdateEnabled;
        internal string OutlineFile;
        internal XmlDocument OutlineDocument;
        /// <summary>
        /// Index into FileQueue of the disk to copy next; TaskProgress increments it after each
        /// finished task, and once it equals FileQueue.Count, BeginInstall moves on to
        /// CheckPatches.
        /// </summary>
        internal int CurrentIndex;
        /// <summary>
        /// Filled by FindCoursesOnCD: the first entry names the outline file and any further
        /// entries name the later disks listed in the outline.
        /// </summary>
        internal readonly List<string> FileQueue = new List<string>();
        internal string CourseVersion;
        internal string TargetPath;
        internal string SourceFolder;
        /// <summary>
        /// SourceType selects the copy route in CopyCDToTarget (task service, local copy or FTP)
        /// and whether BeginInstall registers the target as a local source.
        /// </summary>
        private readonly ContentSource ContentSource;
        internal CourseFiles CourseFileSet;
        /// <summary>
        /// Window_Closing cancels any close while this is false; it is cleared while a copy runs
        /// and set again on cancel, fatal error, missing disk, failed start and finish.
        /// </summary>
        internal bool InstallComplete;
        /// <summary>
        /// Set for the length of a CD scan so FindCoursesOnCD does not start a second scan over the
        /// first.
        /// </summary>
        internal bool IsScanning;
        /// <summary>
        /// Guid.Empty means no task is running: CopyCDToTarget refuses to start while it is set,
        /// and TaskProgress drops reports carrying any other id.
        /// </summary>
        internal Guid CurrentTaskId = Guid.Empty;
        internal uint TaskbarMessageId;
        internal HwndSource WindowSource;


        /// <summary>
        /// Only stores the arguments and subscribes to device changes; the install itself starts
        /// from Window_Loaded once the window handle exists.
        /// </summary>
        public CourseInstallWnd(string outlineFile, string target, ContentSource contentSource)
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 26, false, null, null, Logo);
            OutlineFile = outlineFile;
            TargetPath = target;
            ContentSource = contentSource;
            PathText.Text = target;
            // Subscribing lets a disc insertion restart BeginInstall, for example after the user
            // is asked for the next disk.
            if (ClientUI.MainWindow != null && ClientUI.MainWindow is IDeviceChange)
                ((IDeviceChange)ClientUI.MainWindow).OnDeviceChange += new EventHandler(CourseInstallWnd_OnDeviceChange);
        }

        /// <summary>
        /// Gets or sets whether patches must be forced to install.
        /// </summary>
        /// <value><c>true</c> to force patches; otherwise, <c>false</c>.</value>
        public bool ForceUpdates
        {
            get { return ForceUpdateEnabled; }
            set { ForceUpdateEnabled = value; }
        }

        /// <summary>
        /// Removes the handler added by the constructor; a new delegate over the same instance
        /// method compares equal, so the removal matches.
        /// </summary>
        ~CourseInstallWnd()
        {
            if (ClientUI.MainWindow != null && ClientUI.MainWindow is IDeviceChange)
                ((IDeviceChange)ClientUI.MainWindow).OnDeviceChange -= new EventHandler(CourseInstallWnd_OnDeviceChange);
        }

        void CourseInstallWnd_OnDeviceChange(object sender, EventArgs e)
        {
            // Work is marshalled to the UI thread because BeginInstall touches controls, and it
            // restarts only while the dialog is visible.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                delegate
                {
                    if (IsVisible)
                        BeginInstall();
                }));
        }

        /// <summary>
        /// Called from Window_Loaded. With neither a parsed outline nor an outline file name it
        /// only shows the status text and starts no scan. In that case a retry or a device change
        /// starts the scan.
        /// </summary>
        void CourseInstallWnd_OnDeviceChange()
        {
            if (OutlineDocument == null && OutlineFile == null)
            {
                StatusText.Text = StringTable.GetString(148);
                ProgressPanel.Visibility = Visibility.Visible;
            }
            else
                BeginInstall();
        }

        void Window_Closing(object sender, CancelEventArgs e) 
        {
            if (InstallComplete && CourseFileSet != null)
            {
                CourseFileSet.Dispose();
                CourseFileSet = null;
            }
            // Setting DialogResult also closes the window and raises this event, so every path
            // that sets it first sets InstallComplete so the close is not cancelled.
            e.Cancel = !InstallComplete;   
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            bool close = true;
            // Confirmation is asked only part-way through: with three queued entries, CurrentIndex
            // 1 or 2 prompts, while 0 (nothing copied) or 3 (all copied) closes at once.
            if (CurrentIndex > 0 && CurrentIndex < FileQueue.Count)
            {
                close = (MessageBox.Show(StringTable.GetString(149), StringTable.GetString(18), MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    == System.Windows.Forms.DialogResult.Yes);
            }
            if (close)
            {
                // Set before DialogResult so that Window_Closing lets the close go through.
                InstallComplete = true;
                DialogResult = false;
            }
        }

        void m_messagepanel_btnRetry_Click(object sender, RoutedEventArgs e)
        {
            // Disabled so a second click cannot start another pass; the missing-disk, failed-start
            // and no-course paths enable it again.
            RetryButton.IsEnabled = false;
            BeginInstall();
        }

        /// <summary>
        /// Re-entered after the scan, after each finished disk, on retry and on device change;
        /// OutlineDocument and CurrentIndex decide which stage runs.
        /// </summary>
        void BeginInstall()
        {
            // look for a course outline on a CD-ROM drive
            if (OutlineDocument == null)
            {
                // The delegate's BeginInvoke runs the scan off the UI thread, and the delegate is
                // passed as state so ErrorTrap can call EndInvoke on it.
                ThreadStart P_0 = new ThreadStart(FindCoursesOnCD);
                P_0.BeginInvoke(new AsyncCallback(ErrorTrap), P_0);
            }
            else
            {
                // For a legacy course whose target contains either of the two listed strings, the
                // target is moved to its drive root joined with the folder name from string 151.
                if ( Allador.Util.LegacyCourses.IsLegacyCourse(OutlineFile) &&
                    ( TargetPath.Contains(StringTable.GetString(60)) || TargetPath.Contains(StringTable.GetString(150))) )
                {
                    TargetPath = Path.Combine(Path.GetPathRoot(TargetPath), StringTable.GetString(151));
                    PathText.Text = TargetPath;
                    // The notice is posted rather than shown here so that copying starts without
                    // waiting for the user to dismiss it.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                        delegate
                        {
                            MessageBox.Show(StringTable.GetString(171) + TargetPath + StringTable.GetString(61), StringTable.GetString(18),
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        }
                    ));
                }
                VersionText.Text = CourseVersion;
                if (CurrentIndex < FileQueue.Count)
                {
                    ThreadStart P_0 = new ThreadStart(CopyCDToTarget);
                    P_0.BeginInvoke(new AsyncCallback(ErrorTrap), P_0);
                }
                else
                {
                    // Only disk sources record the finished target as a machine-local source, and
                    // this happens before the patch check.
                    if (ContentSource.SourceType == ContentSourceType.Disk)
                        ContentSource.AddMachineLocalSource(TargetPath);

                    // Posted instead of called so CheckPatches, which shows dialogs and sets
                    // DialogResult, runs as its own dispatcher item.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(CheckPatches));
                }
            }
        }

        /// <summary>
        /// EndInvoke rethrows any exception from the worker. The exception message is passed to
        /// TaskProgress with the current id so the id check passes. A non-empty message not
        /// starting with marker string 146 then shows an error and closes the dialog.
        /// </summary>
        private static void ErrorTrap(IAsyncResult P_0)
        {
            if (P_0.IsCompleted)
            {
                try
                {
                    ((ThreadStart)P_0.AsyncState).EndInvoke(P_0);
                }
                catch (Exception ex)
                {
                    // Target is the window because the delegate wraps an instance method; a null
                    // check still guards the cast.
                    CourseInstallWnd wnd = ((ThreadStart)P_0.AsyncState).Target as CourseInstallWnd;
                    if (wnd != null) wnd.TaskProgress(wnd.CurrentTaskId, 0, true, ex.Message);
                }
            }
        }

        /// <summary>
        /// Finds the courses available on the CDROM drives.
        /// </summary>
        void FindCoursesOnCD()
        {
            // guard against restarting
            if (OutlineDocument != null) return;

            // Checked without the lock, then again inside it, so a concurrent caller returns early
            // instead of waiting. The lock is on the type object, so scans and copies across all
            // instances of this window run one at a time.
            if (IsScanning) return;

            Monitor.Enter(typeof(CourseInstallWnd));
            try
            {
                if (IsScanning) return;
                IsScanning = true;
                foreach (System.IO.DriveInfo di in System.IO.DriveInfo.GetDrives())
                {
                    try
                    {
                        if (di.DriveType != DriveType.CDRom || !di.IsReady)
                            continue;
                        // Only ready CD-ROM drives are searched, and only in a subfolder of the
                        // root for files matching a pattern; both come from the string table.
                        foreach (string path in System.IO.Directory.GetFiles(System.IO.Path.Combine(di.RootDirectory.FullName, StringTable.GetString(152)), StringTable.GetString(153)))
                        {
                            // When a specific outline was requested, only a file with that name
                            // (compared case-insensitively) is accepted.
                            if ((OutlineFile != null) && 
                                (string.Compare(OutlineFile, System.IO.Path.GetFileName(path), true) != 0))
                            {
                                // requesting installation of a specific outline but this is the wrong one
                                continue;
                            }
                            XmlDocument xmlDoc = new XmlDocument();
                            // With no resolver, loading the outline does not fetch external DTDs
                            // or entities.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.Load(path);
                            if (xmlDoc.DocumentElement.Name != StringTable.GetString(154))
                                continue;
                            // what course is this
                            XmlNode xn_course = xmlDoc.SelectSingleNode(StringTable.GetString(155));
                            if (xn_course == null)
                                continue;
                            // The title comes from a course attribute, then a root attribute, then
                            // an attribute of a child node; if the title is missing or empty, the
                            // file is skipped.
                            XmlAttribute attr_title = xn_course.Attributes[StringTable.GetString(156)] ?? xmlDoc.DocumentElement.Attributes[StringTable.GetString(157)];
                            if (attr_title == null)
                            {
                                XmlNode xn = xn_course.SelectSingleNode(StringTable.GetString(158));
                                if (xn!=null)
                                    attr_title = xn.Attributes[StringTable.GetString(159)];
                            }
                            if (attr_title == null || string.IsNullOrEmpty(attr_title.Value))
                                continue;

                            // A requested outline is accepted without asking. Otherwise
                            // Dispatcher.Invoke blocks this worker until the user answers on the
                            // UI thread, and the answer is captured in res.
                            System.Windows.Forms.DialogResult res = System.Windows.Forms.DialogResult.No;
                            if (OutlineFile != null)
                                res = System.Windows.Forms.DialogResult.Yes;
                            else
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                                    delegate
                                    {
                                        res = MessageBox.Show(string.Format(StringTable.GetString(145), attr_title.Value), StringTable.GetString(18),
                                            System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                                    }));
                            }
                            if (res != System.Windows.Forms.DialogResult.Yes)
                                continue;
                            // we are installing a file
                            OutlineFile = System.IO.Path.GetFileName(path);
                            OutlineDocument = xmlDoc;
                            CourseVersion = attr_title.Value;
                            SourceFolder = System.IO.Path.Combine(di.RootDirectory.FullName, StringTable.GetString(151));
                            FileQueue.Add(StringTable.GetString(31) + System.IO.Path.GetFileName(path));
                            // enumerate remaining disks
                            int disk = 2;
                            bool more;
                            do
                            {
                                more = false;
                                foreach (var node in xmlDoc.SelectNodes(string.Format(
                                    StringTable.GetString(160), disk)))
                                {
                                    XmlNode dn = (XmlNode)node;
                                    if (dn.Attributes[StringTable.GetString(161)] != null)
                                    {
                                        FileQueue.Add(StringTable.GetString(162) + dn.Attributes[StringTable.GetString(161)].Value);
                                        disk++;
                                        more = true;
                                        break;
                                    }
                                }
                            } while (more);
                            // The second query pattern is tried only when the first added no disks
                            // beyond the outline entry.
                            if (FileQueue.Count == 1)
                            {
                                disk = 2;
                                do
                                {
                                    more = false;
                                    foreach (var node in xmlDoc.SelectNodes(string.Format(
                                        StringTable.GetString(163), disk)))
                                    {
                                        XmlNode dn = (XmlNode)node;
                                        if (dn.Attributes[StringTable.GetString(161)] != null)
                                        {
                                            FileQueue.Add(StringTable.GetString(162) + dn.Attributes[StringTable.GetString(161)].Value);
                                            disk++;
                                            more = true;
                                            break;
                                        }
                                    }
                                } while (more);
                            }

                            // Posted so that BeginInstall runs on the UI thread; there it finds
                            // OutlineDocument set and starts copying the first entry.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(BeginInstall));
                        }
                    }
                    catch { /*keep the loop going over the remaining drives*/ }
                }
                IsScanning = false;

                // When no course was accepted, the status text appears and Retry is enabled so the
                // user can insert a disc and scan again.
                if (FileQueue.Count == 0)
                {
                    System.Windows.Threading.Dispatcher d = this.Dispatcher;
                    ThreadStart start = new ThreadStart(
                        delegate
                    {
                        StatusText.Text = StringTable.GetString(148);
                        ProgressPanel.Visibility = Visibility.Visible;
                        RetryButton.IsEnabled = true;
                    });
                    d.BeginInvoke(DispatcherPriority.Normal, start);
                }
            }
            finally
            {
                Monitor.Exit(typeof(CourseInstallWnd));
            }
        }

        /// <summary>
        /// Copies the drive to target.
        /// </summary> 
        void CopyCDToTarget()
        {
            Monitor.Enter(typeof(CourseInstallWnd));
            try
            {
                // A task is still running, so a retry or device change here must not start a
                // second copy of the same disk.
                if (CurrentTaskId != Guid.Empty)
                    return;
                string filename = FileQueue[CurrentIndex];

                // try the path we recorded first
                if ( ! File.Exists(Path.Combine(SourceFolder, filename)))
                    try
                    {
                        // The file is not in the recorded folder, so each ready CD-ROM drive is
                        // tried. The first one whose folder holds the file becomes SourceFolder,
                        // and drive errors are ignored.
                        DriveInfo[] drives = DriveInfo.GetDrives();
                        foreach (DriveInfo drive in drives)
                        {
                            if (drive.DriveType != DriveType.CDRom || !drive.IsReady)
                                continue;
                            if (File.Exists(Path.Combine( Path.Combine(drive.RootDirectory.FullName, StringTable.GetString(151)),
                                filename)))
                            {
                                SourceFolder = Path.Combine(drive.RootDirectory.FullName, StringTable.GetString(151));
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                // Still missing: the user is asked to insert the disk, and InstallComplete is set
                // so the dialog can be closed meanwhile.
                if (!File.Exists(Path.Combine(SourceFolder, filename)))
                {
                    // prompt to insert disk, retry
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                        delegate
                        {
                            // The disk number shown is one-based: CurrentIndex 1 is reported as
                            // disk 2.
                            if (FileQueue.Count > 0)
                                StatusText.Text = string.Format(StringTable.GetString(173), CurrentIndex + 1, CourseVersion);
                            else
                                StatusText.Text = string.Format(StringTable.GetString(174), CourseVersion);
                            ProgressPanel.Visibility = Visibility.Visible;
                            InstallComplete = true;
                            CancelButton.IsEnabled = true;
                            RetryButton.IsEnabled = true;
                        }));
                }
                else
                {
                    // we have what we need
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                        delegate
                        {
                            // Reset for the new copy; InstallComplete is cleared so the window
                            // cannot close until the task ends or fails.
                            ProgressBar.Value = 0;
                            ProgressPanel.Visibility = Visibility.Collapsed;
                            InstallComplete = false;
                            CancelButton.IsEnabled = false;
                        }));
                    // A fresh id is issued before starting so that only this task's reports pass
                    // the check in TaskProgress.
                    CurrentTaskId = Guid.NewGuid();
                    switch (ContentSource.SourceType)
                    {
                        case ContentSourceType.Disk:
                            // If the task service refuses the task, the id is cleared so a retry
                            // may start again, the buttons are re-enabled and a warning is shown.
                            bool start = TaskServices.PerformTask(CurrentTaskId, StringTable.GetString(164),
                                string.Format(StringTable.GetString(165), OutlineFile, SourceFolder, TargetPath),
                                TaskProgress);
                            if (!start)
                            {
                                CurrentTaskId = Guid.Empty;
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    delegate
                                    {
                                        InstallComplete = true;
                                        CancelButton.IsEnabled = true;
                                        RetryButton.IsEnabled = true;
                                    }));
                                System.Windows.Forms.MessageBox.Show(StringTable.GetString(104), StringTable.GetString(18), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            break;
                        case ContentSourceType.Path:
                            // The file set created here is disposed by Window_Closing once the
                            // install is complete.
                            CourseFileSet = new CourseFiles(TargetPath);
                            CourseSetup.CopyDisk(CurrentTaskId, OutlineFile, SourceFolder, TargetPath, CourseFileSet, TaskProgress);
                            break;
                        case ContentSourceType.Server:
                            // The two flags mark the first and last queue entry: with three
                            // entries, index 0 sends true/false and index 2 sends false/true.
                            CourseSetup.FTPDisk(CurrentTaskId, OutlineFile, SourceFolder, new string[] { StringTable.GetString(166) }, 
                                StringTable.GetString(167), StringTable.GetString(168), "", CurrentIndex==0, CurrentIndex==FileQueue.Count-1, TaskProgress);
                            break;
                        default:
                            // An unknown source type throws; ErrorTrap catches it and reports the
                            // message through TaskProgress.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            finally
            {
                Monitor.Exit(typeof(CourseInstallWnd));
            }
        }

        /// <summary>
        /// Reports the progress of a task.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="percent">The percent.</param>
        /// <param name="done">if set to <c>true</c> [done].</param>
        /// <param name="error">The error.</param>
        void TaskProgress(Guid taskId, int percent, bool done, string error)
        {
            // Reports from any task but the current one are ignored, which keeps stale tasks from
            // advancing the queue.
            if (taskId != CurrentTaskId)
                return;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                delegate
                {
                    // An error message not starting with marker string 146 is fatal: it is shown,
                    // and the dialog is allowed to close and closed. Messages starting with the
                    // marker are shown inline by ShowTaskError instead.
                    if (!string.IsNullOrEmpty(error) && !error.StartsWith(StringTable.GetString(146)))
                    {
                        CurrentTaskId = Guid.Empty;
                        MessageBox.Show(StringTable.GetString(147) + error, StringTable.GetString(18),
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        InstallComplete = true;
                        Close();
                        return;
                    }
                    // Completion fills the bar, clears the id so the next copy may start, and
                    // advances to the next queue entry through BeginInstall.
                    if (done)
                    {
                        CurrentTaskId = Guid.Empty;
                        ProgressBar.Value = ProgressBar.Maximum;
                        // go into next disk
                        CurrentIndex++;
                        BeginInstall();
                    }
                    else
                    {
                        ShowTaskError(error);
                        ProgressBar.Value = percent;
                    }
                }));
        }

        void ShowTaskError(string message)
        {
            // The marker is removed before display; a null or empty result hides both the label
            // and the text.
            string sMessage = string.IsNullOrEmpty(message) ? null : message.Replace(StringTable.GetString(146), "");
            ErrorText.Text = sMessage;
            ErrorLabel.Visibility =
                ErrorText.Visibility = string.IsNullOrEmpty(sMessage) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// At most one product is used, the first whose outline file matches case-insensitively.
        /// With ForceUpdates set the question is skipped. The dialog then closes with a true result
        /// whether or not patches were installed.
        /// </summary>
        void CheckPatches()
        {
            List<Product> products = new List<Product>();
            foreach (Product product in Product.Products)
            {
                if (string.Compare(product.OutlineFile, OutlineFile, true) == 0)
                {
                    products.Add(product);
                    break;
                }
            }
            if (products.Count > 0 && (ForceUpdates || MessageBox.Show(StringTable.GetString(172), StringTable.GetString(18),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes))
            {
                InstallPatchWnd patchWnd = new InstallPatchWnd(ContentSource, products);
                patchWnd.ShowDialog();
            }
            InstallComplete = true;
            DialogResult = true;
        }

        public static void Reset()
        {
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // RegisterWindowMessage returns the same id for the same name across processes, which
            // WndProc compares incoming messages against.
            TaskbarMessageId = RegisterWindowMessage(StringTable.GetString(169));
            WindowSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (WindowSource != null)
                WindowSource.AddHook(new HwndSourceHook(WndProc));
            // Called last so the hook is in place before the first scan or copy starts.
            CourseInstallWnd_OnDeviceChange();
        }

        /// <summary>
        /// Handles the registered window message.
        /// </summary>
        /// <param name="hwnd">The HWND.</param>
        /// <param name="msg">The MSG.</param>
        /// <param name="wParam">The w param.</param>
        /// <param name="lParam">The l param.</param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The registered message is answered with 1 and marked handled; all other messages
            // pass through unhandled.
            if (msg == (int)TaskbarMessageId)
            {
                handled = true;
                return new IntPtr(1);
            }
            handled = false;
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);
    }
}
