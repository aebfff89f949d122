/*
 * Runs a course uninstall in a window that cannot be closed until it finishes or fails. When the
 * content is on FTP, the window first asks for server details, and keeps them in static fields for
 * later windows until Reset clears them. The work runs on a background thread, and progress
 * reports come back to the UI thread through the Dispatcher. When the work is done,
 * ContinueUninstall runs a second time to close the window.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DalviLin.Controls;
using Allador.Util;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ObviRix.Setup
{
    public partial class CourseUninstallWnd
    {
        internal readonly string OutlineFile;
        internal readonly string Target;
        internal readonly ContentSourceType SourceType;
        /// <summary>
        /// Must be true before DialogResult is set, or Window_Closing vetoes the close.
        /// </summary>
        internal bool IsCancelled;
        /// <summary>
        /// Identifies the current run. Progress reports carrying any other id, including reports
        /// that arrive after this is reset to Guid.Empty, are ignored.
        /// </summary>
        internal Guid TaskId = Guid.Empty;
        internal bool IsFinished = false;

        /// <summary>
        /// Static, so every window in the process reuses the same FTP details until Reset is
        /// called.
        /// </summary>
        internal static string[] Servers;
        internal static string Account;
        internal static string Password;
        internal static string FTPDirectory;

        public CourseUninstallWnd(string courseTitle, string outlineFile, string target, ContentSourceType sourceType, string options)
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 26, false, null, null, LogoImage);

            TitleText.Text = courseTitle;
            OutlineFile = outlineFile;
            Target = target;
            SourceType = sourceType;
            TargetText.Text = target;
        }

        public static void Reset()
        {
            Servers = null;
            Account = null;
            Password = null;
            FTPDirectory = null;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Blocks user-initiated closing while the uninstall is running.
            e.Cancel = !IsCancelled;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ContinueUninstall();
        }

        private void ContinueUninstall()
        {
            if (!IsFinished)
            {
                // The prompt only appears when no FTP details are cached yet.
                if ((SourceType == ContentSourceType.FTP) && (Servers == null))
                {
                    FTPInfoWnd ftpWnd = new FTPInfoWnd();
                    // Servers is always null here, so the dialog is seeded with the part of Target
                    // before the first '/'. For example, "hostA/courses" becomes "hostA".
                    ftpWnd.Servers = Servers ?? new[] { Target.Split('/')[0] };
                    ftpWnd.Account = Account;
                    ftpWnd.Password = Password;
                    ftpWnd.FTPDirectory = FTPDirectory;

                    bool? result = ftpWnd.ShowDialog();
                    if (result == true)
                    {
                        Servers = ftpWnd.Servers;
                        Account = ftpWnd.Account;
                        Password = ftpWnd.Password;
                        FTPDirectory = ftpWnd.FTPDirectory;
                    }
                    else
                    {
                        IsCancelled = true;
                        DialogResult = false;
                        return;
                    }
                }

                ThreadStart blah = RunUninstall;
                // Runs RunUninstall on a thread-pool thread. The delegate itself is passed as the
                // state so that the callback can call EndInvoke on it.
                blah.BeginInvoke(OnUninstallCompleted, blah);
            }
            else
            {
                // Reached on the second call, after the task reports done. The window then closes
                // with a true result.
                IsCancelled = true;
                DialogResult = true;
            }
        }

        private static void OnUninstallCompleted(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                ThreadStart start = (ThreadStart)result.AsyncState;
                try
                {
                    // Rethrows any exception from RunUninstall, including the one thrown for an
                    // unknown source type.
                    start.EndInvoke(result);
                }
                catch (Exception ex)
                {
                    // The static callback finds the window through the delegate's target. It
                    // passes the window's own TaskId so the report gets past the id filter.
                    CourseUninstallWnd wnd = start.Target as CourseUninstallWnd;
                    if (wnd != null) wnd.OnTaskProgress(wnd.TaskId, 0, true, ex.Message);
                }
            }
        }

        private void RunUninstall()
        {
            // Only one uninstall runs at a time for this window type. Other runs wait here.
            lock (GetType())
            {
                TaskId = Guid.NewGuid();

                switch (SourceType)
                {
                    case ContentSourceType.Local:
                        {
                            bool success = TaskServices.PerformTask(TaskId, "Uninstalling", string.Format(@"Uninstalling '{0}' to local directory '{1}'.", OutlineFile, Target), OnTaskProgress);
                            // PerformTask signals failure by returning false rather than by
                            // raising an error, so the failure is reported here instead.
                            if (!success) OnTaskProgress(TaskId, 0, true, "The uninstall failed.");
                        }
                        break;
                    case ContentSourceType.Zip:
                        // The course files are disposed as soon as UninstallCourse returns.
                        using (CourseFiles cf = new CourseFiles(Target))
                        CourseSetup.UninstallCourse(TaskId, OutlineFile, Target, cf, OnTaskProgress);
                        break;
                    case ContentSourceType.FTP:
                        CourseSetup.FTPDelete(TaskId, OutlineFile, Servers, Account, Password, FTPDirectory, OnTaskProgress);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void OnTaskProgress(Guid taskId, int percent, bool done, string error)
        {
            // This check runs on the reporting thread, before the report is marshalled to the UI
            // thread.
            if (taskId != TaskId) return;

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                if ((error != null) && (error.Length > 0))
                {
                    // Clearing the id first makes any later reports from the same task get
                    // dropped.
                    TaskId = Guid.Empty;
                    MessageBox.Show(@"An error occurred during the uninstall." + '\r' + '\r' + error, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                    IsCancelled = true;
                    DialogResult = true;
                }
                else if (done)
                {
                    TaskId = Guid.Empty;
                    UninstallProgress.Value = UninstallProgress.Maximum;
                    IsFinished = true;

                    ContinueUninstall();
                }
                else
                {
                    UninstallProgress.Value = percent;
                }
            });
        }
    }
}
