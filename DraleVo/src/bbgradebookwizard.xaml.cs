/*
 * Runs a WPF wizard that links a school, a teacher, a class and its students to a Blackboard
 * server, then exports the scores of chosen resources into that course's gradebook. Each network
 * step runs on a thread-pool thread through a delegate's BeginInvoke, and its completion callback
 * calls EndInvoke so that any exception surfaces there. Changes to the pages go back to the UI
 * thread through Dispatcher.BeginInvoke. The pages follow a fixed order: setup or admin-enable,
 * then teacher id, class, students, outline and progress. Each step fills fields that the next
 * step reads: _bb, _exportClass, _scoreStudents, _cdid and _cols. Every link and choice is saved
 * locally and also queued to the server as a DataClientQueue command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using static DraleVo.BbInterop;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using MessageBox = System.Windows.Forms.MessageBox;

namespace DraleVo
{
    // Beside the window rather than in it, so BbInterop's export loads where WPF does not.
    public delegate void EportStatusCallback(int progress, string statusText);

    public partial class BbGradebookWizard
    {
        /// <summary>
        /// Shown in both quick-start link labels, opened by llQuickStart_Click, and appended to the
        /// registration error shown when web services are off.
        /// </summary>
        private string QUICKGUIDE = "http://www.vendor.example/quickstart/Blackboard";

        /// <summary>
        /// Replaced by DoPrepare, DoRegister and LoginAsTool. The teacher, class and student
        /// lookups and the export all call through it, so one of those three must have created it
        /// first.
        /// </summary>
        private BbInterop _bb;
        /// <summary>
        /// Set by DoFindUser from the login lookup. Null or empty means the login was not found,
        /// and then nothing is saved.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Filled by DoFindClasses on the worker and read by UpdateCourses on the UI thread, which
        /// runs only after the worker has finished.
        /// </summary>
        private BbInterop.Course[] _bbCourses;
        /// <summary>
        /// The class whose panel was picked in SetCourseForExporting. Its BbCourseId and ID drive
        /// the student lookup, the saved product choice and the export.
        /// </summary>
        private Class _exportClass;
        /// <summary>
        /// Local roster of the export class, loaded on the worker by DoFindStudents.
        /// </summary>
        private ManagedCollection<User> _classStudents;
        /// <summary>
        /// Students checked for export, keyed by user ID so each appears once. It survives trips
        /// back to the students page, where UpdateStudents restores the checks from it.
        /// </summary>
        private readonly Dictionary<Guid, User> _scoreStudents = new Dictionary<Guid, User>(); 
        /// <summary>
        /// Blackboard students of the linked course. Each StudentPanel receives the whole array to
        /// choose from.
        /// </summary>
        private BBUser[] _bbStudents;
        /// <summary>
        /// CDId of the product selected in cbCourse. It is stored before the resource load starts
        /// and is passed to the export.
        /// </summary>
        private int _cdid;
        private List<BbGradebookColumn> _cols;
        /// <summary>
        /// Starts unsignalled. Cancel sets it, and bFinish_Click resets it before each export, so a
        /// run that ended in cancel does not stop the next one.
        /// </summary>
        private readonly ManualResetEvent _cancelEvent = new ManualResetEvent(false);
        /// <summary>
        /// Written on the export worker and read in the completion lambda. It stays false if the
        /// export throws before assigning it.
        /// </summary>
        private bool _exportSuccess;

        public BbGradebookWizard()
        {
            InitializeComponent();

            
            // Finds the helper by its assembly-qualified name at run time. Type.GetType returns
            // null if it can't be resolved, and the next line would then throw inside the
            // constructor.
            var t = Type.GetType("DalviLin.Controls.WindowUtils, DalviLin.Controls");
            MethodInfo mi = t.GetMethod("FixBorderlessWindow", BindingFlags.Static | BindingFlags.Public);
            // Passes this window and the close image to the static helper. The other arguments are
            // handed through as they are.
            mi.Invoke(null, new object[] { Window, 28, false, null, null, imClose });

            // Fills the setup and admin-enable fields from the school's stored settings, so a
            // saved host, SSL flag, registration password and secret reappear. A null host becomes
            // an empty box.
            tbBbHost.Text = User.Current.AsAcademicUser.School.BbHost ?? "";
            cbxBbUseSSL.IsChecked = User.Current.AsAcademicUser.School.BbUseSSL;
            tbBbRegPassword.Password = User.Current.AsAcademicUser.School.BbToolRegPassword;
            tbSharedPass.Text = User.Current.AsAcademicUser.School.BbSharedSecret;

            llQuickStart.Text = llQuickStart2.Text = QUICKGUIDE;

            // cbCourse binds Activations on the current user.
            cbCourse.DataContext = User.Current;

            // The preparing page stays visible until DoPrepare or EndDoPrepare picks the next
            // page.
            SetActivePage(gPreparing);

            // The delegate itself is passed as the async state, so EndDoPrepare can cast it back
            // and call EndInvoke on the same instance.
            var a = new ThreadStart(DoPrepare);
            a.BeginInvoke(EndDoPrepare, a);
        }

        /// <summary>
        /// Collapses all eight pages and then shows only the given one. The title comes from the
        /// page's Tag, so each page Grid needs a string there, or the cast fails.
        /// </summary>
        private void SetActivePage(Grid page)
        {
            gSetup.Visibility = Visibility.Collapsed;
            gPreparing.Visibility = Visibility.Collapsed;
            gAdminEnable.Visibility = Visibility.Collapsed;
            gTeacherId.Visibility = Visibility.Collapsed;
            gClass.Visibility = Visibility.Collapsed;
            gStudents.Visibility = Visibility.Collapsed;
            gOutline.Visibility = Visibility.Collapsed;
            gProgress.Visibility = Visibility.Collapsed;

            page.Visibility = Visibility.Visible;
            tbTitle.Text = (string) page.Tag;
        }

        private void llQuickStart_Click(object sender, EventArgs e)
        {
            // Hands the quick-start address to the shell, which opens it in the default handler.
            Process.Start(QUICKGUIDE);
        }

        /// <summary>
        /// Runs on a thread-pool thread. It logs in as the tool only when both host and shared
        /// secret are stored, and shows setup otherwise. A teacher without a linked Blackboard id
        /// is asked for a login first. The class list starts loading once an id is linked.
        /// </summary>
        private void DoPrepare()
        {
            // Both the host and the shared secret must be non-empty. The registration password is
            // not needed to log in, only to register.
            if (!String.IsNullOrEmpty(User.Current.AsAcademicUser.School.BbHost) &&
                !String.IsNullOrEmpty(User.Current.AsAcademicUser.School.BbSharedSecret))
            {
                _bb = new BbInterop(User.Current.AsAcademicUser.School.BbUseSSL, User.Current.AsAcademicUser.School.BbHost);
                // Throws BbLoginException when the login is refused. The dispatcher call below
                // then never runs, and EndDoPrepare picks the page instead.
                _bb.LoginAsTool(User.Current.AsAcademicUser.School.BbSharedSecret);

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                                                                                              {
                                                                                                                  // With no Blackboard id stored, the teacher must be
                                                                                                                  // identified first. With one, the wizard goes
                                                                                                                  // straight to the class page and starts loading
                                                                                                                  // courses.
                                                                                                                  SetActivePage(String.IsNullOrEmpty(User.Current.BbUserId) ? gTeacherId : gClass);
                                                                                                                  if (!String.IsNullOrEmpty(User.Current.BbUserId)) PopulateClassPage();
                                                                                                              }));
            }
            else
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => { SetActivePage(gSetup); }));
        }

        /// <summary>
        /// Runs on a thread-pool thread once DoPrepare ends. EndInvoke rethrows whatever DoPrepare
        /// threw, and the catches below map that to a page.
        /// </summary>
        private void EndDoPrepare(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    ((ThreadStart)ar.AsyncState).EndInvoke(ar);
                }
                catch (BbLoginException ex)
                {
                    // Lowercasing makes the code match case-insensitive. ws002 and ws006 are the
                    // codes that CompleteLoginAsTool explains as "shared password changed" and
                    // "tool not yet authorized". Both lead to the admin-enable page rather than
                    // setup.
                    if (!String.IsNullOrEmpty(ex.Message) && (ex.Message.ToLower().Contains("[context.ws002]") || ex.Message.ToLower().Contains("[context.ws006]")))
                    {
                        // This is not our problem
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart) (() =>
                                                                                                                      {
                                                                                                                          // Shows the stored secret, so it can be passed on to
                                                                                                                          // the administrator or replaced before retrying.
                                                                                                                          tbSharedPass.Text = User.Current.AsAcademicUser.School.BbSharedSecret;
                                                                                                                          SetActivePage(gAdminEnable);
                                                                                                                      }));
                    }
                    else
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => { SetActivePage(gSetup); }));
                }
                catch (Exception)
                {
                    // Any other failure, including network errors, falls back to the setup page so
                    // that host and SSL can be corrected.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => { SetActivePage(gSetup); }));
                }
            }
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            // Signals a running export to stop before the dialog closes with a false result.
            _cancelEvent.Set();
            DialogResult = false;
        }

        #region Bb Connect/Register

        /// <summary>
        /// Checks the host and the registration password after trimming. The button stays disabled
        /// until CompleteDoRegister re-enables it, so a second registration cannot start meanwhile.
        /// </summary>
        private void bBbConnect_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(tbBbHost.Text.Trim()))
            {
                MessageBox.Show("Please specify a value for the Blackboard Server.", "LabSim",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                tbBbHost.Focus();
            }
            else if (String.IsNullOrEmpty(tbBbRegPassword.Password.Trim()))
            {
                MessageBox.Show("Please specify the Proxy Tool Registration Password.", "LabSim",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                tbBbRegPassword.Focus();
            }
            else
            {
                bBbConnect.IsEnabled = false;

                // The values are written to the school before the worker starts, because
                // DoRegister reads them from there and not from the text boxes.
                User.Current.AsAcademicUser.School.BbHost = tbBbHost.Text.Trim();
                // A null (indeterminate) checkbox state counts as no SSL.
                User.Current.AsAcademicUser.School.BbUseSSL = cbxBbUseSSL.IsChecked.HasValue && cbxBbUseSSL.IsChecked.Value;
                User.Current.AsAcademicUser.School.BbToolRegPassword = tbBbRegPassword.Password.Trim();

                // An existing secret is kept, so registering again reuses the one the
                // administrator may already have. A new one is made only when none is stored.
                if (String.IsNullOrEmpty(User.Current.AsAcademicUser.School.BbSharedSecret)) User.Current.AsAcademicUser.School.BbSharedSecret = GenerateRandomPassword();
                // Saved locally and queued to the server before registration is attempted, so the
                // settings persist even if it fails.
                User.Current.AsAcademicUser.School.Save();
                SaveBbSchoolLinkToServer();

                // The delegate travels as async state so CompleteDoRegister can call EndInvoke on
                // it.
                var a = new ThreadStart(DoRegister);
                a.BeginInvoke(CompleteDoRegister, a);
            }
        }

        /// <summary>
        /// Builds a fresh interop from the just-saved settings. RegisterTool's connect and register
        /// failures reach CompleteDoRegister as typed exceptions.
        /// </summary>
        public void DoRegister()
        {
            _bb = new BbInterop(User.Current.AsAcademicUser.School.BbUseSSL, User.Current.AsAcademicUser.School.BbHost);
            _bb.RegisterTool(User.Current.AsAcademicUser.School.BbToolRegPassword, User.Current.AsAcademicUser.School.BbSharedSecret);
        }

        /// <summary>
        /// Runs on a thread-pool thread. The error boxes are shown from here directly, while the
        /// button change and the success steps go through the dispatcher.
        /// </summary>
        private void CompleteDoRegister(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                string message;
                var
                    success = false;

                try
                {
                    ((ThreadStart)ar.AsyncState).EndInvoke(ar);
                    success = true;
                }
                catch (BbConnectException ex)
                {
                    // Two server codes get specific advice: wsfw006 asks for SSL, and wsfw009
                    // means web services are off. Any other connect failure gets the generic text,
                    // plus the details when the message is non-empty.
                    if (ex.Message.ToLower().Contains("wsfw006"))
                        message =
                            "LabSim found the Blackboard server you specified but your administrator requires you to use SSL, please select the Use SSL option.";
                    else if (ex.Message.ToLower().Contains("wsfw009"))
                        message = "LabSim found the Blackboard server you specified but your administrator has not enabled Web Service communication.\r\n\r\nPlease refer your administrator to our quick start guide: " + QUICKGUIDE;
                    else
                    {
                        message = "LabSim was unable to connect to the Blacboard server you specified. Please verify the values you have entered for Blackboard Server and SSL settings.";
                        if (!String.IsNullOrEmpty(ex.Message)) message += "\r\n\r\nError Details: " + ex.Message;
                    }
                    MessageBox.Show(message, "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (BbRegisterException ex)
                {
                    // Registration failures get one fixed explanation, with the server's message
                    // appended when present.
                    message =
                        "LabSim was able to connect to the Blackboard server, but was unable to register itself as a proxy tool.\r\n\r\nThis error generally occurs when the Proxy Tool Registration Password is incorrect or when Web Services are disabled in Blackboard.\r\n\r\nYou may need your Blackboard administrator to enable these options for you as described in our quick start guide.";

                    if (!String.IsNullOrEmpty(ex.Message)) message += "\r\n\r\nError Details: " + ex.Message;

                    MessageBox.Show(message, "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    message = "A general error occurred.";
                    if (!String.IsNullOrEmpty(ex.Message)) message += "\r\n\r\nError Details: " + ex.Message;

                    MessageBox.Show(message, "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // The button is re-enabled after every outcome, success included.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => { bBbConnect.IsEnabled = true; }));

                // On success, the prepare sequence runs again. It now finds the host and secret,
                // logs in as the tool and moves on to the teacher-id or class page.
                if (success)
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                                                                                                  {
                                                                                                                      MessageBox.Show(
                                                                                                                          "LabSim successfully registered itself with Blackboard.",
                                                                                                                          "LabSim",
                                                                                                                          MessageBoxButtons.
                                                                                                                              OK,
                                                                                                                          MessageBoxIcon.
                                                                                                                              Asterisk);
                                                                                                                      SetActivePage(
                                                                                                                          gPreparing);
                                                                                                                      var a = new
                                                                                                                                  ThreadStart
                                                                                                                                  (DoPrepare);
                                                                                                                      a.
                                                                                                                          BeginInvoke(
                                                                                                                              EndDoPrepare, a);
                                                                                                                  }));
            }
        }

        /// <summary>
        /// Produces a seven-letter uppercase secret, drawing one byte at a time from the
        /// cryptographic generator.
        /// </summary>
        private static string GenerateRandomPassword()
        {
            // generate a cryptographically secure random password of upper case letters
            var pass = string.Empty;

            using (var random = new RNGCryptoServiceProvider())
            {
                var buffer = new byte[1];
                for (int ix = 0; ix < 7; ix++)
                {
                    do
                    {
                        // Bytes 250 to 255 are drawn again, so the accepted range 0 to 249 splits
                        // evenly into 25 groups of 10 and each remainder is equally likely.
                        random.GetBytes(buffer);
                    } while (buffer[0] >= 250);

                    char chr;
                    // 65 is 'A', and the remainder runs from 0 to 24, so letters span 'A' to 'Y'.
                    // For example, byte 77 gives 77 % 25 = 2, which is 'C'.
                    chr = (char)(65 + buffer[0] % 25);
                    // 'O' becomes 'P' and 'I' becomes 'J', so neither letter appears in the
                    // result, and 'P' and 'J' come up twice as often as the others.
                    switch (chr)
                    {
                        case 'O':
                            chr = 'P';
                            break;
                        case 'I':
                            chr = 'J';
                            break;
                    }
                    pass += chr;
                }
            }
            return pass;
        }

        #endregion

        #region Admin Enable
        /// <summary>
        /// Stores the secret typed on the admin-enable page, trimmed, both locally and on the
        /// server, then retries the tool login. The button stays disabled until CompleteLoginAsTool
        /// finishes.
        /// </summary>
        private void bToolAvail_Click(object sender, RoutedEventArgs e)
        {
            bToolAvail.IsEnabled = false;
            User.Current.AsAcademicUser.School.BbSharedSecret = tbSharedPass.Text.Trim();
            User.Current.AsAcademicUser.School.Save();
            SaveBbSchoolLinkToServer();

            var a = new ThreadStart(LoginAsTool);
            a.BeginInvoke(CompleteLoginAsTool, a);
        }

        /// <summary>
        /// Uses the same login and page choice as DoPrepare, but its failures are reported by
        /// message box instead of by switching pages.
        /// </summary>
        private void LoginAsTool()
        {
            _bb = new BbInterop(User.Current.AsAcademicUser.School.BbUseSSL, User.Current.AsAcademicUser.School.BbHost);
            _bb.LoginAsTool(User.Current.AsAcademicUser.School.BbSharedSecret);

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                                                                                          {
                                                                                                              SetActivePage(
                                                                                                                  String.
                                                                                                                      IsNullOrEmpty
                                                                                                                      (User
                                                                                                                           .
                                                                                                                           Current
                                                                                                                           .
                                                                                                                           BbUserId)
                                                                                                                      ? gTeacherId
                                                                                                                      : gClass);
                                                                                                              if (!String.IsNullOrEmpty(User.Current.BbUserId)) PopulateClassPage();
                                                                                                          }));
        }
        /// <summary>
        /// Runs on a thread-pool thread. ws002 means the tool is authorized but the secret differs
        /// from the one entered, and ws006 means it is not authorized yet. The button is re-enabled
        /// whatever happens.
        /// </summary>
        private void CompleteLoginAsTool(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    ((ThreadStart)ar.AsyncState).EndInvoke(ar);
                }
                catch (BbLoginException ex)
                {
                    if (!String.IsNullOrEmpty(ex.Message) && ex.Message.ToLower().Contains("[context.ws002]"))
                        MessageBox.Show(
                            "Your administrator has authorized LabSim as proxy tool, but changed the Shared Password from what is shown here.\r\n\r\nPlease contact your administrator and find out the new shared password.",
                            "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else if (!String.IsNullOrEmpty(ex.Message) && ex.Message.ToLower().Contains("[context.ws006]"))
                        MessageBox.Show(
                            "Your administrator has not yet authorized LabSim as proxy tool.\r\n\r\nPlease refer your administrator to our quick start guide.",
                            "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("A general error occured, please try again.\r\n\r\n" + ex.Message, "LabSim",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("A general error occured, please try again.\r\n\r\n" + ex.Message, "LabSim",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() => { bToolAvail.IsEnabled = true; }));
            }
        }

        /// <summary>
        /// Queues one Critical command carrying all four school settings. The SSL flag is sent as
        /// bool.ToString text, "True" or "False".
        /// </summary>
        public void SaveBbSchoolLinkToServer()
        {
            var cmd = new Command {CommandType = CommandType.SaveBbSchoolLink, Critical = true};
            cmd.SetParamByName("schoolguid", User.Current.AsAcademicUser.School.ID.ToString());
            cmd.SetParamByName("bbhost", User.Current.AsAcademicUser.School.BbHost);
            cmd.SetParamByName("bbusessl", User.Current.AsAcademicUser.School.BbUseSSL.ToString());
            cmd.SetParamByName("bbtoolregpassword", User.Current.AsAcademicUser.School.BbToolRegPassword);
            cmd.SetParamByName("bbsharedsecret", User.Current.AsAcademicUser.School.BbSharedSecret);
            DataClientQueue.Add(cmd);
        }
        #endregion

        #region Teacher ID
        /// <summary>
        /// The login text is passed as the worker's argument, and the delegate as async state for
        /// EndInvoke.
        /// </summary>
        private void bTeacherLogin_Click(object sender, RoutedEventArgs e)
        {
            bTeacherLogin.IsEnabled = false;

            var a = new ParameterizedThreadStart(DoFindUser);
            a.BeginInvoke(tbTeacherLogin.Text, CompleteDoFindUser, a);
        }

        private void DoFindUser(object username)
        {
            // An empty or null result means the login was not found. The lambda then only shows a
            // message and leaves the teacher on this page.
            _userId = _bb.FindBBUserId((string) username);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                                                                                          {
                                                                                                              bTeacherLogin.IsEnabled = true;
                                                                                                              if (!string.IsNullOrEmpty(_userId))
                                                                                                              {
                                                                                                                  // Must run before PopulateClassPage, because
                                                                                                                  // DoFindClasses reads User.Current.BbUserId, which
                                                                                                                  // this call sets.
                                                                                                                  SaveBbUserLinkToServer();
                                                                                                                  SetActivePage(
                                                                                                                      gClass);
                                                                                                                  PopulateClassPage();
                                                                                                              }
                                                                                                              else
                                                                                                                  MessageBox.Show(
                                                                                                                      "The blackboard user login you specified could not be found.\r\n\r\nPlease verify your login and try again.",
                                                                                                                      "LabSim",
                                                                                                                      MessageBoxButtons
                                                                                                                          .OK,
                                                                                                                      MessageBoxIcon
                                                                                                                          .Asterisk);
                                                                                                          }));
        }

        /// <summary>
        /// Reached with an exception only when the lookup throws. The error path re-enables the
        /// button, which the success lambda in DoFindUser would otherwise do.
        /// </summary>
        private void CompleteDoFindUser(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    ((ParameterizedThreadStart)ar.AsyncState).EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    ShowLookupError(ex, () => bTeacherLogin.IsEnabled = true);
                }
            }
        }

        /// <summary>
        /// Puts the page back through reset and shows a failed lookup's error, on the UI thread.
        /// </summary>
        private void ShowLookupError(Exception ex, ThreadStart reset)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                // Reset runs before the modal box opens, so the button or loading label is already
                // restored while the message waits.
                reset();
                MessageBox.Show("A general error occured, please try again.\r\n\r\n" + ex.Message, "LabSim",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }));
        }

        /// <summary>
        /// Copies _userId onto the current user and saves it, so later runs of DoPrepare skip the
        /// teacher page. It also queues a Critical link command for the server.
        /// </summary>
        private void SaveBbUserLinkToServer()
        {
            User.Current.BbUserId = _userId;
            User.Current.Save();

            var cmd = new Command {CommandType = CommandType.SaveBbUserLink, Critical = true};
            cmd.SetParamByName("userGuid", User.Current.ID.ToString());
            cmd.SetParamByName("bbUserId", User.Current.BbUserId);
            DataClientQueue.Add(cmd);
        }
        #endregion

        #region Class Selection
        /// <summary>
        /// Clears any earlier panels and shows the loading label. UpdateCourses or the error path
        /// hides it again.
        /// </summary>
        private void PopulateClassPage()
        {
            spClasses.Children.Clear();
            lLoadingClasses.Visibility = Visibility.Visible;
            var a = new ThreadStart(DoFindClasses);
            a.BeginInvoke(CompleteDoFindClasses, a);
        }

        private void CompleteDoFindClasses(IAsyncResult ar)
        {
            try
            {
                // The async delegate has already finished when this callback runs, so _bbCourses
                // is set before UpdateCourses reads it. A failed lookup shows an error instead.
                ((ThreadStart)ar.AsyncState).EndInvoke(ar);
                // UpdateCourses runs on the UI thread because it builds controls.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)UpdateCourses);
            }
            catch (Exception ex)
            {
                ShowLookupError(ex, () => lLoadingClasses.Visibility = Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Builds one ClassPanel per class of the teacher. Each gets the full course array to
        /// choose from, and the wizard itself is handed to each panel.
        /// </summary>
        private void UpdateCourses()
        {
            spClasses.Children.Clear();
            foreach (Class c in User.Current.AsTeacher.Classes)
            {
                var cp = new ClassPanel(this) { DataContext = c };
                cp.ApplyBBCourses(_bbCourses);
                spClasses.Children.Add(cp);
            }
            lLoadingClasses.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Makes two round trips: the stored Blackboard id is mapped back to a login name, and that
        /// login's courses are fetched. A null course list is turned into an exception so the
        /// failure reaches CompleteDoFindClasses.
        /// </summary>
        private void DoFindClasses()
        {
            string login = _bb.FindUserNameByBBUserId(User.Current.BbUserId);
            _bbCourses = _bb.FindCoursesForTeacher(login) ?? throw new Exception("The courses of the Blackboard teacher could not be loaded.");
        }

        /// <summary>
        /// Saves the course choice of every class panel, not only the chosen one. A panel with no
        /// course selected stores an empty id, which clears that class's link.
        /// </summary>
        public void SetCourseForExporting(ClassPanel cp)
        {
            // The commands for all panels are added inside one BeginUpdate/EndUpdate pair, and
            // finally makes sure EndUpdate runs even if a save throws.
            DataClientQueue.BeginUpdate();
            try
            {
                foreach (ClassPanel panel in spClasses.Children)
                {
                    var c = (Class)panel.DataContext;
                    string newid = panel.SelectedCourse != null ? panel.SelectedCourse.Id : String.Empty;
                    c.BbCourseId = newid;
                    c.Save();

                    var cmd = new Command { CommandType = CommandType.SaveBbClassLink };
                    cmd.SetParamByName("classGuid", c.ID.ToString());
                    cmd.SetParamByName("bbCourseId", c.BbCourseId);

                    DataClientQueue.Add(cmd);
                }
            }
            finally
            {
                DataClientQueue.EndUpdate();
            }

            // Only after all links are saved does the chosen panel's class become the export
            // class. DoFindStudents then reads the BbCourseId just written to it.
            _exportClass = (Class)cp.DataContext;
            SetActivePage(gStudents);
            PopulateStudentsPage();
        }
        #endregion

        #region Student ID Selection

        /// <summary>
        /// Starts two independent loads: the saved product choice, via the queue callback, and the
        /// student lists, on a worker.
        /// </summary>
        private void PopulateStudentsPage()
        {
            RetrieveCDIDSelection();
            spStudents.Children.Clear();
            lLoadingStudents.Visibility = Visibility.Visible;

            var a = new ThreadStart(DoFindStudents);
            a.BeginInvoke(CompleteDoFindStudents, a);
        }

        private void RetrieveCDIDSelection()
        {
            var command = new Command { CommandType = CommandType.FindCustomProperty };
            command.SetParamByName("userGuid", User.Current.ID.ToString());
            // The property name carries the class ID, so each class remembers its own product
            // choice. bFinish_Click writes the same name.
            command.SetParamByName("name", "bbClassToCDID=" + _exportClass.ID);
            DataClientQueue.Add(command, RetrieveCDIDSelectionCompleted);
        }

        /// <summary>
        /// Acts only on a completed lookup that returned at least one object. With nothing saved,
        /// the combo keeps its current selection.
        /// </summary>
        private void RetrieveCDIDSelectionCompleted(Command command)
        {
            if (command.Status == CommandStatus.Complete && command.Objects.Length > 0)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    // The name is rebuilt from _exportClass when the lambda runs, so a result for
                    // a class no longer being exported does not match and is ignored.
                    string name = "bbClassToCDID=" + _exportClass.ID;
                    if (command.Objects[0].GetProperty("AName") == name)
                    {
                        // The stored value must parse as an integer, or Convert.ToInt32 throws.
                        // Selecting a matching item fires cbCourse_SelectionChanged, which loads
                        // that product's resources.
                        int cdid = Convert.ToInt32(command.Objects[0].GetProperty("AValue"));
                        foreach (ProductActivation pa in cbCourse.Items)
                            if (pa.CDId == cdid)
                                cbCourse.SelectedItem = pa;
                    }
                }));
            }
        }

        /// <summary>
        /// Loads the local roster synchronously, then the Blackboard students of the linked course.
        /// A null Blackboard result becomes an exception so that CompleteDoFindStudents shows an
        /// error.
        /// </summary>
        private void DoFindStudents()
        {
            _classStudents = _exportClass.GetStudentsSynchronous(null);
            _bbStudents = _bb.FindStudentsNameByCourseId(_exportClass.BbCourseId) ?? throw new Exception("The students of the Blackboard course could not be loaded.");
        }

        private void CompleteDoFindStudents(IAsyncResult ar)
        {
            try
            {
                ((ThreadStart)ar.AsyncState).EndInvoke(ar);
                // UpdateStudents builds controls, so it runs on the UI thread only after both
                // arrays are set.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)UpdateStudents);
            }
            catch (Exception ex)
            {
                ShowLookupError(ex, () => lLoadingStudents.Visibility = Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Each panel gets the whole Blackboard student list. On the first visit no panel is
        /// checked; after a return, the earlier checks come back from _scoreStudents.
        /// </summary>
        private void UpdateStudents()
        {
            spStudents.Children.Clear();
            foreach (User u in _classStudents)
            {
                var sp = new StudentPanel { DataContext = u };
                sp.ApplyBBStudents(_bbStudents);
                sp.IsChecked = _scoreStudents.ContainsKey(u.ID);
                spStudents.Children.Add(sp);
            }

            lLoadingStudents.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks every student panel, whether or not it has a Blackboard id.
        /// </summary>
        private void llAllStudents_Click(object sender, EventArgs e)
        {
            foreach (StudentPanel sp in spStudents.Children)
                sp.IsChecked = true;
        }

        private void llNoStudents_OnClick(object sender, EventArgs e)
        {
            foreach (StudentPanel sp in spStudents.Children)
                sp.IsChecked = false;
        }

        /// <summary>
        /// The first pass saves each chosen Blackboard user. A panel with no selection leaves the
        /// user's existing id untouched.
        /// </summary>
        private void bStudentsNext_Click(object sender, RoutedEventArgs e)
        {
            var idNotSelected = 0;

            DataClientQueue.BeginUpdate();
            try
            {
                foreach (StudentPanel sp in spStudents.Children)
                {
                    var u = (User)sp.DataContext;
                    BBUser bu = sp.SelectedBBUser;

                    if (bu != null)
                    {
                        u.BbUserId = bu.BBUserId;
                        u.Save();

                        var cmd = new Command { CommandType = CommandType.SaveBbUserLink, Critical = true };
                        cmd.SetParamByName("userGuid", u.ID.ToString());
                        cmd.SetParamByName("bbUserId", bu.BBUserId);

                        DataClientQueue.Add(cmd);
                    }

                    // Counted after the save above, so a checked student who just received an id
                    // is not counted. For example, three checked and one still without an id gives
                    // 1 and the singular "student".
                    if (sp.IsChecked && String.IsNullOrEmpty(u.BbUserId)) idNotSelected++;
                }
            }
            finally
            {
                DataClientQueue.EndUpdate();
            }


            // Rebuilt from the current checks even when a warning below keeps the teacher on this
            // page.
            _scoreStudents.Clear();
            foreach (StudentPanel sp in spStudents.Children)
                if (sp.IsChecked) _scoreStudents[((User) sp.DataContext).ID] = (User) sp.DataContext; 

            if (idNotSelected > 0)
                MessageBox.Show(String.Format("You have not selected select {0} student{1} without providing a Blackboard user id for them.\r\n\r\nPlease select the correct user id for these students and click \"Next\" again.", idNotSelected, idNotSelected == 1 ? "" : "s"), "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if (_scoreStudents.Count==0)
                MessageBox.Show("You have not selected any students for exporting scores.\r\n\r\nPlease place a checkmark by each student that you want to export scores for.", "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
            {
                SetActivePage(gOutline);
                // If nothing was restored from the saved product choice, the first product is
                // picked. This fires SelectionChanged and starts the resource load.
                if (cbCourse.SelectedItem == null && cbCourse.Items.Count > 0) cbCourse.SelectedIndex = 0;
            }
        }
        #endregion

        #region Outline
        /// <summary>
        /// Clears the old resource panels first. _cdid is stored before the worker starts, so
        /// DoGetResources reads the new product.
        /// </summary>
        private void cbCourse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            spResources.Children.Clear();
            if (cbCourse.SelectedItem != null)
            {
                _cdid = ((ProductActivation) cbCourse.SelectedItem).CDId;
                lLoadingResources.Visibility = Visibility.Visible;
                var a = new ThreadStart(DoGetResources);
                a.BeginInvoke(CompleteGetResources, a);
            }
        }

        private void DoGetResources()
        {
            // Loads the product's resources synchronously on this worker. Only types V, D, T, E
            // and S are requested.
            using (
                ManagedCollection<Resource> resources = new ManagedCollection<Resource>(
                    CommandType.FetchResourcesByCDId, _cdid.ToString(),
                    () => { return Resource.LoadResourcesByCDId(_cdid, new[] {'V', 'D', 'T', 'E', 'S'}); },
                    ThreadingStyle.Synchronous))
            {
                // Read here, on the worker, so the UI callback walks a finished list and not the
                // disposed collection.
                var loaded = new List<Resource>(resources);
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                                                  {
                                                                      // Hidden, unlike the Collapsed used elsewhere, so
                                                                      // the label keeps its layout space.
                                                                      lLoadingResources.Visibility = Visibility.Hidden;

                                                                      foreach (var r in loaded)
                                                                          spResources.Children.Add(
                                                                              new ResourcePanel {DataContext = r});

                                                                      // The filter currently chosen in cbResources is
                                                                      // applied to the new panels as well.
                                                                      UpdateResourcePanels();
                                                                  }));
            }
        }

        /// <summary>
        /// Any exception from the resource load is discarded here. The page then gets no panels and
        /// the loading label stays visible.
        /// </summary>
        private void CompleteGetResources(IAsyncResult ar)
        {
            try
            {
                if (ar.IsCompleted)
                    ((ThreadStart)ar.AsyncState).EndInvoke(ar);
            }
            catch
            {
            }
        }
        #endregion

        #region Resource selection
        private void cbResources_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateResourcePanels();
        }

        /// <summary>
        /// Returns early if the selection event fires before spResources has been assigned.
        /// Otherwise it shows or hides each panel by its resource type.
        /// </summary>
        private void UpdateResourcePanels()
        {
            if (spResources == null) return;

            foreach (ResourcePanel res in spResources.Children)
            {
                bool isVisible = true;
                char type = ((Resource)res.DataContext).ResourceType;
                // Labs are 'S', exams 'E', videos 'V', 'D' or 'A', and text lessons 'T'. "All
                // Resources", or any label not listed here, leaves every panel visible.
                switch (cbResources.SelectedItem.ToString())
                {
                    case "All Resources":
                        break;
                    case "Labs and Exams":
                        isVisible = type == 'S' || type == 'E';
                        break;
                    case "Labs Only":
                        isVisible = type == 'S';
                        break;
                    case "Exams Only":
                        isVisible = type == 'E';
                        break;
                    case "Videos Only":
                        isVisible = type == 'V' || type=='D' || type=='A';
                        break;
                    case "Text Lessons Only":
                        isVisible = type == 'T';
                        break;
                }
                res.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only visible panels are affected, so the filter limits what select-all and select-none
        /// change. Hidden panels keep their checks.
        /// </summary>
        private void llAllResources_Click(object sender, EventArgs e)
        {
            foreach (ResourcePanel p in spResources.Children)
                if (p.Visibility == Visibility.Visible)
                    p.IsChecked = true;
        }

        private void llNoResources_Click(object sender, EventArgs e)
        {
            foreach (ResourcePanel p in spResources.Children)
                if (p.Visibility == Visibility.Visible)
                    p.IsChecked = false;
        }

        /// <summary>
        /// Makes one column for every checked panel, hidden ones included, since visibility is not
        /// tested here.
        /// </summary>
        private void bFinish_Click(object sender, RoutedEventArgs e)
        {
            _cols = new List<BbGradebookColumn>();
            foreach (ResourcePanel res in spResources.Children)
            {
                if (res.IsChecked)
                {
                    // The column name is the resource name followed by a parenthesized tag holding
                    // the product's display title. The title is the bare resource name.
                    var col = new BbGradebookColumn
                    {
                        ColumnName = ((Resource)res.DataContext).Name + "(LabSim: " + ((ProductActivation)cbCourse.SelectedItem).DisplayTitle + ")",
                        Title = ((Resource)res.DataContext).Name,
                        ResourceId = ((Resource)res.DataContext).ID
                    };
                    // Each type takes its point value from the matching box: 'A', 'D' and 'V' from
                    // videos, 'T' from text, 'S' from labs and 'E' from exams. 'B', 'C', 'U' and
                    // any other type leave Points unset.
                    switch (((Resource)res.DataContext).ResourceType)
                    {
                        case 'A':
                        case 'D':
                        case 'V':
                            col.Points = nuVideos.Value;
                            break;
                        case 'T':
                            col.Points = nuText.Value;
                            break;
                        case 'S':
                            col.Points = nuLabs.Value;
                            break;
                        case 'E':
                            col.Points = nuExams.Value;
                            break;
                        case 'B':
                            break;
                        case 'C':
                            break;
                        case 'U':
                            break;
                    }
                    _cols.Add(col);
                }
            }

            if (_cols.Count > 0)
            {
                DataClientQueue.BeginUpdate();
                try
                {
                    // Remembers the product chosen for this class, which RetrieveCDIDSelection
                    // reads on a later run.
                    Command command = new Command { CommandType = CommandType.SaveCustomProperty, Critical = true };
                    command.SetParamByName("userGuid", User.Current.ID.ToString());
                    command.SetParamByName("name", "bbClassToCDID=" + _exportClass.ID);
                    command.SetParamByName("value", ((ProductActivation)cbCourse.SelectedItem).CDId.ToString());
                    DataClientQueue.Add(command);

                    command = new Command { CommandType = CommandType.SaveCustomProperty, Critical = true };
                    command.SetParamByName("userGuid", User.Current.ID.ToString());
                    command.SetParamByName("name", "bbPoints");
                    // Point values are stored in the order labs, exams, videos, text, for example
                    // "10,20,5,5". UserValuesCallback splits them back in the same order.
                    command.SetParamByName("value", string.Format("{0},{1},{2},{3}", nuLabs.Value, nuExams.Value, nuVideos.Value, nuText.Value));
                    DataClientQueue.Add(command);               
                }
                finally
                {
                    DataClientQueue.EndUpdate();
                }

                // The progress bar and status are cleared, and the cancel event is reset, before
                // the worker starts, so nothing from an earlier run shows or stops the new one.
                SetActivePage(gProgress);
                pb.ProgressPercent = 0;
                tbProgressStatus.Text = String.Empty;
                _cancelEvent.Reset();

                var a = new ThreadStart(DoCreateGradeBookColumnsAndScores);
                a.BeginInvoke(CreateColumnsAndScorescompleted, a);
            }
            else
                MessageBox.Show("You have not selected any course items to export to your Blackboard gradebook.",
                                "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Passes a copy of the checked students, the cancel event and ExportStatusUpdate as the
        /// progress callback. The result is kept for the completion callback.
        /// </summary>
        private void DoCreateGradeBookColumnsAndScores()
        {
            _exportSuccess = _bb.CreateGradebookColumnsAndScores(_cdid, _exportClass.BbCourseId, _cols,
                                                                 new List<User>(_scoreStudents.Values), _cancelEvent,
                                                                 ExportStatusUpdate);
        }

        /// <summary>
        /// Called from the export worker, so the bar and status text are updated through the
        /// dispatcher.
        /// </summary>
        private void ExportStatusUpdate(int progress, string statusText)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                                              {
                                                                  pb.ProgressPercent = progress;
                                                                  tbProgressStatus.Text = statusText;
                                                              }));
        }

        /// <summary>
        /// Queues the result box and closes the dialog with a true result whether or not the export
        /// succeeded. Exceptions from EndInvoke are discarded, and _exportSuccess alone decides
        /// which message is shown.
        /// </summary>
        private void CreateColumnsAndScorescompleted(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                                                      {
                                                                          if (_exportSuccess)
                                                                              MessageBox.Show(
                                                                                  "LabSim successfully exported your selected information to the Blackboard gradebook.",
                                                                                  "LabSim", MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Asterisk);
                                                                          else
                                                                              MessageBox.Show(
                                                                                  "LabSim was unable to complete the export to Blackboard gradebook.\r\n\r\nSome information may have been successfully transferred, but the export was incomplete.",
                                                                                  "LabSim",
                                                                                  MessageBoxButtons.OK,
                                                                                  MessageBoxIcon.Error);
                                                                          DialogResult = true;
                                                                      }));
                    ((ThreadStart)ar.AsyncState).EndInvoke(ar);
                }
                catch
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Requests the saved point values when the window loads. UserValuesCallback fills the four
        /// boxes if a value exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var command = new Command { CommandType = CommandType.FindCustomProperty };
            command.SetParamByName("userGuid", User.Current.ID.ToString());
            command.SetParamByName("name", "bbPoints");
            DataClientQueue.Add(command, UserValuesCallback);
            command.SetParamByName("value", string.Format("{0},{1},{2},{3}", nuLabs.Value, nuExams.Value, nuVideos.Value, nuText.Value));
        }

        /// <summary>
        /// Reads four comma-separated integers in the order that bFinish_Click writes them. A value
        /// with fewer parts, or one that is not numeric, throws inside the dispatcher lambda.
        /// </summary>
        private void UserValuesCallback(Command command)
        {
            if (command.Status == CommandStatus.Complete && command.Objects.Length > 0)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    string vals = command.Objects[0].GetProperty("AValue");
                    string[] arr = vals.Split(new char[] { ',' });
                    nuLabs.Value = Convert.ToInt32(arr[0]);
                    nuExams.Value = Convert.ToInt32(arr[1]);
                    nuVideos.Value = Convert.ToInt32(arr[2]);
                    nuText.Value = Convert.ToInt32(arr[3]);
                }));
            }
        }

        /// <summary>
        /// Reloads both student lists and the saved product choice. The checks come back from
        /// _scoreStudents.
        /// </summary>
        private void bBackToStudents_Click(object sender, RoutedEventArgs e)
        {
            SetActivePage(gStudents);
            PopulateStudentsPage();
        }

        /// <summary>
        /// Only switches pages. The class panels and their course choices are left as they were.
        /// </summary>
        private void bBackToClasses_Click(object sender, RoutedEventArgs e)
        {
            SetActivePage(gClass);
        }
    }
}
