/*
 * A WPF control that shows and edits the machine ID size setting for the User in its DataContext,
 * and lists that user's machine IDs. Refresh queues a GetMicroDocConfig command on
 * DataClientQueue, and OnGetConfigComplete fills the text box and builds XAML markup for the
 * viewer from the reply. Save and Include also queue commands; their callbacks use the Dispatcher
 * because they change controls. The text box and save button stay disabled from the time a request
 * is queued until a completed reply turns them back on.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml;

using Allador.Util;

using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;

using MessageBox = System.Windows.Forms.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for MachineIdCtl.xaml
    /// </summary>
    public partial class MachineIdCtl : UserControl, IDataControl
    {
        public MachineIdCtl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any change of DataContext reloads the view, so it always reflects the current User.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            User user = DataContext as User;
            if (user != null)
            {
                int size;
                // Input that is not an integer, or is below 3 (such as "abc" or "2"), shows the
                // message box and queues nothing.
                if (Int32.TryParse(machineIdSizeTextBox.Text, out size) && size >= 3)
                {
                    Command command = new Command();
                    command.CommandType = CommandType.UpdateMicroDocConfig;
                    command.Priority = CommandPriority.High;
                    command.Critical = true;
                    command.SetParamByName("UserId", user.ID.ToString());
                    command.SetParamByName("MachineIdSize", size.ToString());
                    // OnSaveComplete is the callback that runs when the command finishes.
                    DataClientQueue.Add(command, OnSaveComplete);

                    // These stay disabled until OnSaveComplete sees a completed command, which
                    // stops the same value being sent twice.
                    machineIdSizeTextBox.IsEnabled = false;
                    saveButton.IsEnabled = false;
                }
                else
                    MessageBox.Show("Machine ID Size must be a number >= 3.",
                        "Allador Message",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void OnSaveComplete(Command command)
        {
            // Nothing happens unless the status is Complete; the control changes are sent to the
            // UI thread through the Dispatcher.
            if (command.Status == CommandStatus.Complete)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                    machineIdSizeTextBox.IsEnabled = true;
                    saveButton.IsEnabled = true;

                    MessageBox.Show("Your Machine ID Size settings have been SAVED.",
                        "Allador Message",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }));
        }

        public void Refresh()
        {
            // Clear the screen (that wipes out all the ID and keys data).
            machineIdSizeTextBox.Text = string.Empty;
            // Clearing and disabling first means the previous user's data is not shown while the
            // new request is pending.
            machineIdSizeTextBox.IsEnabled = false;
            saveButton.IsEnabled = false;
            machineIdsViewer.Content = null;

            // Refresh all the dynamic content
            User user = DataContext as User;
            if (user != null)
            {
                Command command = new Command();
                command.CommandType = CommandType.GetMicroDocConfig;
                command.Priority = CommandPriority.High;
                command.SetParamByName("UserId", user.ID.ToString());
                // The reply is handled in OnGetConfigComplete.
                DataClientQueue.Add(command, OnGetConfigComplete);
            }
        }

        private void OnGetConfigComplete(Command command)
        {
            if (command.Status == CommandStatus.Complete)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                    User user = DataContext as User;
                    // The UserId check throws away a reply meant for a user who is no longer the
                    // DataContext, for example after the selection changed before the reply
                    // arrived.
                    if (user != null && user.ID.ToString() == command.GetParamByName("UserId"))
                    {
                        // Find the command parameters
                        machineIdSizeTextBox.Text = command.GetParamByName("MachineIdSize");
                        machineIdSizeTextBox.IsEnabled = true;
                        saveButton.IsEnabled = true;

                        StringBuilder xaml = new StringBuilder();
                        int index = 0;
                        // Reads MachineId0, MachineId1 and so on until one is missing. With two
                        // IDs the loop runs twice, and index + 1 gives the labels 1 and 2.
                        for (string machineId = command.GetParamByName("MachineId" + index); machineId != null; machineId = command.GetParamByName("MachineId" + ++index))
                        {
                            xaml.Append(string.Format(T.U(384), index + 1));

                            // Each machine ID holds ';'-separated name=value pairs. "a=1;b" gives
                            // ("a","1") and ("b",""), and "a=1=2" keeps only "1".
                            // SecurityElement.Escape stops characters such as '<' or '&' from
                            // breaking the generated markup.
                            foreach (string pair in machineId.Split(';'))
                            {
                                string[] parts = pair.Split('=');
                                xaml.Append(string.Format(T.U(385), SecurityElement.Escape(parts[0]), parts.Length > 1 ? SecurityElement.Escape(parts[1]) : string.Empty));
                            }

                            xaml.Append(T.U(387));
                        }

                        // The buffer is empty only when no MachineId0 parameter was returned.
                        if (xaml.Length == 0)
                            xaml.Append("<Border BorderThickness='1' BorderBrush='Transparent'><TextBlock Text='There are no MicroDocs in the repository at this time.' FontStyle='Italic' FontWeight='Bold' /></Border>");

                        // The fragment is wrapped between the strings from T.U(389) and T.U(108),
                        // then parsed into live content by XamlReader.Load.
                        string content = string.Concat(T.U(389), xaml, T.U(108));
                        StringReader stringReader = new StringReader(content);
                        XmlTextReader xmlReader = new XmlTextReader(stringReader);
                        // With DtdProcessing set to Prohibit, content that contains a DOCTYPE
                        // makes the reader throw instead of processing it.
                        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                        machineIdsViewer.Content = XamlReader.Load(xmlReader);
                    }
                }));
        }

        public void Refresh(object scrollIntoViewItem)
        {
            // The item passed in is ignored; this only reloads the view.
            Refresh();
        }

        // Include.
        private void IncludeButton_Click(object sender, RoutedEventArgs e)
        {
            User user = DataContext as User;
            // The && short-circuits, so no dialog appears when the DataContext is not a User.
            if (user != null && MessageBox.Show("Do you want to INCLUDE Site Info into your MicroDocs?", "Allador Message",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Command command = new Command();
                command.CommandType = CommandType.Include;
                command.Priority = CommandPriority.High;
                command.Critical = true;
                command.SetParamByName("UserId", user.ID.ToString());
                DataClientQueue.Add(command, OnIncludeComplete);
            }
        }

        // Include Complete
        private void OnIncludeComplete(Command command)
        {
            if (command.Status == CommandStatus.Complete)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(Refresh));
        }

        // Refresh
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // A manual reload that goes through the same path as a DataContext change.
            Refresh();
        }
    }
}
