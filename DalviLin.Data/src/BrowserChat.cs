/*
 * Tracks whether chat is available by loading a small page in a hidden WinForms WebBrowser and
 * watching its status text. The first IsAvailable read starts a timer that runs the check at once
 * and then every five minutes. Each tick moves the work to the main window's dispatcher, and the
 * browser control is created there. Status changes update the flag and raise the static
 * PropertyChanged event.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace DalviLin.Data
{
    public static class BrowserChat
    {
        static bool _isChatAvailable;
        static System.Threading.Timer _availabilityChecker;
        static WebBrowser _lastBrowser;

        public static bool IsAvailable
        {
            get
            {
                CheckChat();
                return _isChatAvailable;
            }
        }

        static void CheckChat()
        {
            lock (typeof(BrowserChat))
            {
                // Locking the type ensures only one timer is created when several threads read
                // IsAvailable at once. IsAvailable returns the last known value, which is false
                // until the page reports.
                if (_availabilityChecker == null)
                    _availabilityChecker = new System.Threading.Timer(new TimerCallback(AvialbiltyChecker_Callback), null, TimeSpan.Zero, TimeSpan.FromMinutes(5));
            }
        }

        static void AvialbiltyChecker_Callback(object state)
        {
            QueueChatAvailCheck();
        }

        static void QueueChatAvailCheck()
        {
            try
            {
                if (DalviLin.Runtime.ClientUI.MainWindow != null)
                {
                    // When there is no main window this tick does nothing. Exceptions are
                    // swallowed so the timer keeps firing.
                    DalviLin.Runtime.ClientUI.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(CheckChatAvailability));
                }
            }
            catch
            {
            }
        }

        static void WebBrowser_StatusTextChanged(object sender, EventArgs e)
        {
            // Status text containing "running" sets the flag and "closed" clears it. Any other
            // text leaves the flag unchanged but still raises PropertyChanged.
            string status = ((System.Windows.Forms.WebBrowser)sender).StatusText.ToLower();
            if (status.Contains("running"))
                _isChatAvailable = true;
            if (status.Contains("closed"))
                _isChatAvailable = false;
            if (PropertyChanged != null) PropertyChanged(typeof(BrowserChat), new PropertyChangedEventArgs("IsChatAvailable"));
        }

        public static event PropertyChangedEventHandler PropertyChanged;

        public static void StartChat()
        {
            System.Diagnostics.Process.Start("http://portal.example/chat.aspx");
        }

        /// <summary>
        /// Unhooks and disposes the previous browser before creating a new one, so only the latest
        /// page can change the flag. The page's load script sets the embedded object's status to
        /// running, and its unload handler sets it to closed.
        /// </summary>
        static void CheckChatAvailability()
        {
            if (_lastBrowser != null)
            {
                _lastBrowser.StatusTextChanged -= new EventHandler(WebBrowser_StatusTextChanged);
                _lastBrowser.Dispose();
            }
            WebBrowser w = new WebBrowser();
            _lastBrowser = w;
            w.StatusTextChanged += new EventHandler(WebBrowser_StatusTextChanged);
            w.DocumentText = "<body onunload='p.status = \"closed\"'><script language='javaScript' event='onload()' for='window'>p.status = \"running\";</script><object name='p' id='p'><param name='status' /><param name='SRC' value='NAME_IN_INDEX_ELSEWHERE' /></object></body>";
        }
    }
}
