/*
 * Hosts the application's main borderless window. The constructor sizes and places it, builds a
 * restore/minimize/maximize/close menu and subscribes to update status. OnLoaded registers the
 * window with ClientUI, runs Workflow startup and hooks the Win32 message loop, where
 * device-arrival messages become the OnDeviceChange event on the UI thread. LockUI and UnlockUI
 * keep a nested busy count that disables the content grid and blocks closing until it returns to
 * zero. Closing can be vetoed by busy state, by ClientUI.CloseContent or by the user, and OnClosed
 * ends the process explicitly.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF;
using DalviLin.Viewers;
using Allador.Util;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Reflection;
using DalviLin.Controls;
using System.Windows.Threading;

namespace DalviLin
{
    public partial class ClientMain : Window, IDeviceChange
    {
        /// <summary>
        /// When set, the constructor stops right after InitializeComponent, so the window menu, its
        /// readonly menu fields and the update subscription are never set up.
        /// </summary>
        public static bool CancelStartup = false;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint RegisterWindowMessage(string lpString);
        /// <summary>
        /// Filled in OnLoaded before the hook is added, so WndProc never compares against an
        /// unregistered id.
        /// </summary>
        uint TaskbarMessageId;

        HwndSource WindowSource;

        internal readonly ContextMenu WindowMenu;
        internal readonly MenuItem RestoreMenuItem;
        internal readonly MenuItem MaximizeMenuItem;

        public event EventHandler OnDeviceChange;

        public ClientMain()
        {
            InitializeComponent();
            // Returning here leaves WindowMenu, RestoreMenuItem and MaximizeMenuItem null, so
            // OnImageMouseDown must not be reached in that case.
            if (CancelStartup)
            {
                return;
            }
            // With explicit shutdown, closing this window does not end the application by itself.
            // OnClosed and lnkApply_Click call Shutdown for that.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            System.Windows.Forms.Screen scr = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle((int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height));
            // The window is shrunk to 1024x738 only when the screen's working area is strictly
            // larger in both directions. For example, 1920x1040 gives 1024x738, while a 1024x768
            // area fails the width test and keeps the XAML size.
            if (scr.WorkingArea.Width > 1024 && scr.WorkingArea.Height > 738)
            {
                this.Width = 1024;
                this.Height = 738;
            }

            // Above the standard 96 DPI, the window is pinned to the top-left corner instead of
            // using the XAML startup location.
            if (WindowUtils.GetDPI() > 96)
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                this.Left = 0;
                this.Top = 0;
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            WindowUtils.FixBorderlessWindow(this,
                22,
                true,
                TitleImage1,
                TitleImage2,
                TitleImage3);

            // This menu replaces the system menu of the borderless window. OnImageMouseDown opens
            // it and enables the items that fit the current state.
            WindowMenu = new ContextMenu();
            MenuItem mi;

            mi = new MenuItem();
            mi.Header = DalviLin.Resources.ClientMain.RestoreMenuHeader;
            RestoreMenuItem = mi;
            RestoreMenuItem.Click += new RoutedEventHandler(menu_Restore_Click);
            WindowMenu.Items.Add(RestoreMenuItem);

            mi = new MenuItem();
            mi.Header = DalviLin.Resources.ClientMain.MinimizeMenuHeader;
            mi.Click += new RoutedEventHandler(menu_Minimize_Click);
            WindowMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = DalviLin.Resources.ClientMain.MaximizeMenuHeader;
            MaximizeMenuItem = mi;
            MaximizeMenuItem.Click += new RoutedEventHandler(menu_Maximize_Click);
            WindowMenu.Items.Add(MaximizeMenuItem);

            mi = new MenuItem();
            mi.Header = DalviLin.Resources.ClientMain.CloseMenuHeader;
            mi.Click += new RoutedEventHandler(menu_Close_Click);
            WindowMenu.Items.Add(mi);

            RestartLink.Tag = WindowUtils.NCHit.HTCLOSE;
            TroubleshootLink.Tag = WindowUtils.NCHit.HTCLOSE;

            // The handler is removed again in OnClosed. UpdateVersionInfo runs once here so the
            // label is right before any change arrives.
            AlladorUpdates.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(AlladorUpdates_PropertyChanged);
            UpdateVersionInfo();
            SilverSimForm.Init();
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ClientUI.MainWindow = this;
            ClientUI.MainLayoutRoot = ContentGrid;

            // ClientUI.MainWindow and MainLayoutRoot are set first so that startup code can reach
            // the window and its content grid.
            Workflow.PerformStartup();

            TaskbarMessageId = RegisterWindowMessage("{CAFEF00D-FEED-FACE-BEEF-294D3BF302D9}");

            WindowSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // The hook needs a real window handle, which exists only once the window is loaded, so
            // it is added here rather than in the constructor.
            WindowSource.AddHook(WndProc);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            try
            {
                AlladorUpdates.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(AlladorUpdates_PropertyChanged);
                // The exit flag is set before controls are cleared so ClientUI can tell this
                // teardown apart from normal navigation.
                ClientUI.ProcessExitRequested = true;
                ClientUI.ClearControls();
                Application.Current.Shutdown();
            }
            catch { }
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // A pending LockUI or content that refuses to close cancels the close before
                // anything else changes.
                if (BusyCount > 0
                    || !ClientUI.CloseContent())
                {
                    e.Cancel = true;
                    return;
                }

                // From here the content has already agreed to close, so further CloseContent calls
                // are switched off. Any exception below is swallowed, and unless Cancel was
                // already set, the window then closes.
                ClientUI.DisableCloseContent = true;
                ObviRix.PopupWnd.ShowPopup(DalviLin.Resources.ClientMain.ClosingAppMessage_Closing);
                Thread.Sleep(1000);

                // The user is asked only when critical commands are still queued. Answering No
                // keeps the window open.
                if (CommandPersistence.CriticalCommandsInQueue 
                    && System.Windows.Forms.MessageBox.Show(DalviLin.Resources.ClientMain.ClosingAppWithCriticalCommands, DalviLin.Resources.ClientMain.ClosingAppTitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                TaskServices.StopTaskMonitor();
            }
            catch
            {
            }
        }

        private void OnActivated(object sender, EventArgs e)
        {
            // When other windows are open, activating the main window passes activation to the
            // last entry in Application.Current.Windows.
            if (Application.Current.Windows.Count > 1)
                Application.Current.Windows[Application.Current.Windows.Count - 1].Activate();
        }

        private void OnImageMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Restore is enabled only when maximized and Maximize only when normal. When
            // minimized, both are disabled.
            RestoreMenuItem.IsEnabled = (WindowUtils.GetWindowState(this) == WindowState.Maximized);
            MaximizeMenuItem.IsEnabled = (WindowUtils.GetWindowState(this) == WindowState.Normal);
            WindowMenu.IsOpen = true;
        }

        void AlladorUpdates_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // BeginInvoke runs the label update on the window's dispatcher, whichever thread
                // raised the property change.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(UpdateVersionInfo));
            }
            catch { }
        }

        void UpdateVersionInfo()
        {
            // An empty local version hides the label. The second format argument is the
            // downloading text, or an empty string when no download is running.
            VersionText.Visibility = (AlladorUpdates.LocalVersion.Length > 0 ? Visibility.Visible : Visibility.Collapsed);
            VersionText.Text = string.Format(DalviLin.Resources.ClientMain.VersionLabelFormat, AlladorUpdates.LocalVersion, (AlladorUpdates.DownloadingUpdate ? DalviLin.Resources.ClientMain.DownloadingUpdateLabel : ""));
            RestartLink.Visibility = (AlladorUpdates.UpdateReady ? Visibility.Visible : Visibility.Collapsed);
        }

        private void lnkApply_Click(object sender, EventArgs e)
        {
            // This path calls Shutdown directly without Close, so OnClosing's busy and
            // critical-command checks do not run before the updater starts.
            Application.Current.MainWindow.Hide();
            ClientUI.ProcessExitRequested = true;
            ClientUI.ClearControls();
            // The updater executable is looked up in the same directory as the running assembly.
            System.Diagnostics.Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DalviLinUpdater.exe"));
            Application.Current.Shutdown();
        }

        private void lnkTroubleshooter_Click(object sender, EventArgs e)
        {
            App.StartTroubleshooter(true);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/aa363480%28v=vs.85%29.aspx
            // Device Change Notification is transmitted when a device is plugged in
            // while the WPF app is running.
            const int WM_DEVICECHANGE = 537;
            // Only device-arrival notifications are handled. Other WM_DEVICECHANGE codes fall
            // through to default processing.
            if (msg == WM_DEVICECHANGE && wParam.ToInt32() == 0x8000) // DBT_DEVICEARRIVAL
            {
                // The event is raised asynchronously on the UI thread, so subscribers can touch
                // controls and the message hook returns at once.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        if (OnDeviceChange != null)
                            OnDeviceChange(this, new EventArgs());
                    }));
                handled = true;
                return new IntPtr(1);
            }
            else if (msg == TaskbarMessageId)
            {
                handled = true;
                return new IntPtr(1);
            }
            handled = false;
            return IntPtr.Zero;
        }

        private void menu_Restore_Click(object sender, RoutedEventArgs e)
        {
            WindowUtils.SetWindowState(this, WindowState.Normal);
        }

        private void menu_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowUtils.SetWindowState(this, WindowState.Minimized);
        }

        private void menu_Maximize_Click(object sender, RoutedEventArgs e)
        {
            WindowUtils.SetWindowState(this, WindowState.Maximized);
        }

        private void menu_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Changed only on the UI thread through LockUIFn and UnlockUIFn. Each LockUI needs a
        /// matching UnlockUI, and OnClosing refuses to close while the count is above zero.
        /// </summary>
        private int BusyCount = 0;

        public void LockUI()
        {
            // Queued to the dispatcher so any thread may call it, and calls are applied in the
            // order they were queued.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(LockUIFn));
        }

        public void UnlockUI()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(UnlockUIFn));
        }

        private void LockUIFn()
        {
            BusyCount++;
            OverlayText.Opacity = 0;
            ContentGrid.IsEnabled = false;
        }

        private void UnlockUIFn()
        {
            BusyCount--;
            // Nested locks re-enable the UI only when the last unlock arrives. Two LockUI calls
            // and one UnlockUI leave the count at 1 and the grid disabled.
            if (BusyCount == 0)
            {
                OverlayText.Opacity = 100;
                ContentGrid.IsEnabled = true;
            }
        }
    }
}
