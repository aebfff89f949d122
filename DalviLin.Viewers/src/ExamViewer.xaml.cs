/*
 * Shows an exam or lab intro in a hosted Windows Forms browser, runs an external engine for it and
 * records the score it sends back. Setting the data context requests the sims zip, and on success
 * the questions zip is requested; that second handler marshals DisplayInfo to the UI thread to
 * render the intro and enable Launch. Launch hides the main window and runs LaunchExam as a
 * background delegate call, passing this host's window handle to the engine. The engine returns
 * scores by WM_COPYDATA to that handle, and the static s_working flag lets either completion path
 * show the main window again, once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using Allador.Util;
using DalviLin.Data;
using DalviLin.Runtime;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Threading;
namespace DalviLin.Viewers
{
    /// <summary>
    /// Interaction logic for ExamViewer.xaml
    /// </summary>
    public partial class ExamViewer : UserControl, IViewer
    {

        #region Private data
        
        private System.Windows.Forms.WebBrowser introBrowser;
        /// <summary>
        /// Exam node from the data context; its href, index, type and element attributes drive
        /// paths, the sim flag and the engine arguments, and it is passed to the view-limit check
        /// and to PostScore.
        /// </summary>
        private XmlNode m_node;
        private string object_org;
        /// <summary>
        /// Exam path relative to the Outlines folder, from GetExamSettings; it must contain a
        /// questions directory segment for the path walks in SetContext and ReallyGetTheExam.
        /// </summary>
        private string m_object;
        private string m_OutlineFile;
        private bool m_isSim;

        /// <summary>
        /// Last successful retrieval result, or a synthesized success result from DoLaunch or
        /// GetIntro with a content source; its ResolvedPath anchors the engine's exam path.
        /// </summary>
        private ContentHandlerArgs m_args = null;

        /// <summary>
        /// Static, so shared by every instance: set when a launch hides the main window and cleared
        /// by ExamIsComplete, which shows the window again only while it is set.
        /// </summary>
        private static bool s_working = false;
        private IntPtr m_messageWindowHandle = IntPtr.Zero;

        private Process m_process = null;

        /// <summary>
        /// Static percentages held as fractions, set from a score message, then shown and cleared
        /// by the next DisplayInfo.
        /// </summary>
        private static float? progress_1;
        private static float? progress_2;

        /// <summary>
        /// Set by Stop and checked before work that would touch the disposed browser or start
        /// further downloads.
        /// </summary>
        private bool m_unloaded = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a exam intro default props
        /// </summary>
        public ExamViewer()
        {
            InitializeComponent();
			this.wfHost.MessageHook += wfHost_MessageHook;

            Visibility = Visibility.Collapsed;
            introBrowser = new System.Windows.Forms.WebBrowser();
            introBrowser.AllowNavigation = false;
            introBrowser.AllowWebBrowserDrop = false;
            introBrowser.WebBrowserShortcutsEnabled = false;
            wfHost.Child = introBrowser;
        }
        #endregion

        #region EventHandlers

        public IntPtr wfHost_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x004A) // WM_COPYDATA
            {
                DoScoreMessage(wParam, lParam);
                handled = true;
            }
            else
                handled = false;
            return IntPtr.Zero;
        }

        #endregion

        #region Implementation


        void SetContext(object sender, DependencyPropertyChangedEventArgs e)
        {
            m_node = DataContext as XmlNode;

            // A case-sensitive match on type "sim" selects the lab icon, label and fixed intro
            // text; any other or missing type is treated as an exam.
            m_isSim = m_node.Attributes["type"] != null && (string.Compare(m_node.Attributes["type"].Value, "sim") == 0);

            if (m_isSim)
            {
                this.m_infoImage.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/32x32/mouse.png"));
                m_info.Text = "Lab";
            }

            m_OutlineFile = RuntimeData.GetData("CURRENT_OUTLINEFILE") as string;

            string objRef;

            GetExamSettings(m_node, out objRef, out object_org, out m_object);
            string m_questionPath = m_object;

            // Climbs to the nearest ancestor named questions, ignoring case, e.g.
            // X\questions\a\b.xml stops at X\questions.
            while (string.Compare(Path.GetFileName(m_questionPath), "questions", true) != 0)
            {
                m_questionPath = Path.GetDirectoryName(m_questionPath);
            }

            m_questionPath = Path.GetDirectoryName(m_questionPath);
            // Swaps the questions folder for a sibling sims folder named after the outline file,
            // e.g. outline net.xml gives X\sims\net.zip.
            m_questionPath = Path.Combine(m_questionPath, "sims\\" + Path.ChangeExtension(m_OutlineFile, ".zip"));

            // This is for Silverlight Sim Starter, which can't handle EngUI content.
            object redirect = RuntimeData.GetData("SilverlightSimRedirectPath");
            // E.g. X\sims\net.zip becomes X\sims\net_redirx.zip when the runtime redirect value is
            // a non-empty string.
            if ((redirect != null) && (redirect as string).Length > 0) m_questionPath = m_questionPath.Replace(".zip", "_redirx.zip");

            ContentRetriever.RequestContent(m_node, m_questionPath, m_questionPath, object_org, this, new ContentHandler(ContentHandlerIntro),
                ContentRequestPriority.Immediate, true, false, true);
        }

        // In this sim/exam viewer we are going to speed things up by starting to download the actual
        // question files while the download of the intro is in progress. We may get the intro file
        // from the cache so this is how we are going to have one download to hide the latency for the other.
        void ReallyGetTheExam()
        {
            // Ends the chain if Stop ran while the sims download was in progress.
            if (m_unloaded) return;
            string questionPath = m_object;
            while (string.Compare(Path.GetFileName(questionPath), "questions", true) != 0)
            {
                questionPath = Path.GetDirectoryName(questionPath);
            }

            // Same walk as in SetContext, but it keeps the questions folder: X\questions\net.zip
            // for outline net.xml.
            questionPath = Path.Combine(Path.GetDirectoryName(questionPath), "questions\\" + Path.ChangeExtension(m_OutlineFile, ".zip"));

            ContentRetriever.RequestContent(m_node, m_object, questionPath, object_org, this, new ContentHandler(ContentHandler1),
                ContentRequestPriority.Immediate, true, false, true);
        }

        static void GetExamSettings(XmlNode exam_node, out string objRef, out string object_org, out string m_object)
        {
            objRef = exam_node.Attributes["href"].Value;
            object_org = exam_node.Attributes["index"] != null ? exam_node.Attributes["index"].Value : "";
            m_object = Paths.ExtractRelativePath("Outlines", objRef);
        }

        /// <summary>
        /// Lists the sims and questions archives for the node in that order, each paired with the
        /// node's relative exam path and index, matching the two downloads the viewer makes.
        /// </summary>
        public static Preload[] GetPreloads(XmlNode node)
        {
            string objRef;
            string object_org;
            string m_object;

            GetExamSettings(node, out objRef, out object_org, out m_object);

            string m_OutlineFile = RuntimeData.GetData("CURRENT_OUTLINEFILE") as string;

            string sims = "Sims\\" + Path.ChangeExtension(m_OutlineFile, ".zip");
            string questions = "Questions\\" + Path.ChangeExtension(m_OutlineFile, ".zip");

            Preload[] ret = new Preload[2];

            ret[0] = new Preload(m_object, sims, object_org);
            ret[1] = new Preload(m_object, questions, object_org);

            return ret;
        }

        /// <summary>
        /// Handler for the OK button that launches the engine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bLaunch_Click(object sender, RoutedEventArgs e)
        {
            // Returns here if the view limit is exceeded or the user declines the confirmation.
            if (!ExamCommon.AllowLaunchFromMaxViews(m_node)) return;

            // The engine will send its WM_COPYDATA score messages to this host, where
            // wfHost_MessageHook picks them up.
            m_messageWindowHandle = wfHost.Handle;

            DoLaunch();
        }

        /// <summary>
        /// For programmatically launching the engine
        /// </summary>
        /// <param name="contentSource"></param>
        /// <param name="messageWindowHandle"></param>
        public void DoLaunch(IContentSource contentSource, IntPtr messageWindowHandle)
        {
            // Hack to allow for remote assessment. In this case, we get everything from cache rather than
            // retrieving.
            m_args = new ContentHandlerArgs(null, null, contentSource, null, RetrievalStatus.Success, null);

            // Score messages go to the window the caller supplies rather than to this viewer's
            // host.
            m_messageWindowHandle = messageWindowHandle;

            DoLaunch();
        }

        void DoLaunch()
        {
            progressPanel.Visibility = Visibility.Collapsed;

            // LaunchExam blocks until the engine exits, so it runs as an asynchronous delegate
            // call, and ExamIsComplete(IAsyncResult) runs when it returns.
            ThreadStart ts = new ThreadStart(LaunchExam);
            ts.BeginInvoke(new AsyncCallback(ExamIsComplete), ts);
            // The main window stays hidden while the engine runs; s_working, set next, lets
            // ExamIsComplete show it again.
            if (System.Windows.Application.Current != null) System.Windows.Application.Current.MainWindow.Hide();
            s_working = true;
        }

        void DisplayInfo()
        {
            if (m_unloaded) return;
            // Progress from an earlier score message is shown only when both values are present,
            // then cleared so it is displayed once; e.g. 0.853 shows as 85%.
            if (progress_1.HasValue && progress_2.HasValue)
            {
                progress1.Text = string.Format("{0}%", (int)Math.Round(progress_1.Value * 100));
                progress2.Text = string.Format("{0}%", (int)Math.Round(progress_2.Value * 100));

                progressPanel.Visibility = Visibility.Visible;
            }
            progress_1 = null;
            progress_2 = null;

            string html = GetIntro();
            // Text without a literal <html> tag, in any case, is taken as a file path and replaced
            // by that file's text; a failed read leaves the string unchanged.
            if (!html.ToLower().Contains("<html>"))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(html)) html = sr.ReadToEnd();
                }
                catch { }
            }

            introBrowser.DocumentText = html;
            this.Visibility = Visibility.Visible;
            bLaunch.Content = "_Launch";
            bLaunch.IsEnabled = true;
        }

        public string GetIntro(IContentSource contentSource)
        {
            // Builds success args around the given source so that the exam branch below resolves
            // its path against that source.
            m_args = new ContentHandlerArgs(null, null, contentSource, null, RetrievalStatus.Success, null);
            return GetIntro();
        }

        string GetIntro()
        {
            if (m_isSim)
            {
                return @"<html>
<head><title></title></head>
<body style=""scrollbar-base-color:#323232; scrollbar-arrow-color:#cccccc;overflow : auto; font-family : Arial;background-color : white;"">
<h4 style=""font-family : Arial; font-weight : bold;font-size : 12.0pt;"">Lab</center></h4>
<p style=""font-family : Arial; font-size : 10.0pt;"">This lab requires you to use the simulator to perform tasks and discover information to answer one or more questions.  Click
the <i>Launch</i> button to begin.</p>
</body>
</html>";
            }
            else
            {
                string exec_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                exec_path = Path.Combine(exec_path, "Legacy");

                // Runs the engine in intro mode with the expanded exam path quoted as one
                // argument, and reads the intro from its standard output.
                ProcessStartInfo processStartInfo = new ProcessStartInfo(Path.Combine(exec_path, "LegacyXEng.exe"),
                    "\"/GetExamIntro=" + Allador.Util.Paths.ExpandPath(m_args.ContentSource.ResolvedPath, m_object)
                    + "\"");

                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = false;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.RedirectStandardInput = true;
                processStartInfo.RedirectStandardError = true;

                using (Process p = Process.Start(processStartInfo))
                {
                    // ReadToEnd returns once the engine closes its output; every ExamSim in the
                    // text becomes Exam.
                    return p.StandardOutput.ReadToEnd().Replace("ExamSim", "Exam");
                }
            }
        }

        void LaunchExam()
        {
            // default location for ini files
            string location = string.Empty;

            // The per-user WinTemp registry value, when present, decides where student.ini is
            // written; otherwise the system temp path is used.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("\\Software\\ValroDex", false);
            if (key != null && key.GetValue("WinTemp") != null)
                location = (string)key.GetValue("WinTemp");

            if (location.Length == 0)
                location = Path.GetTempPath();

            if (location.Length > 0 && !location.EndsWith("\\"))
                location += "\\";

            if (location.Length > 0)
            {
                Directory.CreateDirectory(location);
                // E.g. "[INFO]", a newline and "STUDENTNAME=Guest" when no user is signed in; the
                // file is overwritten on each launch.
                string content = string.Format("[INFO]\nSTUDENTNAME={0}", User.Current != null ? User.Current.DisplayName : "Guest");
                using (StreamWriter w = new StreamWriter(location + "student.ini", false, System.Text.Encoding.ASCII))
                { w.Write(content); }
            }

            string element = string.Empty;
            // An optional element attribute is passed on as an extra /Element= argument after the
            // quoted exam path.
            if (m_node.Attributes["element"] != null)
                element = " /Element=" + m_node.Attributes["element"].Value;

            string exec_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            exec_path = Path.Combine(exec_path, "Legacy");

            ProcessStartInfo processStartInfo = new ProcessStartInfo(Path.Combine(exec_path, "LegacyXEng.exe"),
                "\"/StartExam=" + Allador.Util.Paths.ExpandPath(m_args.ContentSource.ResolvedPath, m_object)
                + "\"" + element);

            // The window handle is passed in decimal through the environment; DoScoreMessage
            // handles the replies sent to it.
            processStartInfo.EnvironmentVariables["MessageHandle"] = ((int)m_messageWindowHandle).ToString();

            // Printing is turned off only for academic users whose school disables it; everyone
            // else, including the no-user case, gets ON.
            if( User.Current != null
                && User.Current.IsAcademicUser
                && User.Current.AsAcademicUser.School != null
                && User.Current.AsAcademicUser.School.DisableExamPrinting )
                processStartInfo.EnvironmentVariables["EXAMPRINTING"] = "OFF";
            else
                processStartInfo.EnvironmentVariables["EXAMPRINTING"] = "ON";

            // Needed for the EnvironmentVariables set above to apply to the started process.
            processStartInfo.UseShellExecute = false;

            m_process = Process.Start(processStartInfo);
            // wait long enough to make sure that the engine has finished loading if assessing
            m_process.WaitForInputIdle((int)TimeSpan.FromSeconds(15).TotalMilliseconds);
            // After waiting up to 15 seconds for the engine to go idle, brings its window to the
            // front if it has one.
            if (m_process.MainWindowHandle != IntPtr.Zero)
                Allador.Util.WindowUtil.ForceForegroundWindow(m_process.MainWindowHandle);

            // Wait for engine to complete.
            m_process.WaitForExit();
        }

        private void ContentHandlerIntro(ContentHandlerArgs args)
        {
            // Only a successful sims download starts the questions download; progress is reported
            // either way.
            if (args.RetrievalStatus == RetrievalStatus.Success)
            {
                m_args = args;

                ReallyGetTheExam();
            }

            ViewerFactory.DoProgress(this, args);
        }

        private void ContentHandler1(ContentHandlerArgs args)
        {
            // On success DisplayInfo is queued on the UI thread; progress is reported for every
            // status.
            if (args.RetrievalStatus == RetrievalStatus.Success)
            {
                m_args = args;

                // Needed because this is not the actual GUI thread.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)DisplayInfo);
            }
           ViewerFactory.DoProgress(this, args);
        }

        void DoScoreMessage(IntPtr wParam, IntPtr lParam)
        {
            // Only messages whose wParam is 4 are decoded; the hook still marks the others as
            // handled.
            if (wParam.ToInt32() == 0x4) // Score message
            {
                COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));

                using (MemoryStream ms = new MemoryStream())
                {
                    // Copies cbData bytes from the sender's buffer; the reads below take 8 bytes,
                    // or 16 when the second value is non-zero.
                    for (int i = 0; i < cds.cbData; ++i)
                    {
                        byte by = Marshal.ReadByte(cds.lpData, i);
                        ms.WriteByte(by);
                    }
                    ms.Position = 0;
                    using (BinaryReader br = new BinaryReader(ms, Encoding.ASCII))
                    {
                        // The integers are hundredths, e.g. 85 becomes 0.85.
                        float p2 = Convert.ToSingle(br.ReadInt32() / 100.0F);
                        float p1 = Convert.ToSingle(br.ReadInt32() / 100.0F);
                        if (p1 == 0) return; // We're done assessing.

                        // The double is converted from days to seconds, e.g. 0.05 becomes 4320;
                        // anything over 10800 seconds is capped at 10800.
                        uint effort = Convert.ToUInt32(br.ReadDouble() * 24 * 60 * 60);
                        if (effort > 60 * 60 * 3) effort = 60 * 60 * 3; // Allow up to three hours
                        Scores.PostScore(m_node, p1, p2, effort);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
                        {
                            // Stored crossed over: the first integer read shows in progress1 and
                            // the second in progress2.
                            progress_1 = p2;
                            progress_2 = p1;
                            // Blocks the UI thread until the engine has exited, then shows the
                            // main window again and asks the course browser to refresh.
                            m_process.WaitForExit();
                            ExamIsComplete();
                            CourseBrowser.Refresh();
                        });
                    }
                }
            }
        }

        private void ExamIsComplete(IAsyncResult iResult)
        {
            // Queued before EndInvoke so the main window comes back even when LaunchExam threw;
            // EndInvoke rethrows that exception into the message box.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)ExamIsComplete);
            try
            {
                ((ThreadStart)iResult.AsyncState).EndInvoke(iResult);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void ExamIsComplete()
        {
            // Both the async callback and a score message reach this method; the flag makes the
            // main window reappear only once per launch.
            if (s_working)
            {
                if (System.Windows.Application.Current != null) System.Windows.Application.Current.MainWindow.Show();
            }
            s_working = false;
        }

        #endregion

        #region IViewer Members

        public void Stop()
        {
            Visibility = Visibility.Collapsed;
            wfHost.Visibility = Visibility.Collapsed;
            introBrowser.Visible = false;
            // Disposes the browser and removes it from the host, then sets m_unloaded so pending
            // download callbacks skip their work.
            introBrowser.Dispose();
            wfHost.Child = null;
            introBrowser = null;
            m_unloaded = true;
        }

        public void Score()
        {
        }

        #endregion

        #region NativeMethods and helperClasses
        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT; only cbData and lpData are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct COPYDATASTRUCT
        {
            public int dwData;
            public int cbData;
            public IntPtr lpData;
        }
        #endregion

        private void bHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the hosted browser 2 pixels smaller than the new size, e.g. 400 by 300 gives
            // minimums of 398 by 298.
            wfHost.MinWidth = e.NewSize.Width - 2;
            wfHost.MinHeight = e.NewSize.Height - 2;
        }

 
    }
}
