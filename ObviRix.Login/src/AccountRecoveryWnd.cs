/*
 * Runs a multi-step account recovery dialog on the UI thread, with every server call made on a
 * background delegate and its result sent back through the Dispatcher. The user enters an email
 * address, and the matching accounts are fetched and kept by name. The user can then ask for a
 * temporary password email. If they choose not to, or the send fails, the flow moves on to
 * security questions: the global question list is loaded, an account is picked (automatically when
 * there is only one), that account's three question ids are fetched, and the hashed answers are
 * sent for authentication. A successful authentication closes the dialog and hands the user to the
 * login completion routine.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GlobalCommon;
using GlobalCommon.Text;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using Forms = System.Windows.Forms;

namespace ObviRix
{
    public partial class AccountRecoveryWnd : Window
    {
        /// <summary>
        /// Owner login control, passed through to the recovery-login completion once authentication
        /// succeeds.
        /// </summary>
        internal readonly LoginCtrl LoginControl;
        /// <summary>
        /// Captured once when Next is pressed, then reused by the temporary password request, so
        /// later edits to the text box have no effect until Next is pressed again.
        /// </summary>
        internal string EmailAddress;
        /// <summary>
        /// Written on the UI thread and read by the worker in RequestAccountQuestions and
        /// Authenticate. Guid.Empty means the placeholder combo entry is selected, and no question
        /// request is made for it.
        /// </summary>
        internal Guid SelectedAccountId;
        /// <summary>
        /// The three answer hashes are stored in fields because Authenticate runs on a worker
        /// thread and reads them there instead of reading the text boxes.
        /// </summary>
        internal string AnswerHash1;
        internal string AnswerHash2;
        internal string AnswerHash3;
        /// <summary>
        /// Account ids keyed by display name. Being a SortedList, the combo box lists names in
        /// sorted order, and Keys[0] is valid when exactly one account exists.
        /// </summary>
        internal readonly SortedList<string, Guid> AccountIdsByName = new SortedList<string, Guid>();
        /// <summary>
        /// Maps a question id to its text. It is filled from the global list and later indexed with
        /// the ids returned for the selected account.
        /// </summary>
        internal readonly Dictionary<int, string> QuestionsById = new Dictionary<int, string>();

        public AccountRecoveryWnd(LoginCtrl loginCtrl)
        {
            try
            {
                InitializeComponent();
                WindowUtils.FixBorderlessWindow(this, 28, false, null, null, LogoImage);
                LoginControl = loginCtrl;
                // Only the email entry panel starts visible. Every other step is revealed by the
                // handlers below as the flow advances.
                EmailEntryPanel.Visibility = Visibility.Visible;
                ConfirmationPanel.Visibility = Visibility.Collapsed;
                SecurityQuestionsPanel.Visibility = Visibility.Collapsed;
                AccountSelectionPanel.Visibility = Visibility.Collapsed;
                LoadingText.Visibility = Visibility.Collapsed;
                FailureText.Visibility = Visibility.Collapsed;
                AnswersPanel.Visibility = Visibility.Collapsed;
                EmailTextBox.Focus();
            }
            catch (Exception ex)
            {
                // The exception is shown and then rethrown, so the caller still sees the
                // construction failure.
                MessageBox.Show(ex.ToString());
                throw;
            }
        }

        private void bNext_Click(object sender, RoutedEventArgs e)
        {
            if (EmailTextBox.Text.Trim().Length == 0)
            {
                Forms.MessageBox.Show(ResourceStrings.GetString(34), ResourceStrings.GetString(6), Forms.MessageBoxButtons.OK);
            }
            else
            {
                // Next stays disabled while the lookup runs. ShowError is what turns it back on
                // after any failure.
                NextButton.IsEnabled = false;
                EmailAddress = EmailTextBox.Text.Trim();
                ThreadStart lookup = new ThreadStart(LookupAccounts);
                // The delegate itself is passed as AsyncState so the callback can call EndInvoke
                // on the same instance and surface exceptions thrown by the worker.
                lookup.BeginInvoke(new AsyncCallback(LookupCompleted), lookup);
            }
        }

        /// <summary>
        /// Runs on the worker's callback thread. It only logs, and does not re-enable Next or
        /// report to the user.
        /// </summary>
        private static void LookupCompleted(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                try
                {
                    ((ThreadStart)result.AsyncState).EndInvoke(result);
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(35) + ex);
                }
            }
        }

        private void LookupAccounts()
        {
            // Clears the cached reachability check so the accessibility test below queries the
            // server again instead of reusing an earlier result.
            OrbisServer.Current.ClearLastServerAccessCheck();
            Logger.Log(ResourceStrings.GetString(36));
            bool accessible = OrbisServer.Current.OrbisServerIsAccessible;
            if (accessible)
            {
                Logger.Log(ResourceStrings.GetString(37));
                try
                {
                    string[] accounts = OrbisServer.Current.PortalService.LookupUsersByEmail(OrbisServer.Current.ServiceId, EmailAddress);
                    // The result is handed to the UI thread because ShowAccounts changes panel
                    // visibility.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ShowAccounts(accounts)));
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(38) + ex);
                    ShowError(ResourceStrings.GetString(39) + ex.Message);
                }
            }
            else
            {
                Logger.Log(ResourceStrings.GetString(40));
                ShowError(ResourceStrings.GetString(41));
            }
        }

        private void ShowAccounts(string[] accounts)
        {
            // An empty result shows an error and leaves the email panel in place, so the user can
            // correct the address.
            if (accounts.Length == 0)
            {
                ShowError(ResourceStrings.GetString(42));
            }
            else
            {
                AccountIdsByName.Clear();
                foreach (string account in accounts)
                {
                    // Each entry is expected as "id|name". For example "<guid>|Main" stores key
                    // "Main" with that guid. An entry with no '|' gives separator -1, so
                    // Substring(0, -1) throws. A repeated name overwrites the earlier id through
                    // the indexer.
                    int separator = account.IndexOf('|');
                    AccountIdsByName[account.Substring(separator + 1)] = new Guid(account.Substring(0, separator));
                }
                EmailEntryPanel.Visibility = Visibility.Collapsed;
                ConfirmationPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Can be called from any thread, because it queues itself on the Dispatcher. It re-enables
        /// Next, which also applies after errors raised by later steps.
        /// </summary>
        private void ShowError(string message)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Forms.MessageBox.Show(message, ResourceStrings.GetString(6), Forms.MessageBoxButtons.OK);
                NextButton.IsEnabled = true;
            }));
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void bSend_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons stay disabled during the send. Only ShowError re-enables Next, and Send
            // is never re-enabled here.
            SendButton.IsEnabled = false;
            NextButton.IsEnabled = false;
            ThreadStart send = new ThreadStart(SendTempPasswordEmail);
            send.BeginInvoke(new AsyncCallback(SendEmailCompleted), send);
        }

        /// <summary>
        /// Reached only when SendTempPasswordEmail throws outside its own try, since service errors
        /// inside it are already caught and reported.
        /// </summary>
        private void SendEmailCompleted(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                try
                {
                    ((ThreadStart)result.AsyncState).EndInvoke(result);
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(38) + ex);
                    ShowError(ResourceStrings.GetString(39) + ex.Message);
                }
            }
        }

        private void SendTempPasswordEmail()
        {
            OrbisServer.Current.ClearLastServerAccessCheck();
            Logger.Log(ResourceStrings.GetString(43));
            bool accessible = OrbisServer.Current.OrbisServerIsAccessible;
            if (accessible)
            {
                Logger.Log(ResourceStrings.GetString(44));
                try
                {
                    bool sent = OrbisServer.Current.PortalService.SendTempPasswordEmail(OrbisServer.Current.ServiceId, EmailAddress);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ShowEmailResult(sent)));
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(45) + ex);
                    ShowError(ResourceStrings.GetString(39) + ex.Message);
                }
            }
            else
            {
                Logger.Log(ResourceStrings.GetString(46));
                ShowError(ResourceStrings.GetString(41));
            }
        }

        /// <summary>
        /// Already running on the UI thread, this queues one more dispatcher item that chooses
        /// between the sent and failed views.
        /// </summary>
        private void ShowEmailResult(bool sent)
        {
            if (sent)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(ShowEmailSent));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(ShowEmailFailed));
            }
        }

        private void ShowEmailSent()
        {
            // After a successful send, Send and the first "not received" button give way to the
            // "received" and alternate "not received" buttons.
            ConfirmationText.Text = ResourceStrings.GetString(63);
            SendButton.Visibility = Visibility.Collapsed;
            NoReceivedButton.Visibility = Visibility.Collapsed;
            ReceivedButton.Visibility = Visibility.Visible;
            NoReceivedAltButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A failed send is not fatal: it reports the error and goes straight to the security
        /// question path, the same as pressing "not received".
        /// </summary>
        private void ShowEmailFailed()
        {
            // ShowError only queues the message box, so the question load below starts before the
            // user dismisses it.
            ShowError(ResourceStrings.GetString(64));
            ConfirmationPanel.Visibility = Visibility.Collapsed;
            ThreadStart load = new ThreadStart(LoadSecurityQuestions);
            load.BeginInvoke(new AsyncCallback(LoadQuestionsCompleted), load);
        }

        private void bReceived_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, since it is shown as a dialog.
            DialogResult = true;
        }

        private void bNoReceived_Click(object sender, RoutedEventArgs e)
        {
            ConfirmationPanel.Visibility = Visibility.Collapsed;
            ThreadStart load = new ThreadStart(LoadSecurityQuestions);
            load.BeginInvoke(new AsyncCallback(LoadQuestionsCompleted), load);
        }

        /// <summary>
        /// On failure the confirmation panel is shown again so the user can retry or cancel. The
        /// panel was hidden before the load started.
        /// </summary>
        private void LoadQuestionsCompleted(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                try
                {
                    ((ThreadStart)result.AsyncState).EndInvoke(result);
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(47) + ex);
                    ShowError(ResourceStrings.GetString(41));
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ConfirmationPanel.Visibility = Visibility.Visible));
                }
            }
        }

        private void LoadSecurityQuestions()
        {
            OrbisServer.Current.ClearLastServerAccessCheck();
            Logger.Log(ResourceStrings.GetString(48));
            bool accessible = OrbisServer.Current.OrbisServerIsAccessible;
            if (accessible)
            {
                Logger.Log(ResourceStrings.GetString(49));
                try
                {
                    PortalServiceV3Client portalService = OrbisServer.Current.PortalService;
                    Guid serviceId = OrbisServer.Current.ServiceId;
                    Command command = new Command();
                    // The list request carries no account id. It returns every question as
                    // parameters named by numeric id.
                    command.CommandType = CommandType.GetSecurityQuestionList;
                    Command response = portalService.PerformCommand(serviceId, command);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ApplyQuestionList(response)));
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(47) + ex);
                    ShowError(ResourceStrings.GetString(39) + ex.Message);
                    // Each failure branch restores the confirmation panel, because the caller hid
                    // it before starting the load.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ConfirmationPanel.Visibility = Visibility.Visible));
                }
            }
            else
            {
                Logger.Log(ResourceStrings.GetString(50));
                ShowError(ResourceStrings.GetString(41));
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ConfirmationPanel.Visibility = Visibility.Visible));
            }
        }

        private void ApplyQuestionList(Command response)
        {
            // If the status is not Success, QuestionsById keeps whatever it held before, possibly
            // nothing. ShowQuestions then fails its lookups and shows the failure text.
            if (response.Status == CommandStatus.Success)
            {
                QuestionsById.Clear();
                foreach (CommandParameter parameter in response.Parameters)
                {
                    // A parameter name that is not numeric makes Convert.ToInt32 throw here on the
                    // dispatcher.
                    QuestionsById[Convert.ToInt32(parameter.Name)] = parameter.Value;
                }
            }
            SecurityQuestionsPanel.Visibility = Visibility.Visible;
            // With one account there is nothing to choose, so it is selected directly and its
            // questions are requested without showing the combo box.
            if (AccountIdsByName.Count == 1)
            {
                SelectedAccountId = AccountIdsByName[AccountIdsByName.Keys[0]];
                AccountSelectionPanel.Visibility = Visibility.Collapsed;
                LoadAccountQuestions();
            }
            else
            {
                AccountComboBox.Items.Clear();
                // The first entry is a placeholder carrying Guid.Empty. Selecting it, which the
                // SelectedIndex assignment below does, only hides the answer and status texts.
                AccountComboBox.Items.Add(new NameValue(ResourceStrings.GetString(51), Guid.Empty.ToString()));
                foreach (string name in AccountIdsByName.Keys)
                {
                    AccountComboBox.Items.Add(new NameValue(name, AccountIdsByName[name].ToString()));
                }
                AccountComboBox.SelectedIndex = 0;
                AccountSelectionPanel.Visibility = Visibility.Visible;
                LoadingText.Visibility = Visibility.Collapsed;
                FailureText.Visibility = Visibility.Collapsed;
                AnswersPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Items.Clear in ApplyQuestionList raises this handler with no selection, and the null
        /// check skips that case.
        /// </summary>
        private void cbAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AccountComboBox.SelectedItem != null)
            {
                SelectedAccountId = new Guid(((NameValue)AccountComboBox.SelectedItem).Value);
                LoadAccountQuestions();
            }
        }

        private void LoadAccountQuestions()
        {
            AnswersPanel.Visibility = Visibility.Collapsed;
            FailureText.Visibility = Visibility.Collapsed;
            // Nothing is requested for the placeholder. The answers panel and failure text are
            // already hidden, so the user sees only the combo box.
            if (SelectedAccountId != Guid.Empty)
            {
                LoadingText.Visibility = Visibility.Visible;
                ConfirmationPanel.Visibility = Visibility.Collapsed;
                ThreadStart request = new ThreadStart(RequestAccountQuestions);
                request.BeginInvoke(new AsyncCallback(AccountQuestionsCompleted), request);
            }
        }

        /// <summary>
        /// Unlike the other callbacks, this one calls EndInvoke without checking IsCompleted.
        /// </summary>
        private void AccountQuestionsCompleted(IAsyncResult result)
        {
            try
            {
                ((ThreadStart)result.AsyncState).EndInvoke(result);
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(52) + ex);
                ShowError(ResourceStrings.GetString(39) + ex.Message);
            }
        }

        private void RequestAccountQuestions()
        {
            OrbisServer.Current.ClearLastServerAccessCheck();
            Logger.Log(ResourceStrings.GetString(53));
            bool accessible = OrbisServer.Current.OrbisServerIsAccessible;
            if (accessible)
            {
                Logger.Log(ResourceStrings.GetString(54));
                try
                {
                    Command command = new Command();
                    command.CommandType = CommandType.GetAccountSecurityQuestions;
                    // The selected id is sent and echoed back by the server, and
                    // ApplyAccountQuestions uses it to match the response to the current
                    // selection.
                    command.SetParamByName(ResourceStrings.GetString(4), SelectedAccountId.ToString());
                    Command response = OrbisServer.Current.PortalService.PerformCommand(OrbisServer.Current.ServiceId, command);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ApplyAccountQuestions(response)));
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(52) + ex);
                    ShowLoadFailure();
                }
            }
            else
            {
                Logger.Log(ResourceStrings.GetString(55));
                ShowLoadFailure();
            }
        }

        private void ApplyAccountQuestions(Command response)
        {
            // If the user picks another account while a request is in flight, the older response
            // carries a different id and is dropped. Any other status also leaves the loading text
            // showing.
            if (response.Status == CommandStatus.Success && new Guid(response.GetParamByName(ResourceStrings.GetString(4))) == SelectedAccountId)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ShowQuestions(response)));
            }
            else if ((response.Status == CommandStatus.Failure || response.Status == CommandStatus.Error) && new Guid(response.GetParamByName(ResourceStrings.GetString(4))) == SelectedAccountId)
            {
                ShowLoadFailure();
            }
        }

        private void ShowQuestions(Command response)
        {
            LoadingText.Visibility = Visibility.Collapsed;
            try
            {
                // The three parameters hold question ids, which are turned into text through
                // QuestionsById. A missing parameter, a non-numeric value or an unknown id lands
                // in the catch and shows the failure text.
                QuestionText1.Text = QuestionsById[Convert.ToInt32(response.GetParamByName(ResourceStrings.GetString(0)))];
                QuestionText2.Text = QuestionsById[Convert.ToInt32(response.GetParamByName(ResourceStrings.GetString(1)))];
                QuestionText3.Text = QuestionsById[Convert.ToInt32(response.GetParamByName(ResourceStrings.GetString(2)))];
                // The answer boxes are cleared so answers typed for a previously selected account
                // are not sent for this one.
                AnswerTextBox1.Text = string.Empty;
                AnswerTextBox2.Text = string.Empty;
                AnswerTextBox3.Text = string.Empty;
                AnswersPanel.Visibility = Visibility.Visible;
            }
            catch
            {
                FailureText.Visibility = Visibility.Visible;
            }
        }

        private void ShowLoadFailure()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                LoadingText.Visibility = Visibility.Collapsed;
                FailureText.Visibility = Visibility.Visible;
            }));
        }

        private void bQLogin_Click(object sender, RoutedEventArgs e)
        {
            // All three answers are required. Focus returns to the first box whatever box was
            // empty.
            if (AnswerTextBox1.Text.Trim().Length == 0 || AnswerTextBox2.Text.Trim().Length == 0 || AnswerTextBox3.Text.Trim().Length == 0)
            {
                Forms.MessageBox.Show(ResourceStrings.GetString(56), ResourceStrings.GetString(6), Forms.MessageBoxButtons.OK);
                AnswerTextBox1.Focus();
                return;
            }
            Logger.Log(ResourceStrings.GetString(57));
            try
            {
                Logger.Log(ResourceStrings.GetString(58));
                try
                {
                    Popups.Reset();
                    // Each answer is lowercased and trimmed before hashing, so " Blue " and "blue"
                    // give the same hash. The server must hash its stored answers the same way.
                    AnswerHash1 = StringUtils.GeneratePasswordHashString(AnswerTextBox1.Text.ToLower().Trim());
                    AnswerHash2 = StringUtils.GeneratePasswordHashString(AnswerTextBox2.Text.ToLower().Trim());
                    AnswerHash3 = StringUtils.GeneratePasswordHashString(AnswerTextBox3.Text.ToLower().Trim());
                    ThreadStart authenticate = new ThreadStart(Authenticate);
                    // Authentication runs off the UI thread. Its result comes back through
                    // ApplyAuthResult, and errors come back through AuthenticateCompleted.
                    authenticate.BeginInvoke(new AsyncCallback(AuthenticateCompleted), authenticate);
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(59) + ex);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(60) + ex);
            }
        }

        private void AuthenticateCompleted(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                try
                {
                    ((ThreadStart)result.AsyncState).EndInvoke(result);
                }
                catch
                {
                    // Any exception from the authentication call lands here, and the message box
                    // is shown from the callback thread rather than through the Dispatcher.
                    Forms.MessageBox.Show(ResourceStrings.GetString(61), ResourceStrings.GetString(6), Forms.MessageBoxButtons.OK);
                }
            }
        }

        private void Authenticate()
        {
            // Uses the account id and hashes stored on the UI thread before this worker started.
            AuthenticationResultV3 authResult = OrbisServer.Current.PortalService.AuthenticateWithSecurityQuestions(OrbisServer.Current.ServiceId, SelectedAccountId, AnswerHash1, AnswerHash2, AnswerHash3);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => ApplyAuthResult(authResult)));
        }

        private void ApplyAuthResult(AuthenticationResultV3 authResult)
        {
            Logger.Log(ResourceStrings.GetString(30));
            // Checks run in order: no user returned, then not authenticated, then account
            // disabled. Only when none apply does login go ahead.
            if (authResult.User == null)
            {
                Forms.MessageBox.Show(ResourceStrings.GetString(31), ResourceStrings.GetString(6), Forms.MessageBoxButtons.OK);
            }
            else
            {
                // The user is converted before the checks, but it is used only in the success
                // branch.
                DalviLin.Data.User user = PortalObjectConverter.ToUser(authResult.User, null);
                if (!authResult.Authenticated)
                {
                    Forms.MessageBox.Show(ResourceStrings.GetString(32), ResourceStrings.GetString(6), Forms.MessageBoxButtons.OK);
                }
                else if (authResult.AccountDisabled)
                {
                    Forms.MessageBox.Show(ResourceStrings.GetString(33), ResourceStrings.GetString(6), Forms.MessageBoxButtons.OK);
                }
                else
                {
                    // DialogResult is set before login completes, so the dialog closes as recovery
                    // login carries on with the remaining grace logins.
                    DialogResult = true;
                    PerformLoginActivity.CompleteAccountRecoveryLogin(LoginControl, user, true, true, false, authResult.GraceLoginsRemaining);
                }
            }
        }
    }
}
