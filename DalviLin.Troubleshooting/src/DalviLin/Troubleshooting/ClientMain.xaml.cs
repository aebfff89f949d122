/*
 * Code-behind for the status window. App's tick calls UpdateStatus on the UI thread, which
 * rewrites the status text and chooses which action links show. Each click handler forwards to an
 * App method that changes state and forces the next tick. The window keeps no state of its own and
 * reads App.Current's cached settings on each update. Closing it passes the logging flag back to
 * App as KeepOpen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Controls;
using System.IO;
using System.Diagnostics;

namespace DalviLin.Troubleshooting
{
	/// <summary>
	/// Interaction logic for ClientMain.xaml
	/// </summary>
	public partial class ClientMain : System.Windows.Window
	{
		public ClientMain()
		{
			this.InitializeComponent();

            // Above 96 DPI the window is placed at the top-left, and Window_SizeChanged leaves it
            // there; at exactly 96 DPI the corner placement happens on resize instead.
            if (WindowUtils.GetDPI() > 96)
            {
                this.Left = 0;
                this.Top = 0;
            }

            // Every action link starts hidden, so none shows before the first UpdateStatus has
            // supplied a state.
            linkForceClose.Visibility =
            linkStartLog.Visibility =
            linkCompleteLog.Visibility = 
            linkDisableDownloadAccelerator.Visibility =
            linkEnableDownloadAccelerator.Visibility = 
            linkDisableCRCChecking.Visibility =
            linkEnableCRCChecking.Visibility =
            Visibility.Collapsed;
            
            WindowUtils.FixBorderlessWindow(this, 22, true, null, null, btnClose);
        }

        public void UpdateStatus(bool running, bool responding, bool logging)
        {
            // There are three states: not running picks T.U(11), running but hung picks T.U(12),
            // and running and responding picks T.U(13). The log text is added only while logging;
            // for example, a hung process with logging on formats T.U(12) with T.U(14).
            string state = running ? (responding ? T.U(13) : T.U(12)) : T.U(11);
            string logtype = logging ? T.U(14) : "";
            unresponsive.Text = String.Format(T.U(15), state, logtype);
            
            // Force close shows only for a hung process. Start log and complete log never show
            // together, and both need the process to be running.
            linkForceClose.Visibility = running && !responding ? Visibility.Visible : Visibility.Collapsed;
            linkStartLog.Visibility = running && !logging ? Visibility.Visible : Visibility.Collapsed;
            linkCompleteLog.Visibility = running && logging ? Visibility.Visible : Visibility.Collapsed;

            // While the cached setting is null (not yet read, or just changed) both links are
            // hidden; once the value is known, exactly one link of the pair shows.
            if (App.Current.DownloadAcceleratorEnabled.HasValue)
            {
                linkDisableDownloadAccelerator.Visibility = App.Current.DownloadAcceleratorEnabled.Value ? Visibility.Collapsed : Visibility.Visible;
                linkEnableDownloadAccelerator.Visibility = App.Current.DownloadAcceleratorEnabled.Value ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                linkDisableDownloadAccelerator.Visibility = Visibility.Collapsed;
                linkEnableDownloadAccelerator.Visibility = Visibility.Collapsed;
            }

            // The CRC pair follows the same rule as the accelerator pair above.
            if (App.Current.StrictCRCEnabled.HasValue)
            {
                linkDisableCRCChecking.Visibility = App.Current.StrictCRCEnabled.Value ? Visibility.Collapsed : Visibility.Visible;
                linkEnableCRCChecking.Visibility = App.Current.StrictCRCEnabled.Value ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                linkDisableCRCChecking.Visibility = Visibility.Collapsed;
                linkEnableCRCChecking.Visibility = Visibility.Collapsed;
            }
        }

        void forceClose_Click(object sender, EventArgs e)
        {
            App.Current.ForceLabSimClose();
        }

        void startLog_Click(object sender, EventArgs e)
        {
            // The message box is modal, so logging starts only after the user dismisses it.
            System.Windows.Forms.MessageBox.Show(T.U(16), T.U(17), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            App.Current.StartLog();
        }

        void completeLog_Click(object sender, EventArgs e)
        {
            App.Current.CompleteLog();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // WinForms Screen reports pixels, which match WPF units only at 96 DPI. For example, a
            // 1920x1040 working area and a 300x200 window give Left 1620 and Top 840.
            if (WindowUtils.GetDPI() == 96)
            {
                Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - this.ActualWidth;
                Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - this.ActualHeight;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing while a log is open keeps the app alive so the log can still be completed;
            // otherwise KeepOpen becomes false, and the tick may end the app once the process is
            // gone.
            App.Current.KeepOpen = App.Current.Logging;
        }

        void OpenFolderClicked(object sender, EventArgs e)
        {
            string path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), T.U(18)).ToLower();
            
            // Create as needed, otherwise explorer opens to the desktop
            Directory.CreateDirectory(path);

            // With UseShellExecute the shell handles the folder path using verb T.U(19), instead
            // of starting it as an executable.
            ProcessStartInfo psi = new ProcessStartInfo(path);
            psi.UseShellExecute = true;
            psi.Verb = T.U(19);
            Process.Start(psi);
        }

        private void clearCacheBtn_Click(object sender, EventArgs e)
        {
            // ClearCache kills the process, deletes a file and restarts, so it runs only after the
            // user answers Yes.
            if (System.Windows.Forms.MessageBox.Show(T.U(20),
                T.U(17), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                App.Current.ClearCache();
        }

        private void enableDownloadAccelerator_Click(object sender, EventArgs e)
        {
            App.Current.EnableDownloadAccelerator();
        }

        private void disableDownloadAccelerator_Click(object sender, EventArgs e)
        {
            App.Current.DisableDownloadAccelerator();
        }

        private void enableCRCChecking_Click(object sender, EventArgs e)
        {
            App.Current.EnableStrictCRCChecking();
        }

        private void disableCRCChecking_Click(object sender, EventArgs e)
        {
            App.Current.DisableStrictCRCChecking();
        }
	}
}
