/*
 * Lets the user pick one of the supplied accounts and imports that account's score records from a
 * native library on a background thread. ImportButton_Click stores the choice in checkedAccount
 * and runs ImportScores asynchronously. ImportScores reads an XML string from the native side,
 * replays each child element through a method found by reflection, and posts progress updates to
 * the UI thread. When the call ends, ImportCompleted posts a success or failure message, and
 * either message closes the window. Cancel closes the window and may first write a skip flag for
 * the current user.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Xml;
using System.Threading;
using DalviLin.Runtime;

namespace DalviLin.Data
{
    /// <summary>
    /// ImportScoresWnd.xaml クラス
    /// </summary>
    public partial class ImportScoresWnd : Window
    {
        /// <summary>
        /// PrepareScores must be called first, because its return value is used as the byte size of
        /// the buffer that GetScores then fills.
        /// </summary>
        [DllImport("ScoreImport.dll")]
        private static extern int PrepareScores(string acc);
        [DllImport("ScoreImport.dll")]
        private static extern void GetScores(IntPtr xml);

        public ImportScoresWnd(string[] accounts)
        {
            InitializeComponent();

            // The window helper is looked up by assembly-qualified name at run time and invoked as
            // a public static method.
            Type styleType = Type.GetType("DalviLin.Controls.WindowUtils, DalviLin.Controls");
            System.Reflection.MethodInfo apply = styleType.GetMethod("FixBorderlessWindow",
                                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            apply.Invoke(null, new object[] { this, 26, false, null, null, this.iconImage });

            foreach (string i in accounts)
            {
                this.accountComboBox.Items.Add(i);
            }

            // Preselects the first account, and the SelectionChanged handler then sets the import
            // button's enabled state from that selection.
            this.accountComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Written on the UI thread before the worker starts, then read by ImportScores on the
        /// worker thread for the native call and the final database update.
        /// </summary>
        private string checkedAccount;

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            this.checkedAccount = (string)this.accountComboBox.SelectedItem;

            // Every control that could start a second import or cancel stays disabled, so after
            // this point only the completion handlers close the window.
            this.importButton.IsEnabled = false;
            this.cancelButton.IsEnabled = false;
            this.accountComboBox.IsEnabled = false;
            this.skipCheckBox.Visibility = Visibility.Collapsed;
            this.progressText.Visibility = Visibility.Visible;
            this.progressBar.Visibility = Visibility.Visible;

            ThreadStart t = new ThreadStart(this.ImportScores);
            // The delegate is passed as its own async state so ImportCompleted can call EndInvoke
            // on it.
            t.BeginInvoke(new AsyncCallback(this.ImportCompleted), t);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so the skip flag is written only for an explicit true.
            if (this.skipCheckBox.IsChecked.HasValue && this.skipCheckBox.IsChecked.Value)
            {
                LocalDB.Current.ExecuteNonQuery(string.Format("UPDATE users SET MAI_IMPORT_SKIP='1' WHERE ID='{0}'", User.Current.ID));
            }

            this.Close();
        }

        private void AccountComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.importButton.IsEnabled = this.accountComboBox.SelectedItem != null;
        }

        private void ImportCompleted(IAsyncResult result)
        {
            if (result.IsCompleted == true)
            {
                // EndInvoke releases the async call. A failed load shows its own message in
                // place of the completion message.
                try
                {
                    ((ThreadStart)result.AsyncState).EndInvoke(result);
                }
                catch
                {
                    // This callback runs on the worker thread, so the message methods are
                    // marshalled to the UI thread through the Dispatcher.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(this.ShowFailedMessage));
                    return;
                }

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(this.ShowCompletedMessage));
            }
        }

        private void ShowCompletedMessage()
        {
            // The window is closed before the message box appears.
            this.Close();
            System.Windows.Forms.MessageBox.Show("スコアの読み込みが完了しました。", "挨拶",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        private void ShowFailedMessage()
        {
            this.Close();
            System.Windows.Forms.MessageBox.Show("スコアの読み込みに失敗しました。", "挨拶",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        private void ImportScores()
        {
            XmlDocument result = new XmlDocument();
            int length;
            IntPtr buffer;
            string data;

            try
            {
                length = PrepareScores(this.checkedAccount);

                // The unmanaged buffer is freed as soon as the ANSI string is copied out, which is
                // before the XML is parsed.
                buffer = Marshal.AllocHGlobal(length);
                GetScores(buffer);
                data = Marshal.PtrToStringAnsi(buffer);
                Marshal.FreeHGlobal(buffer);

                result.LoadXml(data);
            }
            catch
            {
                // The account is not stored when loading fails, so the import is offered again
                // for it, and ImportCompleted shows the failure.
                throw;
            }

            // EndUpdate still runs if a record fails, because the inner catch swallows the error.
            DataClientQueue.BeginUpdate();

            try
            {
                ThreadStart dispatch = null;

                Type type = Type.GetType("DalviLin.Data.MusicPlayer");

                // The overload is chosen by its exact six parameter types.
                System.Reflection.MethodInfo method = type.GetMethod("InternalLogReceived",
                                    new Type[] { typeof(XmlNode), typeof(float), typeof(float), typeof(uint), typeof(string), typeof(DateTime) });

                // With 4 child elements the progress bar reaches 25, 50, 75 and 100.
                float amount = result.DocumentElement.ChildNodes.Count;
                float current = 0;

                foreach (XmlNode node in result.DocumentElement.ChildNodes)
                {
                    // The record's MUSIC_ID is stored under "DecideCurrent" before each replay
                    // call.
                    RuntimeData.SetData("DecideCurrent", node.Attributes["MUSIC_ID"].Value);
                    // FVOL is scaled down by 100, so "85" becomes 0.85.
                    float fvol = Convert.ToSingle(node.Attributes["FVOL"].Value) / 100;
                    // PLAYED holds six colon-separated integers: year, month, day, hour, minute
                    // and second.
                    string[] t = node.Attributes["PLAYED"].Value.Split(':');
                    DateTime dt = new DateTime(Convert.ToInt32(t[0]), Convert.ToInt32(t[1]),
                        Convert.ToInt32(t[2]), Convert.ToInt32(t[3]), Convert.ToInt32(t[4]), Convert.ToInt32(t[5]));

                    method.Invoke(null, new object[] { node, 1.0f, fvol, 0u, null, dt });

                    current++;

                    // One delegate is created and reused. It reads the captured current when the
                    // dispatcher runs it, so a queued update can show a later count than the one
                    // at posting time.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, dispatch ?? (dispatch = delegate()
                    {
                        this.SetProgress(current / amount * 100);
                    }));
                }

                // This is reached only when every record was replayed without an exception.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(this.CompleteProgress));
            }
            catch { /* Ignore */ }

            DataClientQueue.EndUpdate();

            // This runs even when record replay stopped early. Single quotes in the account name
            // are replaced with "~~" before it is stored for the current user.
            LocalDB.Current.ExecuteNonQuery(string.Format("UPDATE users SET MAI_IMPORT='{1}' WHERE ID='{0}'", User.Current.ID, this.checkedAccount.Replace("'", "~~")));
        }

        private void SetProgress(float value)
        {
            this.progressBar.Value = value;
        }

        private void CompleteProgress()
        {
            this.SetProgress(100f);
        }
    }
}
