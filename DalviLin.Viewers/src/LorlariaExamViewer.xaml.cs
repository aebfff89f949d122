/*
 * Shows one exam resource from an outline node, either as a full exam launched in a separate
 * window or as a single inline question to be checked. On a context change it requests the sims
 * zip first. When that completes, it requests the exam file from the questions zip, then queues
 * UnpackAndGo on the UI thread to load the Exam and build either the question renderer or the
 * introduction text. Button clicks drive checking, reset, or exam launch, and each result is
 * posted through Scores.PostScore. The state of the last answered question and its score sits in
 * static fields, so it carries from one instance to the next.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.IO;
using System.Text;

using Allador.Util;
using DalviLin.Data;
using DalviLin.Runtime;

using Lorlaria.Data;
using Lorlaria.Interop;

namespace DalviLin.Viewers
{
    public partial class LorlariaExamViewer : UserControl, IViewer
    {
        public LorlariaExamViewer()
        {
            InitializeComponent();

            // The control stays hidden until UnpackAndGo has something to show.
            Visibility = Visibility.Hidden;
        }

        // when the data context is changed we check the node that got passed in for the
        // resource href, and also get a local filepath for the resource, BEFORE the node goes away
        XmlNode node;
        string localFilepath;
        /// <summary>
        /// The current outline file name from RuntimeData. Its name, with a .zip extension, names
        /// both the sims zip and the questions zip.
        /// </summary>
        string outlineFile;
        /// <summary>
        /// Holds the node's index attribute, which is passed as the section in every content
        /// request.
        /// </summary>
        string sectionFile;
        ContentHandlerArgs lastHandlerArgs;
        /// <summary>
        /// True only when the type attribute is exactly "sim" (case-sensitive). This switches the
        /// button to the mouse icon and the "Lab" caption.
        /// </summary>
        bool isSim;
        /// <summary>
        /// When set, this names one question to show inline instead of launching the whole exam.
        /// </summary>
        string activeElement;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            node = (XmlNode)DataContext;
            isSim = node.Attributes["type"] != null ? String.Compare(node.Attributes["type"].Value, "sim") == 0 : false;
            activeElement = node.Attributes["element"] != null ? node.Attributes["element"].Value : null;

            if (isSim)
            {
                this.buttonImage.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/32x32/mouse.png"));
                this.buttonText.Text = "Lab";
            }

            outlineFile = (string)DalviLin.Runtime.RuntimeData.GetData("CURRENT_OUTLINEFILE");

            string href;
            // The index attribute lands in sectionFile.
            ExtractInfo(node, out href, out sectionFile, out localFilepath);

            string localPath = localFilepath;
            while (String.Compare(Path.GetFileName(localPath), "questions", true) != 0) localPath = Path.GetDirectoryName(localPath);
            // Example: "content\questions\s1\q.exm" with outline "course.xml" yields
            // "content\sims\course.zip". A non-empty SilverlightSimRedirectPath changes this to
            // "course_redirx.zip".
            localPath = Path.Combine(Path.GetDirectoryName(localPath), @"sims\" + Path.ChangeExtension(outlineFile, ".zip"));
            var redirectPath = RuntimeData.GetData("SilverlightSimRedirectPath");
            if (redirectPath != null && ((string) redirectPath).Length > 0) localPath = localPath.Replace(".zip", "_redirx.zip");

            // Only the sims zip is fetched here. The exam file is requested in
            // OnRealContentDownloaded after this one completes.
            ContentRetriever.RequestContent(node, localPath, localPath, sectionFile, this, OnInternalContentDownloaded, ContentRequestPriority.Immediate, true, false, true);
        }

        private void OnInternalContentDownloaded(ContentHandlerArgs args)
        {
            if (args.RetrievalStatus == RetrievalStatus.Complete)
            {
                lastHandlerArgs = args;
                // This is called on the retrieval callback's thread, not through the dispatcher,
                // because it only issues the next request.
                OnRealContentDownloaded();
            }
            ViewerFactory.DoProgress(this, args);
        }

        private void OnRealContentDownloaded()
        {
            // Stop sets isZip, so a sims download that finishes after stopping does not start the
            // questions request.
            if (isZip) return;

            string localPath = localFilepath;
            while (String.Compare(Path.GetFileName(localPath), "questions", true) != 0) localPath = Path.GetDirectoryName(localPath);
            // The same climb as in OnDataContextChanged, but it targets the questions folder's zip
            // and uses the ExamExmRedirectPath setting for the "_redirx" variant.
            localPath = Path.Combine(Path.GetDirectoryName(localPath), @"questions\" + Path.ChangeExtension(outlineFile, ".zip"));
            var redirectPath = RuntimeData.GetData("ExamExmRedirectPath");
            if (redirectPath != null && ((string)redirectPath).Length > 0) localPath = localPath.Replace(".zip", "_redirx.zip");

            // This time the exam file path is requested from inside the questions zip.
            ContentRetriever.RequestContent(node, this.localFilepath, localPath, sectionFile, this, OnContentLoaded, ContentRequestPriority.Immediate, true, false, true);
        }

        private void OnContentLoaded(ContentHandlerArgs args)
        {
            // Loading the exam touches WPF elements, so UnpackAndGo is queued on the dispatcher.
            if (args.RetrievalStatus == RetrievalStatus.Complete)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(UnpackAndGo));
            ViewerFactory.DoProgress(this, args);
        }

        private static void ExtractInfo(XmlNode node, out string href, out string index, out string localFilepath)
        {
            href = node.Attributes["href"].Value;
            index = (node.Attributes["index"] != null) ? node.Attributes["index"].Value : "";

            var path = RuntimeData.GetData("ExamExmRedirectPath");
            // The href is always lowercased, even when no redirect setting exists.
            localFilepath = href.ToLower();
            if (path != null && ((string) path).Length > 0)
            {
                // The redirect setting is a comma-separated list of "from=to" pairs, applied in
                // order to the lowercased path. For example, "old=new" turns "outlines/old/x.dat"
                // into "outlines/new/x.exm", since ".dat" also becomes ".exm".
                string s = ((string) path).ToLower();
                string[] x;
                foreach (string t in s.Split(new char[] {','}))
                    localFilepath = localFilepath.Replace((x = t.Split(new char[] {'='}))[0], x[1]);
                localFilepath = localFilepath.Replace(".dat", ".exm");
            }
            localFilepath = Paths.ExtractRelativePath("Outlines", localFilepath);
        }

        public static Preload[] GetPreloads(XmlNode node)
        {
            string href, section, localFilepath;
            ExtractInfo(node, out href, out section, out localFilepath);

            string outlineFile = (string)DalviLin.Runtime.RuntimeData.GetData("CURRENT_OUTLINEFILE");
            // Unlike OnDataContextChanged, these zip paths are plain relative names with no
            // questions-folder climb and no redirect suffix.
            string simFile = @"Sims\" + Path.ChangeExtension(outlineFile, ".zip");
            string qFile = @"Questions\" + Path.ChangeExtension(outlineFile, ".zip");

            // Two preloads share the exam path and section: one for the sims zip and one for the
            // questions zip.
            Preload[] preloads = new Preload[2];
            preloads[0] = new Preload(localFilepath, simFile, section);
            preloads[1] = new Preload(localFilepath, qFile, section);
            return preloads;
        }

 
        void bLaunch_Click(object sender, RoutedEventArgs e)
        {
            // ExamCommon.AllowLaunchFromMaxViews can veto both checking and launching.
            if (!ExamCommon.AllowLaunchFromMaxViews(node)) return;
            if (singleQuestion != null)
            {
                // The button caption doubles as the mode flag. "_Reset" (the underscore marks the
                // access key) means an answer has already been checked.
                if (this.bLaunch.Content.ToString().Equals("_Reset"))
                {
                    this.bLaunch.Content = "Check My _Answer";
                    // A reset restarts the answer timer and clears the static result fields, so
                    // SetupRenderer builds a fresh, editable renderer.
                    beginTime = DateTime.Now;

                    lastQuestionAnswered = null;
                    scoreObtained = null;
                    givenAnswer = null;
                    scorePercent = null;
                    requiredPercent = null;
                    this.borderScore.Visibility = Visibility.Collapsed;

                    SetupRenderer();
                }
                else
                {
                    DoCheckAnswer();                    
                }
                return;
            }

            bLaunch.IsEnabled = false;
            borderScore.Visibility = Visibility.Collapsed;
            // The hosting window is hidden while the exam runs in its own window. maximizeMyself
            // shows it again from OnExamCompleted.
            findWindow(this).Hide();

            if (exam != null)
            {
                bool forbidPrint = false;
                // Printing is forbidden only for an academic user whose school has
                // DisableExamPrinting set to true.
                if (User.Current.IsAcademicUser && User.Current.AsAcademicUser.School != null && User.Current.AsAcademicUser.School.DisableExamPrinting == true) 
                    forbidPrint = true;

                ExamLauncher.Launch(DalviLin.Data.User.Current, exam, forbidPrint, false, OnExamCompleted);
            }
        }

        private void DoCheckAnswer()
        {
            bLaunch.Content = "_Reset";
            lastQuestionAnswered = singleQuestion;
            givenAnswer = testRenderer.Viewer.CurrentAnswer;
            // CalculateScore is treated as a fraction of 1. For example, 0.75 shows as "75%"
            // against a required 100%.
            scoreObtained  = singleQuestion.CalculateScore(givenAnswer);
            scorePercent = Convert.ToSingle(scoreObtained);
            requiredPercent = 1.0F;
            TimeSpan nbTimeTaken = (DateTime.Now.Subtract(beginTime));
            // Seconds are truncated toward zero and capped at 600 before posting.
            uint nbTime = (uint)nbTimeTaken.TotalSeconds;
            if (nbTime > 600) nbTime = 600;
            Scores.PostScore(node, 1.0F, scorePercent.Value, nbTime);
            labelReq.Text = "100%";
            labelAct.Text = $"{(int)Math.Round(scorePercent.Value * 100)}%";
            this.borderScore.Visibility = Visibility.Visible;
            // The course browser is refreshed so the newly posted score appears there.
            CourseBrowser.Refresh();
        }

        void OnExamCompleted(ExamScore score)
        {
            // The completion callback is marshalled to the dispatcher because it updates labels
            // and the window.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(delegate()
                {
                    if (score != null && score.ActualScore.HasValue)
                    {
                        uint nbTime = (uint)score.TimeSpent.TotalSeconds;
                        // Exam time is capped at 10800 seconds (three hours).
                        if (nbTime > 10800) nbTime = 10800;
                        // ExamScore percentages run 0-100 and are posted as fractions. For
                        // example, required 70 and actual 85 become 0.7 and 0.85. With no required
                        // score, 0 is posted and the label shows "N/A".
                        float req = score.RequiredScore.HasValue ? Convert.ToSingle(score.RequiredScore.Value / 100.0) : 0F;
                        float act = Convert.ToSingle(score.ActualScore.Value / 100.0);
                        Scores.PostScore(node, req, act,  nbTime);
                        scorePercent = act;
                        requiredPercent = req;
                        labelReq.Text = score.RequiredScore.HasValue ? String.Format("{0}%", (int)(Math.Round(score.RequiredScore.Value))) : "N/A";
                        labelAct.Text = String.Format("{0}%", (int)Math.Round(score.ActualScore.Value));
                        this.borderScore.Visibility = Visibility.Visible;
                        CourseBrowser.Refresh();
                    }

                    // These steps run even when the score is null or has no actual value, so the
                    // button and the window always come back.
                    bLaunch.IsEnabled = true;
                    maximizeMyself();
                }));
        }
        
        private void SetupRenderer()
        {
            // The renderer is created by reflection from an assembly-qualified type name and used
            // only through IQuestionRenderer.
            testRenderer = (IQuestionRenderer)Activator.CreateInstance(Type.GetType("Lorlaria.Viewer.QuestionRenderer, Lorlaria.Viewer", false));
            testRenderer.BeginUpdate();
            try
            {
                testRenderer.AllowRandomized = true;
                ((FrameworkElement)testRenderer).DataContext = (lastQuestionAnswered ?? singleQuestion);
                // A stored score puts the renderer in review mode: read-only, with the explanation
                // and comparison shown. It is marked correct only when the score is at least 1.0.
                testRenderer.ReadOnly = (scoreObtained != null);
                if (scoreObtained != null)
                {
                    testRenderer.ShowExplanation = true;
                    testRenderer.ShowComparison = true;
                }
                testRenderer.IsCorrect = (scoreObtained != null && scoreObtained >= 1.0);
            }
            finally
            {
                testRenderer.EndUpdate();
            }
            // The earlier answer is restored after EndUpdate, once the renderer's data context is
            // in place.
            testRenderer.CurrentAnswer = givenAnswer;
            ((FrameworkElement)testRenderer).Width = Double.NaN;
            ((FrameworkElement)testRenderer).Height = Double.NaN;
            ((FrameworkElement)testRenderer).HorizontalAlignment = HorizontalAlignment.Stretch;
            ((FrameworkElement)testRenderer).VerticalAlignment = VerticalAlignment.Top;
            ((FrameworkElement)testRenderer).Margin = new Thickness(5, 5, 5, 5);
            // Building a new renderer replaces whatever the view border held before.
            viewBorder.Child = (UIElement)testRenderer;
            // The static result fields are consumed here, so each stored result is applied to only
            // one renderer build.
            lastQuestionAnswered = null; givenAnswer = null; scoreObtained = null;
        }

        public void HackTitle(Exam exam)
        {
            // The exam title is replaced with GetResourceTitleEx(node, true), found by reflection
            // as a public static method on DalviLin.Courses.ResourceUtils.
            Type t = System.Type.GetType("DalviLin.Courses.ResourceUtils, DalviLin.Courses");
            System.Reflection.MethodInfo m = t.GetMethod("GetResourceTitleEx", System.Reflection.BindingFlags.Static
                                                | System.Reflection.BindingFlags.Public);
            string s = (string)m.Invoke(null, new Object[] {node, true});
            exam.Title = s;
        }

        private void UnpackAndGo()
        {
            // Any score left from a previous attempt is shown first, and then its fields are
            // cleared before the new exam loads.
            ClearScore();
            exam = Exam.Load(Paths.ExpandPath(lastHandlerArgs.ContentSource.ResolvedPath,localFilepath), false);
            HackTitle(exam);
            // Exam.Current is set to the loaded exam.
            Exam.Current = exam;

            if (isSim)
            {
                this.buttonImage.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/32x32/mouse.png"));
                this.buttonText.Text = "Lab";
            }

            if (!String.IsNullOrEmpty(activeElement))
            {
                if (!isSim) this.buttonText.Text = "Question";
                // If no question matches activeElement, the method returns while the control is
                // still hidden.
                singleQuestion = exam.LoadQuestionByName(activeElement);
                if (singleQuestion != null)
                {
                    viewBorder.Background = Brushes.White;
                    // A leftover answered question from an earlier check means the button must
                    // start as "_Reset", because SetupRenderer will show that result.
                    bool haveSelf = (lastQuestionAnswered != null);
                    SetupRenderer();
                    this.bLaunch.Content = haveSelf ? "_Reset" : "Check My _Answer";
                    this.bLaunch.Width = 140;
                    this.bLaunch.IsEnabled = true;

                    Visibility = Visibility.Visible;
                    beginTime = DateTime.Now;
                }
                return;
            }
            else
            {
                FlowDocument xaml;
                // CustomIntroduction is XAML whose root must be a FlowDocument. It is parsed from
                // its UTF-8 bytes. An empty introduction gives an empty document.
                if (!String.IsNullOrEmpty(exam.CustomIntroduction))
                {
                    UTF8Encoding encoding = new System.Text.UTF8Encoding();
                    byte[] byteArray = encoding.GetBytes(exam.CustomIntroduction);
                    using (MemoryStream stream = new MemoryStream(byteArray))
                    {
                        xaml = (FlowDocument) System.Windows.Markup.XamlReader.Load(stream);
                    }
                }
                else xaml = new FlowDocument();

                RichTextBox rtb = new RichTextBox(xaml);
                rtb.Width = Double.NaN;
                rtb.Height = Double.NaN;
                rtb.HorizontalAlignment = HorizontalAlignment.Stretch;
                rtb.VerticalAlignment = VerticalAlignment.Stretch;
                rtb.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                rtb.BorderThickness = new Thickness(0, 0, 0, 0);
                rtb.Padding = new Thickness(5, 10, 0, 0);
                viewBorder.Child = rtb;
            }

            this.bLaunch.IsEnabled = true;

            Visibility = Visibility.Visible;
        }

        private void ClearScore()
        {
            // The stored percents are fractions. For example, 0.8 displays as "80%". The labels
            // keep showing the last result after the fields are cleared.
            if (scorePercent != null) // if we got some score already, we now clear thescore, and make the exam new attempt
            {
                this.labelAct.Text = $"{(int)Math.Round(scorePercent.Value * 100)}%";
                this.labelReq.Text = (requiredPercent != null)
                    ? $"{(int)Math.Round((double)(requiredPercent.Value * 100))}%"
                    : "N/A";
                this.borderScore.Visibility = Visibility.Visible;
            }
            scorePercent = null;
            requiredPercent = null;
        }

        public void Stop()
        {
            this.Visibility = Visibility.Collapsed;
            // isZip acts as a stop flag that OnRealContentDownloaded checks.
            isZip = true;
        }

        IQuestionRenderer testRenderer;
        QuestionBase singleQuestion; // normally null for an exam, used for a single question from an exam
        /// <summary>
        /// The answered question, the given answer and the score are static, so every instance
        /// shares them. A result stored by DoCheckAnswer is picked up by the next SetupRenderer
        /// call in any instance.
        /// </summary>
        static QuestionBase lastQuestionAnswered;
        static string givenAnswer;
        static Double? scoreObtained;
        static Single? requiredPercent;
        static Single? scorePercent;
        Exam exam;
        DateTime beginTime;
        /// <summary>
        /// Set only by Stop.
        /// </summary>
        bool isZip;

        public void Score()
        {
            // An answer is auto-checked only in single-question mode, only when one has been
            // entered, and only while the caption still reads "Check My Answer" after underscores
            // are removed and the text is lowercased.
            if (singleQuestion != null && !string.IsNullOrEmpty(testRenderer.CurrentAnswer) 
                && this.bLaunch.Content.ToString().Replace("_","").ToLower().Equals("check my answer"))
            {
                DoCheckAnswer();
                // Clearing these keeps the result just posted from being replayed by a later
                // renderer build. The percents remain for ClearScore to display.
                lastQuestionAnswered = null;
                scoreObtained = null;
                givenAnswer = null;
            }
        }

        private static Window findWindow(FrameworkElement child)
        { if (child is Window) return (Window)child; else return findWindow((FrameworkElement)child.Parent); }
        private void maximizeMyself() { findWindow(this).Show(); this.borderScore.Visibility = Visibility.Visible; }
    }
}
