/*
 * Runs a small WPF app that watches another process, found by name, and offers troubleshooting
 * actions while that process runs or hangs. A threading timer fires every StatusIntervalSeconds on
 * a pool thread. Each tick reads two cached settings from LocalDB if they are unknown and looks up
 * the process. It then moves to the UI thread to show, update or close the ClientMain window,
 * complete any pending log, and shut the app down once the watched process has run and gone. The
 * public actions change state and then call DoUpdateStatus, so the next tick runs at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using DalviLin.Data;
using Allador.Util;

namespace DalviLin.Troubleshooting
{
	public class App : System.Windows.Application
	{
        /// <summary>
        /// Set once in OnStartup to a file in the temp folder; the tick treats the file's existence
        /// as "logging is on".
        /// </summary>
        public string LogFilename;
        public const string orbisTroubleshooting = "DalviLin.Troubleshooting";
        public const string DalviLin = "DalviLin";

        internal const string DownloadAcceleratorSetting = "DownloadAcceleratorDisabled";
        internal const int StatusIntervalSeconds = 5;
        internal const string StrictCRCSetting = "StrictCRCCheckingDisabled";

        /// <summary>
        /// Set the first time a tick sees the watched process alive and never reset, so the app
        /// shuts itself down only after the process has been seen and has then disappeared.
        /// </summary>
        bool clientWasRunning = false;

		public App()
		{  
		}

        protected override void OnStartup(StartupEventArgs e)
        {
            // Skipped when a debugger is attached, so a debug session doesn't kill matching
            // processes.
            if (!Debugger.IsAttached)
                KillOtherInstances();

            // Needed because the app shows WinForms message boxes next to its WPF windows.
            System.Windows.Forms.Application.EnableVisualStyles();
            LogFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), T.U(0));
            // Each run starts with no log file, so a leftover file isn't read as logging being on;
            // File.Delete does nothing if the file is absent.
            File.Delete(LogFilename);

            ResourceDictionary dict;
            // Copies each entry of the loaded dictionary into the application resources one at a
            // time; Resources.Add throws if a key is already present.
            dict = new ResourceDictionary { Source = new Uri(T.U(1)) };
            foreach (DictionaryEntry entry in dict)
                Resources.Add(entry.Key, entry.Value);

            // Closing the last window must not end the process, because the app keeps monitoring
            // with no window open; only the tick or ClearCache calls Shutdown.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // A due time of zero runs the first tick immediately and then every 5 seconds; the
            // callback runs on a thread-pool thread, not the UI thread.
            updateStatusTimer = new System.Threading.Timer(updateStatusTimer_Callback, null, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(StatusIntervalSeconds));

            if (e.Args != null)
            foreach (string args in e.Args)
            {
                // Any argument that matches, ignoring case, keeps the app open and sets a start
                // window; without such an argument no window opens until a tick finds the process
                // not responding.
                if (String.Compare(args, T.U(2), true) == 0)
                {
                    KeepOpen = true;
                    StartupUri = new Uri(T.U(3), UriKind.Relative);
                }
            }

            base.OnStartup(e);
        }

        static void KillOtherInstances()
        {
            int curPid = Process.GetCurrentProcess().Id;

            foreach (Process p in GetProcessesByName(T.U(4)))
            {
                // Kills every match except this process; errors such as access denied, or a
                // process that exits in the meantime, are swallowed so one failure doesn't stop
                // the loop.
                try { if (p.Id != curPid && !p.HasExited) p.Kill(); }
                catch {}
            }
        }

        /// <summary>
        /// Returns the matches for the plain name first, then those for the name with T.U(5)
        /// appended; the array is empty when neither name matches.
        /// </summary>
        public static Process[] GetProcessesByName(string name)
        {
            List<Process> plist = new List<Process>();
            
            foreach (Process p in Process.GetProcessesByName(name))
                plist.Add(p);

            foreach (Process p in Process.GetProcessesByName(name + T.U(5)))
                plist.Add(p);

            return plist.ToArray();
        }

        /// <summary>
        /// Treats any exception from reading HasExited, such as having no access to the process, as
        /// exited.
        /// </summary>
        static bool HasExited(Process process)
        {
            try { return process.HasExited; }
            catch { return true; }
        }

        public bool Logging { get; set; }
        void updateStatusTimer_Callback(object source)
        {
            // The setting is read only while the cache is null. The stored value is a "disabled"
            // flag, so it is inverted: empty or "False" gives true, and "True" gives false. Text
            // that Convert.ToBoolean rejects throws, which leaves the cache null so the next tick
            // tries again.
            if (!DownloadAcceleratorEnabled.HasValue)
            {
                try
                {
                    string value = LocalDB.Current.GetSetting(T.U(6));
                    downloadAcceleratorEnabled = String.IsNullOrEmpty(value) || !Convert.ToBoolean(value);

                    LocalDB.Current.Close();
                }
                catch { }
            }

            if (!StrictCRCEnabled.HasValue)
            {
                try
                {
                    string value = LocalDB.Current.GetSetting(T.U(7));
                    strictCRCEnabled = String.IsNullOrEmpty(value) || !Convert.ToBoolean(value);

                    LocalDB.Current.Close();
                }
                catch { }
            }
            
            // The lookup runs on the timer thread; only its result is passed to the UI thread,
            // which is the only thread allowed to touch the windows.
            Process[] matched = GetProcessesByName(T.U(8));

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal
                , new ThreadStart(delegate
            {
        
                lock (this)
                {
                    Logging = File.Exists(LogFilename);

                    // Only the first match is examined; any further matches are ignored.
                    if (matched.Length > 0 && !HasExited(matched[0]))
                    {
                        clientWasRunning = true;

                        bool responding = matched[0].Responding;
                        // A hung process opens the status window unless a ClientMain is already
                        // the main window.
                        if (!responding && (MainWindow == null || !(MainWindow is ClientMain)))
                        {
                            MainWindow = new ClientMain();
                            MainWindow.Show();
                        }

                        if (MainWindow != null && MainWindow is ClientMain)
                        {
                            // Once the process responds again, the window closes by itself unless
                            // KeepOpen is set. Closing it runs ClientMain's Closing handler, which
                            // sets KeepOpen to the current logging state.
                            if (responding && !KeepOpen)
                            {
                                MainWindow.Close();
                            }
                            else
                            {
                                ((ClientMain)MainWindow).UpdateStatus(true, responding, Logging);
                            }
                        }
                    }
                    else
                    {
                        if (MainWindow != null && MainWindow is ClientMain)
                        {
                            ((ClientMain)MainWindow).UpdateStatus(false, false, Logging);
                        }

                        if (Logging)
                            CompleteLog();

                        // ShowDialog in CompleteLog runs a nested message loop, so later ticks can
                        // run inside it. The inCompleteLog check stops such a tick from shutting
                        // the app down while the dialog is open.
                        if (clientWasRunning && !KeepOpen && !inCompleteLog)
                        {
                            Shutdown();
                            return;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// While true, a process that responds or disappears no longer closes the window or ends
        /// the app.
        /// </summary>
        public bool KeepOpen { get; set; }

        protected override void OnExit(ExitEventArgs e)
        {
            // Stops further ticks so that none queues work on a dispatcher that is exiting.
            updateStatusTimer.Dispose();
            base.OnExit(e);
        }

        public void StartLog()
        {
            try
            {
                // Creating the empty file is what turns logging on, and Dispose releases the
                // handle at once so later deletes aren't blocked. If creation fails, KeepOpen
                // stays unchanged.
                File.Create(LogFilename).Dispose();
                KeepOpen = true;
            }
            catch { }

            // Runs a tick now, so the window shows the new logging state without waiting up to 5
            // seconds.
            DoUpdateStatus();
        }

        /// <summary>
        /// Null means the value has not been read yet or was invalidated by a setter; the tick
        /// callback shows how the stored values map to these fields.
        /// </summary>
        bool? downloadAcceleratorEnabled;
        bool? strictCRCEnabled;

        public bool? DownloadAcceleratorEnabled
        {
            get { return downloadAcceleratorEnabled; }
        }

        public bool? StrictCRCEnabled
        {
            get { return strictCRCEnabled; }
        }

        bool inCompleteLog = false;
        public void CompleteLog()
        {
            // Stops a tick that runs inside the dialog's nested loop from opening a second dialog.
            if (inCompleteLog)
                return;

            inCompleteLog = true;

            try
            {
                // The main window stops being topmost while the dialog is open so it can't cover
                // the dialog; the finally restores it even if the dialog throws.
                if (MainWindow != null)
                    MainWindow.Topmost = false;

                try
                {
                    SendLogWnd dlg = new SendLogWnd();
                    dlg.ShowDialog();
                }
                finally
                {
                    if (MainWindow != null)
                        MainWindow.Topmost = true;
                }

                // Deleting the file ends logging. If anything above throws, this delete is skipped
                // and the file remains, so a later tick may run CompleteLog again.
                File.Delete(LogFilename);
            }
            catch { }

            inCompleteLog = false;
        }

        System.Threading.Timer updateStatusTimer;
        public void DoUpdateStatus()
        {
            // Resets the timer to fire now and then every 5 seconds, the same schedule used at
            // startup.
            updateStatusTimer.Change(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(StatusIntervalSeconds));
        }

        /// <summary>
        /// Hides the base Current so callers get it typed as App; the cast throws if the running
        /// application is of another type.
        /// </summary>
        public static new App Current
        {
            get { return (App)System.Windows.Application.Current; }
        }

        public void ClearCache()
        {
            // Set first so that a tick doesn't shut the app down once the process killed below is
            // gone.
            KeepOpen = true;

            if (MainWindow != null)
                MainWindow.Hide();

            ForceLabSimClose();

            Process[] matched;
            // Polls without pausing until nothing matches or the first match has exited.
            do
            {
                matched = GetProcessesByName(T.U(8));
            } while (matched != null && matched.Length > 0 && !HasExited(matched[0]));

            string filename = Path.Combine(Paths.ValroDexDataPath, T.U(9));
            // Allows up to 10 delete attempts, with a 3-second sleep after each failure. A file
            // that stays locked therefore costs about 30 seconds before the loop gives up and
            // continues anyway.
            int c = 0;
            do
            {
                c++;

                try
                {
                    if (File.Exists(filename))
                        File.Delete(filename);
                }
                catch
                {
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                }
            } while (File.Exists(filename) && c < 10);
      
            // The path is built from this assembly's directory, so it resolves next to the
            // executable whatever the working directory is.
            Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), T.U(10)));
            Shutdown();
        }

        public void ForceLabSimClose()
        {
            Process[] matched = GetProcessesByName(T.U(8));

            // Only the first match is killed; exceptions from Kill reach the caller, and with no
            // match the method just refreshes the status.
            if (matched.Length > 0)
                matched[0].Kill();

            DoUpdateStatus();
        }

        /// <summary>
        /// Because the setting stores a "disabled" flag, enabling writes False. The cache is
        /// cleared only if the write succeeds, so the forced tick rereads the new value.
        /// </summary>
        public void EnableDownloadAccelerator()
        {
            try
            {
                LocalDB.Current.SetSetting(T.U(6), false.ToString());
                LocalDB.Current.Close();

                downloadAcceleratorEnabled = null;
            }
            catch { }

            DoUpdateStatus();
        }

        /// <summary>
        /// Writes True to the "disabled" flag; on failure the cached value is kept.
        /// </summary>
        public void DisableDownloadAccelerator()
        {
            try
            {
                LocalDB.Current.SetSetting(T.U(6), true.ToString());
                LocalDB.Current.Close();

                downloadAcceleratorEnabled = null;
            }
            catch { }

            DoUpdateStatus();
        }

        public void EnableStrictCRCChecking()
        {
            try
            {
                LocalDB.Current.SetSetting(T.U(7), false.ToString());
                LocalDB.Current.Close();

                strictCRCEnabled = null;
            }
            catch { }

            DoUpdateStatus();
        }

        public void DisableStrictCRCChecking()
        {
            try
            {
                LocalDB.Current.SetSetting(T.U(7), true.ToString());
                LocalDB.Current.Close();

                strictCRCEnabled = null;
            }
            catch { }

            DoUpdateStatus();
        }

        /// <summary>
        /// WPF requires its UI thread to use the single-threaded apartment model.
        /// </summary>
        [STAThread]
		[System.Diagnostics.DebuggerNonUserCode]
		public static void Main()
		{
			App app = new App();
			app.Run();
		}
    }
}
