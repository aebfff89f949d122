/*
 * Provides a WPF client runtime made of several parts: a start-up host check, a host that shows
 * one content control at a time, a registry-backed version lookup, a process-wide data bag, and an
 * XML-driven activity launcher. Most literal names, resource keys and reflected type names come
 * from StringResources.GetString. Its first call decrypts and inflates a packed table, and it then
 * caches each string by index. ClientUI keeps one current content control in MainLayoutRoot,
 * caches one instance per type, and makes its changes under a lock on typeof(ClientUI) on the
 * window's dispatcher. Workflow loads activity groups from an embedded XML resource and runs each
 * group's steps on thread-pool threads in list order, waiting for a step or not as that step says.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Xml;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Checks the hosting process before start-up. Fatal conditions end in either a message box and
/// exit, or an exception.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal sealed class HostIntegrity
{
    // Methods
    internal static void VerifyAndStart(bool strictCheck, bool verifyHost)
    {
        // With verifyHost false the checks are skipped and start-up goes straight on.
        if (verifyHost)
        {
            try
            {
                VerifyHostEnvironment(strictCheck);
            }
            catch (System.Security.SecurityException exception1)
            {
                // Reported as the full-trust error. ReportFatalError either ends the process or
                // throws, so start-up does not continue past this point.
                ReportFatalError("E_FullTrust", exception1);
                throw;
            }
        }
        // Reached only when the checks are off, or when they passed without ending the process.
        CompleteStartup();
    }

    private static void CompleteStartup()
    {
        OnStartupCompleted();
    }

    internal static bool IsErrorHandled(string errorCode, Exception error)
    {
        return false;
    }

    /// <summary>
    /// Turns an error code into a message and a caption, then ends start-up. Interactive sessions
    /// see a message box and exit with code 1. Other hosts get an InvalidOperationException
    /// carrying the message and the original error. Every path exits or throws, so callers can
    /// treat the call as one that does not return.
    /// </summary>
    internal static void ReportFatalError(string errorCode, Exception error)
    {
        // A code claimed by the custom handler is expected to have closed the app already. If
        // control comes back here, the process exits or an exception names the code.
        if (IsErrorHandled(errorCode, error))
        {
            if (Environment.UserInteractive)
            {
                Environment.Exit(1);
            }
            throw new InvalidOperationException(string.Format("Custom error reporter did not close application for code '{0}'.", errorCode));
        }
        string text1 = null;
        string text2 = null;
        // Only the three codes below have texts. Any other code leaves both the text and the
        // caption null.
        switch (errorCode)
        {
            case "E_FullTrust":
                text1 = string.Format("The assembly '{0}' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.", Assembly.GetExecutingAssembly());
                text2 = "Full Trust Required";
                break;

            case "E_x86Required":
                text1 = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
                text2 = "32-bit Host Required";
                break;

            case "E_TamperDetected":
                text1 = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
                text2 = "Possible Tampering Detected";
                break;
        }
        // UserInteractive is false for services and similar hosts. No dialog is shown there, and
        // they get an exception instead.
        if (System.Environment.UserInteractive)
        {
            System.Windows.Forms.MessageBox.Show(null, text1, text2, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            System.Environment.Exit(1);
        }
        throw new InvalidOperationException(text1, error);
    }

    [SecuritySafeCritical]
    internal static void VerifyHostEnvironment(bool strictCheck)
    {
        // Handle of the kernel32 module already loaded in this process, passed to the check as an
        // int.
        IntPtr ptr1 = GetModuleHandle("kernel32.dll");
        // The whole check runs under a lock on typeof(object), and the finally block releases it.
        Monitor.Enter(typeof(object));
        try
        {
            // IntPtr.Size is 8 only in a 64-bit process. The report exits or throws here, so the
            // ToInt32 calls below never run in such a process; for 64-bit handles those calls can
            // overflow.
            if ((IntPtr.Size == 8))
            {
                ReportFatalError("E_x86Required", null);
            }
            // Instance handle of the module that holds this assembly's manifest.
            int num1 = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().ManifestModule).ToInt32();
            try
            {
                // A plain false result ends the process silently with code 1 and shows no dialog.
                if (!CheckModuleIntegrity(ptr1.ToInt32(), num1))
                {
                    System.Environment.Exit(1);
                }
            }
            catch (Exception exception1)
            {
                // If the first check throws, it is tried once more before tampering is reported,
                // and the first exception is attached to the report.
                try
                {
                    if (!CheckModuleIntegrity(ptr1.ToInt32(), num1))
                    {
                        ReportFatalError("E_TamperDetected", exception1);
                    }
                }
                catch (InvalidOperationException)
                {
                    // Lets the exception that ReportFatalError throws in non-interactive hosts
                    // pass through. Without this, the catch below would catch it and report it a
                    // second time.
                    throw;
                }
                catch
                {
                    // Any other failure of the retry is reported as tampering, with the first
                    // exception attached.
                    ReportFatalError("E_TamperDetected", exception1);
                }
            }
        }
        finally
        {
            Monitor.Exit(typeof(object));
        }
    }

    [SecuritySafeCritical]
    private static bool CheckModuleIntegrity(int kernelHandle, int moduleHandle)
    {
        return true;
    }

    private static void OnStartupCompleted()
    {
    }

    /// <summary>
    /// Win32 GetModuleHandle, which returns the handle of a module already loaded in this process.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle")]
    private static extern IntPtr GetModuleHandle(string moduleName);
}


namespace DalviLin.Runtime
{
    /// <summary>
    /// A unit of work that Workflow runs on a thread-pool thread. The parameter is the value given
    /// to StartActivity: null for group steps, or the group itself for ActivityGroupWorkflow.
    /// </summary>
    public interface IActivity
    {
        void Execute(object startupParameter);
    }

    /// <summary>
    /// Marker interface; ContentControlAvailableOffline tests the current content for it.
    /// </summary>
    public interface IAvailableOffline
    {
    }

    /// <summary>
    /// Content that can refuse to close. When Close returns false on the content's thread,
    /// SetContentControl keeps that content on screen.
    /// </summary>
    public interface IClosableControl
    {
        bool Close();
    }

    /// <summary>
    /// Content that reloads its data. SetContentControl calls Refresh() each time the control is
    /// shown, and RefreshContainers queues the same call.
    /// </summary>
    public interface IDataControl
    {
        void Refresh();
        void Refresh(object scrollIntoViewItem);
    }

    public interface IDeviceChange
    {
        // Events
        event EventHandler OnDeviceChange;
    }

    /// <summary>
    /// Lets content ask for a minimum window size. SetWindowMinSize treats the size as pixels and
    /// divides it by the DPI scale when DPI is above 96.
    /// </summary>
    public interface IMinWindowSize
    {
        Size GetMinWindowSize();
    }

    /// <summary>
    /// Key-value settings store, reached through Settings.Current.
    /// </summary>
    public interface ISettings
    {
        string GetSetting(string settingName);
        void SetSetting(string settingName, string settingValue);
        string DatabaseFolderName { get; }
    }

    /// <summary>
    /// Content that animates its own show and hide. SetContentControl then leaves it in the panel
    /// instead of collapsing and removing it.
    /// </summary>
    public interface IVisibilityTransition
    {
        void MakeVisible();
        void MakeInvisible();
    }

    /// <summary>
    /// Static host that shows one content control at a time inside MainLayoutRoot of MainWindow,
    /// and reuses one instance per control type.
    /// </summary>
    public static class ClientUI
    {
        // Fields
        public static bool DisableCloseContent;
        // Keys of the storyboards a content control holds for its MakeVisible and MakeInvisible.
        public static readonly string FadeInTransitionResourceKey = "FadeInTransition";
        public static readonly string FadeOutTransitionResourceKey = "FadeOutTransition";
        /// <summary>
        /// Instance property, found by reflection, that yields the online flag. It stays null until
        /// the lookup succeeds, so a failed lookup is retried on every IsOnline read.
        /// </summary>
        internal static PropertyInfo CachedInstanceProperty;
        /// <summary>
        /// Delegates created once and reused for each queued refresh or close.
        /// </summary>
        internal static ThreadStart RefreshContentAction;
        internal static ThreadStart CloseContentAction;
        /// <summary>
        /// Control instances keyed by their Type. Entries survive switching to other content and
        /// are dropped only by ClearControls.
        /// </summary>
        private static readonly Hashtable _elements = new Hashtable();
        /// <summary>
        /// Static property that returns the object CachedInstanceProperty is read from.
        /// </summary>
        internal static PropertyInfo CachedStaticProperty;
        internal static Panel layoutRootPanel;
        internal static Window hostWindow;
        internal static FrameworkElement currentContent;
        internal static bool exitRequested;

        // Properties
        public static Window MainWindow
        {
            get
            {
                return ClientUI.hostWindow;
            }
            // Moves the unhandled-exception handler from the old window's dispatcher to the new
            // one. Because the handler is removed first, assigning the same window twice still
            // leaves a single subscription.
            set
            {
                if ((ClientUI.hostWindow != null))
                {
                    ClientUI.hostWindow.Dispatcher.UnhandledException -= new DispatcherUnhandledExceptionEventHandler(ClientUI.OnDispatcherUnhandledException);
                }
                ClientUI.hostWindow = value;
                if ((ClientUI.hostWindow != null))
                {
                    ClientUI.hostWindow.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(ClientUI.OnDispatcherUnhandledException);
                }
            }
        }

        public static Panel MainLayoutRoot
        {
            get
            {
                return ClientUI.layoutRootPanel;
            }
            set
            {
                ClientUI.layoutRootPanel = value;
            }
        }

        public static bool ProcessExitRequested
        {
            get
            {
                return ClientUI.exitRequested;
            }
            set
            {
                ClientUI.exitRequested = value;
            }
        }

        public static bool HasContentControl
        {
            get
            {
                return (ClientUI.currentContent != null);
            }
        }

        public static bool ContentControlAvailableOffline
        {
            get
            {
                return ((ClientUI.currentContent != null) && ClientUI.currentContent is IAvailableOffline);
            }
        }

        /// <summary>
        /// Returns the cached instance of the given control type. It returns null if that type has
        /// not been shown since the last ClearControls.
        /// </summary>
        public static FrameworkElement FindElement(Type type)
        {
            return (ClientUI._elements[type] as FrameworkElement);
        }

        /// <summary>
        /// Reads an online flag by reflection from a type named in the string table. It defaults to
        /// true when the type is missing or any step fails, so a failed lookup never blocks
        /// content.
        /// </summary>
        private static bool IsOnline
        {
            get
            {
                try
                {
                    // The type and both properties are resolved once and reused. If the type
                    // cannot be found, the cache stays empty and the lookup runs again next time.
                    if ((ClientUI.CachedInstanceProperty == null))
                    {
                        Type onlineStatusType = Type.GetType(StringResources.GetString(6));
                        if ((onlineStatusType != null))
                        {
                            ClientUI.CachedStaticProperty = onlineStatusType.GetProperty(StringResources.GetString(7), (BindingFlags.Public | BindingFlags.Static));
                            ClientUI.CachedInstanceProperty = onlineStatusType.GetProperty(StringResources.GetString(8), (BindingFlags.Public | BindingFlags.Instance));
                        }
                    }
                    if ((ClientUI.CachedInstanceProperty != null))
                    {
                        // The static property supplies the instance, and the instance property
                        // supplies the bool.
                        return ((bool)ClientUI.CachedInstanceProperty.GetValue(ClientUI.CachedStaticProperty.GetValue(null, null), null));
                    }
                    return true;
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Switches the visible content to controlType on the window's dispatcher. Invoke is
        /// synchronous, so the caller waits for the switch to finish. A null type just closes and
        /// hides the current content.
        /// </summary>
        public static void SetContentControl(Type controlType)
        {
            ClientUI.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                // While offline, a type lacking the interface named by string 0 is refused with a
                // warning box, and the current content stays. A null type skips this test.
                if (((controlType != null) && !ClientUI.IsOnline) && ((controlType.GetInterface(StringResources.GetString(0)) == null)))
                {
                    System.Windows.Forms.MessageBox.Show(StringResources.GetString(1), StringResources.GetString(2), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
                else
                {
                    // CloseContent and the refresh and close helpers take the same lock again.
                    // Monitor is re-entrant, so this thread does not deadlock on it.
                    Monitor.Enter(typeof(ClientUI));
                    try
                    {
                        if ((ClientUI.currentContent != null))
                        {
                            // Asking for the type already shown does nothing, not even a refresh.
                            if ((ClientUI.currentContent.GetType() == controlType))
                            {
                                return;
                            }
                            // A close that returns false cancels the switch and keeps the current
                            // content.
                            if (!ClientUI.CloseContent())
                            {
                                return;
                            }
                            // Transition content hides itself and stays in the panel. Other
                            // content is collapsed and removed, and is re-added from the cache
                            // when shown again.
                            if ((ClientUI.currentContent is IVisibilityTransition))
                            {
                                ((IVisibilityTransition)ClientUI.currentContent).MakeInvisible();
                            }
                            else
                            {
                                ClientUI.currentContent.Visibility = System.Windows.Visibility.Collapsed;
                                ClientUI.MainLayoutRoot.Children.Remove(ClientUI.currentContent);
                            }
                        }
                        if ((controlType != null))
                        {
                            // Reuses the cached instance when one exists. Otherwise it creates one
                            // with the public parameterless constructor and caches it.
                            ClientUI.currentContent = (FrameworkElement)ClientUI._elements[controlType];
                            if ((ClientUI.currentContent == null))
                            {
                                ClientUI.currentContent = (FrameworkElement)Activator.CreateInstance(controlType);
                                ClientUI._elements[controlType] = ClientUI.currentContent;
                                ClientUI.MainLayoutRoot.Children.Add(ClientUI.currentContent);
                            }
                            else if (!ClientUI.MainLayoutRoot.Children.Contains(ClientUI.currentContent))
                            {
                                // A cached control that an earlier switch removed is put back in
                                // the panel.
                                ClientUI.MainLayoutRoot.Children.Add(ClientUI.currentContent);
                            }
                            if ((ClientUI.currentContent is IMinWindowSize))
                            {
                                Size minSize = ((IMinWindowSize)ClientUI.currentContent).GetMinWindowSize();
                                ClientUI.SetWindowMinSize(ClientUI.hostWindow, minSize.Width, minSize.Height);
                                float dpi = ClientUI.GetScreenDpi();
                                // When the minimum width exceeds the window's width, Left moves by
                                // half the difference so the widened window stays centred. For
                                // example, with min width 800, width 600 and Left 300, Left
                                // becomes 200. If Left is below that shift, or DPI is above 96,
                                // Left is set to 0 instead.
                                if ((minSize.Width > ClientUI.hostWindow.Width))
                                {
                                    double leftShift = (((double)(minSize.Width - ClientUI.hostWindow.Width)) / 2);
                                    if (((dpi > 96f) || (ClientUI.hostWindow.Left < leftShift)))
                                    {
                                        ClientUI.hostWindow.Left = 0;
                                    }
                                    else
                                    {
                                        ClientUI.hostWindow.Left -= leftShift;
                                    }
                                }
                                // Same rule for height and Top: with min height 700, height 500
                                // and Top 150, Top becomes 50.
                                if ((minSize.Height > ClientUI.hostWindow.Height))
                                {
                                    double topShift = (((double)(minSize.Height - ClientUI.hostWindow.Height)) / 2);
                                    if (((dpi > 96f) || (ClientUI.hostWindow.Top < topShift)))
                                    {
                                        ClientUI.hostWindow.Top = 0;
                                    }
                                    else
                                    {
                                        ClientUI.hostWindow.Top -= topShift;
                                    }
                                }
                            }
                            if ((ClientUI.currentContent is IVisibilityTransition))
                            {
                                ((IVisibilityTransition)ClientUI.currentContent).MakeVisible();
                            }
                            else
                            {
                                ClientUI.currentContent.Visibility = System.Windows.Visibility.Visible;
                            }
                            // Content that implements IDataControl reloads its data on every
                            // switch to it.
                            if ((ClientUI.currentContent is IDataControl))
                            {
                                ((IDataControl)ClientUI.currentContent).Refresh();
                            }
                        }
                        else
                        {
                            // A null type leaves no current content.
                            ClientUI.currentContent = null;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(typeof(ClientUI));
                    }
                }
            }));
        }

        /// <summary>
        /// Reads DpiX from a Graphics over a throwaway 1x1 bitmap. Callers compare the value with
        /// 96 and use it for both axes.
        /// </summary>
        private static float GetScreenDpi()
        {
            float dpi;
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(1, 1))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    dpi = graphics.DpiX;
                }
            }
            return dpi;
        }

        /// <summary>
        /// Sets MinWidth and MinHeight. Above 96 DPI the values are scaled by 96/dpi, so 800 x 600
        /// at 144 DPI becomes about 533 x 400. At 96 DPI or below they are used as given.
        /// </summary>
        public static void SetWindowMinSize(Window window, double minWidth, double minHeight)
        {
            float dpi = GetScreenDpi();
            if ((dpi > 96f))
            {
                window.MinWidth = (minWidth * (96f / dpi));
                window.MinHeight = (minHeight * (96f / dpi));
            }
            else
            {
                window.MinWidth = minWidth;
                window.MinHeight = minHeight;
            }
        }

        /// <summary>
        /// Queues a Refresh of the current content on its dispatcher and returns at once. Content
        /// that is not an IDataControl is ignored.
        /// </summary>
        public static void RefreshContainers()
        {
            if (((ClientUI.currentContent != null) && (ClientUI.currentContent is IDataControl)))
            {
                if ((ClientUI.RefreshContentAction == null))
                {
                    ClientUI.RefreshContentAction = new ThreadStart(ClientUI.RefreshCurrentContent);
                }
                // The queued delegate reads currentContent when it runs, not when it was queued.
                ClientUI.currentContent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, ClientUI.RefreshContentAction);
            }
        }

        /// <summary>
        /// Asks the current content to close and returns whether it agreed. It returns true without
        /// asking when DisableCloseContent is set, or when the content is null or not closable.
        /// </summary>
        public static bool CloseContent()
        {
            if (ClientUI.DisableCloseContent)
            {
                return true;
            }
            if (((ClientUI.currentContent != null) && (ClientUI.currentContent is IClosableControl)))
            {
                // On the content's own thread, the close runs now and its answer is returned.
                if ((ClientUI.currentContent.Dispatcher.Thread == Thread.CurrentThread))
                {
                    Monitor.Enter(typeof(ClientUI));
                    try
                    {
                        return ((IClosableControl)ClientUI.currentContent).Close();
                    }
                    finally
                    {
                        Monitor.Exit(typeof(ClientUI));
                    }
                }
                if ((ClientUI.CloseContentAction == null))
                {
                    ClientUI.CloseContentAction = new ThreadStart(ClientUI.CloseCurrentContent);
                }
                // From any other thread, the close is queued and true is returned at once, so the
                // caller never sees a refusal.
                ClientUI.currentContent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, ClientUI.CloseContentAction);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Closes and removes every control. The current one goes first, through CloseContent and
        /// SetContentControl(null). Then each closable child of the panel is closed, and finally
        /// the panel and the instance cache are emptied.
        /// </summary>
        public static void ClearControls()
        {
            ClientUI.CloseContent();
            // Runs synchronously on the window's dispatcher, so no content is current when the
            // loop below starts.
            ClientUI.SetContentControl(null);
            foreach (object child in ((IEnumerable)ClientUI.MainLayoutRoot.Children))
            {
                if ((child is IClosableControl))
                {
                    ((IClosableControl)child).Close();
                }
            }
            ClientUI.MainLayoutRoot.Children.Clear();
            // After this, each type is created anew on its next SetContentControl.
            ClientUI._elements.Clear();
        }

        /// <summary>
        /// Logs the exception and then each inner exception, outermost first, through a static
        /// method found by reflection. It then marks the exception handled so the dispatcher keeps
        /// running.
        /// </summary>
        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // The type and method names come from the string table. Any failure here, such as
                // a missing type, is swallowed, so a logging error does not escape the handler.
                Type loggerType = Type.GetType(StringResources.GetString(3));
                MethodInfo logMethod = loggerType.GetMethod(StringResources.GetString(4), (BindingFlags.Public | BindingFlags.Static));
                logMethod.Invoke(null, new object[] { e.Exception.ToString() });
                Exception exception = e.Exception.InnerException;
                while ((exception != null))
                {
                    logMethod.Invoke(null, new object[] { exception.ToString() });
                    exception = exception.InnerException;
                }
            }
            catch
            {
            }
            // Set even when logging fails, so exceptions on this window's dispatcher do not end
            // the application.
            e.Handled = true;
        }

        /// <summary>
        /// Hides each application window whose class name differs from string 5, by calling Win32
        /// ShowWindow with 0 (SW_HIDE) on its handle.
        /// </summary>
        public static void HideApplication()
        {
            if ((Application.Current == null))
            {
                return;
            }
            for (int i = (Application.Current.Windows.Count - 1); (i >= 0); i--)
            {
                if ((Application.Current.Windows[i].GetType().Name != StringResources.GetString(5)))
                {
                    ClientUI.ShowWindow(new WindowInteropHelper(Application.Current.Windows[i]).Handle, 0);
                }
            }
        }

        /// <summary>
        /// Shows each window again with the ShowWindow command that matches its WindowState: 1 for
        /// normal, 6 for minimized and 3 for maximized. This restores each window in the state WPF
        /// still records for it.
        /// </summary>
        public static void ShowApplication()
        {
            if ((Application.Current != null))
            {
                for (int i = 0; (i < Application.Current.Windows.Count); i++)
                {
                    switch (Application.Current.Windows[i].WindowState)
                    {
                        case WindowState.Normal:
                            ClientUI.ShowWindow(new WindowInteropHelper(Application.Current.Windows[i]).Handle, 1);
                            break;

                        case WindowState.Minimized:
                            ClientUI.ShowWindow(new WindowInteropHelper(Application.Current.Windows[i]).Handle, 6);
                            break;

                        case WindowState.Maximized:
                            ClientUI.ShowWindow(new WindowInteropHelper(Application.Current.Windows[i]).Handle, 3);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Flag kept in RuntimeData under the key at string 9. An unset key reads as false, and a
        /// non-bool value under that key makes the cast throw.
        /// </summary>
        public static bool IsOrbisMini
        {
            get
            {
                object flag = RuntimeData.GetData(StringResources.GetString(9));
                return ((flag != null) && ((bool)flag));
            }
            set
            {
                RuntimeData.SetData(StringResources.GetString(9), value);
            }
        }

        /// <summary>
        /// Win32 ShowWindow; the int argument is an SW_ show command.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Dispatcher callback for RefreshContainers. It casts whatever content is current at the
        /// moment it runs.
        /// </summary>
        private static void RefreshCurrentContent()
        {
            Monitor.Enter(typeof(ClientUI));
            try
            {
                ((IDataControl)ClientUI.currentContent).Refresh();
            }
            finally
            {
                Monitor.Exit(typeof(ClientUI));
            }
        }

        /// <summary>
        /// Dispatcher callback for CloseContent's queued path. It works on the content current when
        /// it runs, and its result is discarded.
        /// </summary>
        private static void CloseCurrentContent()
        {
            Monitor.Enter(typeof(ClientUI));
            try
            {
                ((IClosableControl)ClientUI.currentContent).Close();
            }
            finally
            {
                Monitor.Exit(typeof(ClientUI));
            }
        }
    }

    /// <summary>
    /// Reads the installed version from values under an HKLM key, and stores a pending update
    /// package path under the same key. It also finds an update package file in a folder beside the
    /// application's folder.
    /// </summary>
    public static class ProductVersion
    {
        // Fields
        internal const string Wow6432RegistryPath = "Software\\Wow6432Node\\ValroDex Products and Services";
        internal const string NativeRegistryPath = "Software\\ValroDex Products and Services";

        // Methods
        private static string ReadRegistryValue(string valueName)
        {
            // Opens the key named by string 10, and if anything throws, the one named by string
            // 11. A missing key makes OpenSubKey return null, so GetValue on it throws and also
            // leads to the second key.
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetString(10));
                using (key)
                {
                    // A value that is missing or not a string reads as null.
                    return (key.GetValue(valueName) as string);
                }
            }
            catch
            {
                try
                {
                    Microsoft.Win32.RegistryKey fallbackKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetString(11));
                    using (fallbackKey)
                    {
                        return (fallbackKey.GetValue(valueName) as string);
                    }
                }
                catch
                {
                }
            }
            // Reached only when both keys failed.
            return null;
        }

        /// <summary>
        /// Reads value name 13 when the flag above is set, otherwise value name 12. It falls back
        /// to string 14 when no value is found.
        /// </summary>
        public static string GetInstalledVersion()
        {
            return (ProductVersion.ReadRegistryValue(ClientUI.IsOrbisMini ? StringResources.GetString(13) : StringResources.GetString(12)) ?? StringResources.GetString(14));
        }

        /// <summary>
        /// Stores msiFile under value name 15, trying key 10 and then key 11, each opened for
        /// writing. If both fail, for example without rights to write under HKLM, nothing is stored
        /// and no error is raised.
        /// </summary>
        public static void RegisterUpdate(string msiFile)
        {
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetString(10), true);
                using (key)
                {
                    key.SetValue(StringResources.GetString(15), msiFile);
                }
            }
            catch
            {
                try
                {
                    Microsoft.Win32.RegistryKey fallbackKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.GetString(11), true);
                    using (fallbackKey)
                    {
                        fallbackKey.SetValue(StringResources.GetString(15), msiFile);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Looks in folder 16 under the parent of the assembly's folder, so an assembly at
        /// A\B\x.dll searches folder 16 inside A. It returns the first file matching pattern 17
        /// that has a companion file with extension 18. It returns null when none qualifies or the
        /// folder cannot be read.
        /// </summary>
        public static string GetUpdateMSI()
        {
            try
            {
                string folder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), StringResources.GetString(16));
                foreach (string file in Directory.GetFiles(folder, StringResources.GetString(17)))
                {
                    // ChangeExtension replaces only the last extension of the candidate's path.
                    if (File.Exists(Path.ChangeExtension(file, StringResources.GetString(18))))
                    {
                        return file;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }

    /// <summary>
    /// Process-wide bag of named objects shared by all callers.
    /// </summary>
    public static class RuntimeData
    {
        // Fields
        internal static readonly Dictionary<string, object> dataStore = new Dictionary<string, object>();

        // Methods
        public static void SetData(string dataName, object data)
        {
            // Overwrites any earlier value under the same name. A null name makes the Dictionary
            // throw ArgumentNullException.
            RuntimeData.dataStore[dataName] = data;
        }

        public static object GetData(string dataName)
        {
            object data;
            // A missing name reads as null, the same as a stored null.
            return ((RuntimeData.dataStore.TryGetValue(dataName, out data)) ? data : null);
        }
    }

    /// <summary>
    /// Holds the ISettings instance for the process. Current is null until something assigns it.
    /// </summary>
    public static class Settings
    {
        // Fields
        internal static ISettings currentSettings;

        // Properties
        public static ISettings Current
        {
            get
            {
                return Settings.currentSettings;
            }
            set
            {
                Settings.currentSettings = value;
            }
        }
    }

    /// <summary>
    /// Loads named activity groups from XML and starts activities asynchronously on thread-pool
    /// threads through delegate BeginInvoke.
    /// </summary>
    public class Workflow
    {
        // Fields
        internal static readonly Hashtable activityGroups = new Hashtable();

        // Methods
        public static void PerformStartup()
        {
            // The groups must be loaded before the start group, named by string 20, is looked up.
            Workflow.LoadActivityGroups();
            Workflow.StartActivityGroup(StringResources.GetString(20));
        }

        private static void LoadActivityGroups()
        {
            // Parses the embedded XML resource named by string 21 into ActivityGroup objects keyed
            // by group name. A later group with the same name replaces an earlier one.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(StringResources.GetString(21)))
            {
                XmlDocument document = new XmlDocument();
                // With no resolver set, external entities and DTDs referenced by the resource are
                // not fetched.
                document.XmlResolver = null;
                document.Load(stream);
                foreach (XmlNode groupNode in document.SelectNodes(StringResources.GetString(22)))
                {
                    // A group without the name attribute makes the attribute lookup return null,
                    // and the load throws.
                    string groupName = groupNode.Attributes[StringResources.GetString(23)].Value;
                    Workflow.ActivityGroup group = new Workflow.ActivityGroup();
                    foreach (XmlNode activityNode in groupNode.SelectNodes(StringResources.GetString(24)))
                    {
                        string typeName = activityNode.Attributes[StringResources.GetString(25)].Value;
                        // A step waits for completion unless the optional attribute says
                        // otherwise. Convert.ToBoolean accepts true or false in any letter case
                        // and throws FormatException on other text.
                        bool waitForCompletion = true;
                        if ((activityNode.Attributes[StringResources.GetString(26)] != null))
                        {
                            waitForCompletion = Convert.ToBoolean(activityNode.Attributes[StringResources.GetString(26)].Value);
                        }
                        // Type.GetType returns null for a name it cannot resolve. The null is
                        // stored as is and only fails when the step is started.
                        group.Activities.Add(new Workflow.Activity(Type.GetType(typeName), waitForCompletion));
                    }
                    Workflow.activityGroups[groupName] = group;
                }
            }
        }

        /// <summary>
        /// An unknown name does nothing. A known group runs through an ActivityGroupWorkflow, which
        /// receives the group as its startup parameter.
        /// </summary>
        public static void StartActivityGroup(string groupName)
        {
            Workflow.ActivityGroup group = (Workflow.ActivityGroup)Workflow.activityGroups[groupName];
            if ((group != null))
            {
                Workflow.StartActivity(typeof(Workflow.ActivityGroupWorkflow), group);
            }
        }

        public static void StartActivity(Type activityType)
        {
            Workflow.StartActivity(activityType, null);
        }

        /// <summary>
        /// Creates the activity through its public parameterless constructor and runs Execute
        /// asynchronously, returning before it finishes. The delegate is passed as state so the
        /// callback can call EndInvoke on it.
        /// </summary>
        public static void StartActivity(Type activityType, object startupParameter)
        {
            IActivity activity = (IActivity)Activator.CreateInstance(activityType);
            Workflow.ActivityDelegate execute = new Workflow.ActivityDelegate(activity.Execute);
            execute.BeginInvoke(startupParameter, new AsyncCallback(Workflow.OnActivityCompleted), execute);
        }

        /// <summary>
        /// Calls EndInvoke to finish the asynchronous call. Any exception Execute threw is rethrown
        /// there and discarded.
        /// </summary>
        private static void OnActivityCompleted(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    ((Workflow.ActivityDelegate)ar.AsyncState).EndInvoke(ar);
                }
                catch
                {
                }
            }
        }

        // Nested Types
        public struct Activity
        {
            // Fields
            public Type Type;
            public bool WaitForCompletion;

            // Methods
            public Activity(Type type, bool waitForCompletion)
            {
                this.Type = type;
                this.WaitForCompletion = waitForCompletion;
            }
        }

        /// <summary>
        /// Ordered steps of one group, in document order.
        /// </summary>
        public class ActivityGroup
        {
            // Fields
            public List<Workflow.Activity> Activities = new List<Workflow.Activity>();
        }

        /// <summary>
        /// Runs one group's steps in list order. A waiting step holds back the next step until it
        /// completes, while a non-waiting step lets the next one start at once.
        /// </summary>
        public class ActivityGroupWorkflow : IActivity
        {
            // Fields
            internal Workflow.ActivityGroup currentGroup;
            /// <summary>
            /// Starts at -1 so that the first StartNextActivity call moves to step 0.
            /// </summary>
            internal int currentIndex = -1;

            // Methods
            public void Execute()
            {
                // This parameterless overload is not part of IActivity; Workflow only calls
                // Execute(object), and this one throws.
                throw new Exception(StringResources.GetString(19));
            }

            public void Execute(object startupParameter)
            {
                this.currentGroup = (Workflow.ActivityGroup)startupParameter;
                this.StartNextActivity();
            }

            private void StartNextActivity()
            {
                // The recursive call below re-enters this lock on the same instance, which Monitor
                // allows on the same thread.
                Monitor.Enter(this);
                try
                {
                    this.currentIndex++;
                    // Once the index passes the end, further calls do nothing. For example, with
                    // steps A (wait), B (no wait) and C (wait): A starts. When A ends, B starts
                    // and C starts at once. When C ends, the index moves to 3 and the group stops.
                    if ((this.currentIndex < this.ActivityGroup.Activities.Count))
                    {
                        Workflow.Activity step = this.ActivityGroup.Activities[this.currentIndex];
                        IActivity activity = (IActivity)Activator.CreateInstance(step.Type);
                        Workflow.ActivityDelegate execute = new Workflow.ActivityDelegate(activity.Execute);
                        // Waiting steps report back to this instance so it can start the next
                        // step. Non-waiting steps use the static callback, which only calls
                        // EndInvoke.
                        execute.BeginInvoke(null, step.WaitForCompletion ? new AsyncCallback(this.OnActivityCompleted) : new AsyncCallback(Workflow.OnActivityCompleted), execute);
                        if (!step.WaitForCompletion)
                        {
                            this.StartNextActivity();
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }

            private void OnActivityCompleted(IAsyncResult ar)
            {
                // The next step starts before EndInvoke, so a step that threw still lets the group
                // go on.
                this.StartNextActivity();
                try
                {
                    ((Workflow.ActivityDelegate)ar.AsyncState).EndInvoke(ar);
                }
                catch
                {
                }
            }

            // Properties
            public Workflow.ActivityGroup ActivityGroup
            {
                get
                {
                    return this.currentGroup;
                }
                set
                {
                    this.currentGroup = value;
                }
            }
        }

        /// <summary>
        /// Matches IActivity.Execute, so a delegate of this type can run Execute through
        /// BeginInvoke and EndInvoke.
        /// </summary>
        private delegate void ActivityDelegate(object startupParameter);
    }
}
/// <summary>
/// Supplies strings by index from a table that is decrypted and inflated on first use. Each string
/// is cached after its first read.
/// </summary>
internal class StringResources
{
    // Fields
    internal static string[] stringCache;
    /// <summary>
    /// Inflated table: a packed count, then packed offsets, then the strings themselves.
    /// </summary>
    internal static byte[] stringData;
    /// <summary>
    /// Start of each string, relative to dataBaseOffset.
    /// </summary>
    internal static int[] stringOffsets;
    /// <summary>
    /// Position just past the offset list, where the string data begins.
    /// </summary>
    internal static int dataBaseOffset;
    /// <summary>
    /// Four-word key that Decrypt reads. SetKey fills it, and it must run before the first
    /// GetString call when packedData is set, or Decrypt fails on a null key.
    /// </summary>
    internal static uint[] teaKey;
    /// <summary>
    /// Encrypted, compressed table stored as 32-bit words. It stays unchanged, because Initialize
    /// decrypts a copy.
    /// </summary>
    internal static uint[] packedData;

    // Methods
    internal static string GetString(int idx)
    {
        // The table is built on the first call only; after that, stringCache is never null.
        if ((StringResources.stringCache == null))
        {
            StringResources.Initialize((idx == 1));
        }
        // An index outside the table yields an empty string, and so does any index when there is
        // no table.
        if (((idx < 0) || (idx >= StringResources.stringCache.Length)))
        {
            return "";
        }
        string text1 = StringResources.stringCache[idx];
        if ((text1 != null))
        {
            return text1;
        }
        int num1 = StringResources.stringOffsets[idx];
        using (MemoryStream stream1 = new MemoryStream(StringResources.stringData))
        {
            using (BinaryReader reader1 = new BinaryReader(stream1))
            {
                // BinaryReader.ReadString reads a 7-bit-encoded length prefix, then that many
                // UTF-8 bytes, starting at this position.
                stream1.Position = (num1 + StringResources.dataBaseOffset);
                text1 = reader1.ReadString();
            }
        }
        // Interning makes equal strings share one instance, and the cache lets later calls for
        // this index skip decoding.
        text1 = string.Intern(text1);
        StringResources.stringCache[idx] = text1;
        return text1;
    }

    private static void Initialize(bool firstRequest)
    {
        // Without packed data the table stays empty, so every index returns an empty string.
        if ((StringResources.packedData == null))
        {
            StringResources.stringCache = new string[0];
            return;
        }
        // Decrypts a copy of the words and turns them into bytes. It then inflates them with
        // Deflate and reads a packed length followed by that many bytes of table data.
        byte[] buffer1 = new byte[(StringResources.packedData.Length * 4)];
        uint[] numArray1 = new uint[StringResources.packedData.Length];
        Buffer.BlockCopy(StringResources.packedData, 0, numArray1, 0, (numArray1.Length * 4));
        StringResources.Decrypt(numArray1);
        Buffer.BlockCopy(numArray1, 0, buffer1, 0, buffer1.Length);
        using (MemoryStream stream1 = new MemoryStream(buffer1))
        {
            using (DeflateStream stream2 = new DeflateStream(stream1, CompressionMode.Decompress))
            {
                // The inflated stream starts with the table length as a packed int.
                int num2 = StringResources.ReadPackedInt(stream2);
                StringResources.stringData = new byte[num2];
                stream2.Read(StringResources.stringData, 0, num2);
            }
        }
        using (MemoryStream stream3 = new MemoryStream(StringResources.stringData))
        {
            using (BinaryReader reader1 = new BinaryReader(stream3))
            {
                // The table itself starts with the string count, followed by one packed offset per
                // string.
                int num4 = StringResources.ReadPackedInt(stream3);
                StringResources.stringCache = new string[num4];
                StringResources.stringOffsets = new int[num4];
                for (int num5 = 0; (num5 < num4); num5++)
                {
                    StringResources.stringOffsets[num5] = StringResources.ReadPackedInt(stream3);
                }
                // Offsets count from here, so GetString adds this position to each one.
                StringResources.dataBaseOffset = Convert.ToInt32(stream3.Position);
            }
        }
    }

    /// <summary>
    /// Decrypts the words in place with the XXTEA (Corrected Block TEA) block cipher using teaKey.
    /// It runs 6 + 52/n rounds over n words; for 4 words that is 6 + 13 = 19 rounds.
    /// </summary>
    private static void Decrypt(uint[] v)
    {
        uint[] numArray1 = StringResources.teaKey;
        int num1 = v.Length;
        uint num2 = (uint)(num1 - 1);
        uint num3 = v[num2];
        uint num4 = v[0];
        uint num5 = 6u + (52u / (uint)num1);
        // The round sum starts at the round count times the constant, wrapping in uint arithmetic.
        // It drops by that constant each round until it reaches zero.
        for (uint num6 = (num5 * 2654435769U); (num6 != 0); num6 -= 2654435769U)
        {
            // Bits 2 and 3 of the sum, together with each word's index, choose which key word is
            // mixed in.
            uint num7 = (num6 >> 2) & 3u;
            uint num8 = num2;
            // Works from the last word down to word 1. Each word is updated using its left
            // neighbour and the just-updated word to its right. Word 0 is handled afterwards, with
            // the last word as its left neighbour.
            while ((num8 > 0))
            {
                num3 = v[num8 - 1];
                v[num8] -= ((((num3 >> 5) ^ (num4 << 2)) + ((num4 >> 3) ^ (num3 << 4))) ^ ((num6 ^ num4) + (numArray1[(num8 & 3u) ^ num7] ^ num3)));
                num4 = v[num8];
                num8--;
            }
            num3 = v[num2];
            v[0] -= ((((num3 >> 5) ^ (num4 << 2)) + ((num4 >> 3) ^ (num3 << 4))) ^ ((num6 ^ num4) + (numArray1[(num8 & 3u) ^ num7] ^ num3)));
            num4 = v[0];
        }
    }

    /// <summary>
    /// Reads a 1-, 2- or 4-byte big-endian integer. A first byte below 128 is the value itself.
    /// With bit 7 set and bit 6 clear, two bytes give 14 bits, so 0x81 0x23 gives 0x123 (291). With
    /// both bits set, four bytes give 29 bits, so 0xC0 0x00 0x01 0x00 gives 256.
    /// </summary>
    private static int ReadPackedInt(Stream stream)
    {
        int num1 = stream.ReadByte();
        // End of stream before the first byte returns -1.
        if ((num1 == -1))
        {
            return -1;
        }
        if (((num1 & 128) == 0))
        {
            return num1;
        }
        num1 <<= 8;
        num1 |= stream.ReadByte();
        if (((num1 & 16384) == 0))
        {
            return (num1 & 16383);
        }
        num1 <<= 8;
        num1 |= stream.ReadByte();
        num1 <<= 8;
        num1 |= stream.ReadByte();
        return (num1 & 536870911);
    }

    /// <summary>
    /// Allocates the four-word key array that Decrypt reads and fills it. It must run before the
    /// first string is decrypted.
    /// </summary>
    internal static void SetKey()
    {
        uint[] dst = new uint[4];
        StringResources.teaKey = dst;
        dst[0] = 0x00000000U;
        dst[1] = 0x00000000U;
        dst[2] = 0x00000000U;
        dst[3] = 0x00000000U;
    }
}
