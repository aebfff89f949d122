/*
 * Collects options for a batch of activation codes, sends them to the server as one
 * CreateActivationCode command, and writes the returned serials to a text file the user picks. The
 * constructor subscribes to the product list's load event and refreshes it. When loading finishes,
 * the product selector is built on the UI thread. The Generate click validates its inputs in a
 * fixed order, checks that the output path can be written, queues the command and disables the
 * control. The queue callback then writes and opens the file and re-enables the control. The
 * org-changed handler keeps the association radios and customer ID in step with the chosen
 * establishment.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;

using GlobalCommon;
using GlobalCommon.Text;

using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace ObviRix.ManagementConsole
{
    public partial class ActivationCodeGenerator : UserControl, IVisibilityTransition
    {
        /// <summary>
        /// Output path shared between the Generate click, which sets it, and the queue callback,
        /// which writes to it; the control stays disabled while a request is pending, so a second
        /// click cannot replace it mid-request.
        /// </summary>
        String
            reqCsvFileName_;

        public ActivationCodeGenerator()
        {
            InitializeComponent();
            // Subscribed before Refresh so the completion event cannot fire before a handler is
            // attached.
            Product.Products.RequestItemsCompleted += new
                EventHandler(this.ms_Title_ItemsRequested);
            Product.Products.Refresh();
        }

        public void MakeVisible()
        {
            (Resources["C_0001"] as Storyboard).Begin(this);
        }

        public void MakeInvisible()
        {
            (Resources["C_0002"] as Storyboard).Begin(this);
        }

        private void ms_Title_ItemsRequested(object sender, EventArgs e)
        {
            // The completion event is not tied to the UI thread, so building the control is posted
            // to the Dispatcher.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(this.My_PromptForInformation));
        }

        private void My_PromptForInformation()
        {
            // Each completed refresh replaces the selector, so earlier product selections are
            // lost.
            ms_Grp_Products.Child = ProductCollectionCtl.CreateCtl(null);
        }

        private void ms_Grp_Assoc_Org_Established_Click(object sender, RoutedEventArgs e)
        {
            // The found establishment is kept as the text box's DataContext; the org-changed
            // handler and the command builder both read it from there.
            ms_Txt_Assoc_Org_Established.DataContext = FindEstablishment.DoFindEstablishment();
        }

        private void ms_Grp_Assoc_Org_Remove_Click(object sender, RoutedEventArgs e)
        {
            // A null DataContext sends the org-changed handler down its reset path.
            ms_Txt_Assoc_Org_Established.DataContext = null;
        }

        private void ms_Grp_Gen_Click(object sender, RoutedEventArgs e)
        {
            // "!= true" treats the null (indeterminate) state, which the org-changed handler sets
            // on reset, as unselected.
            if ((ms_Rd_Assoc_Org_Car.IsChecked != true && ms_Rd_Assoc_Org_Code.IsChecked != true))
            {
                MessageBox.Show("You must select an option for system association", "Title_Error_Text",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }
            // A date is needed only when the time-limited option is chosen; the other restriction
            // options skip this check.
            if (ms_Rd_Activation_Limited_Time.IsChecked == true && !ms_Dme_Activation_Limited_Time_Val.Value.HasValue)
            {
                MessageBox.Show("You have not entered a valid activation date", "Title_Error_Text",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                ms_Dme_Activation_Limited_Time_Val.Focus();
                return;
            }

            // Builds a comma list of selected product IDs; with IDs 3 and 7 selected the loop
            // gives "3,7," and the Trim gives "3,7".
            String
                productIds = String.Empty;
            foreach (Product product in Product.Products)
            {
                if (ProductCollectionCtl.IsProductSelected((FrameworkElement)ms_Grp_Products.Child, product))
                    productIds += product.ID.ToString() + ",";
            }
            productIds = productIds.Trim(',');
            // Empty after trimming only when no product was selected.
            if (productIds.Length <= 0)
            {
                MessageBox.Show("You must select at least one product", "Title_Error_Text",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }
            // Stays 0 and is not sent unless the use-limited option is checked.
            int
                userLimit = 0;
            if (ms_Rd_Activation_Limited.IsChecked == true)
            {
                if (!Int32.TryParse(ms_Txt_Activation_Limited_Val.Text.Trim(), out userLimit) || userLimit < 1)
                {
                    MessageBox.Show("The User limit is invalid", "Title_Error_Text",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    ms_Txt_Activation_Limited_Val.Focus();
                    return;
                }
            }
            int
                serialCount;
            if (!Int32.TryParse(ms_Txt_Num_Created.Text.Trim(), out serialCount) || serialCount < 1)
            {
                MessageBox.Show("The Serial Count is invalid", "Title_Error_Text",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                ms_Txt_Num_Created.Focus();
                return;
            }
            // Multiple mode with a count below 2 is rejected even though a count of 1 passed the
            // check above.
            if (ms_Chk_Generate_Serials.IsChecked == true && serialCount < 2)
            {
                MessageBox.Show("You cannot have multiple serials and a Count fewer than 2", "Title_Error_Text",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                ms_Txt_Num_Created.Focus();
                return;
            }

            System.Windows.Forms.SaveFileDialog
                newDialog = new System.Windows.Forms.SaveFileDialog();

            newDialog.Title = "Save Output Text File";
            newDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            newDialog.Filter = "Text File|*.txt";
            System.Windows.Forms.SaveFileDialog
                saveDialog = newDialog;
            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                reqCsvFileName_ = saveDialog.FileName;
                try
                {
                    // Creating and then deleting the file proves the path is writable before any
                    // server work; the real contents are written only after the command succeeds.
                    using (FileStream testStream = new FileStream(reqCsvFileName_, FileMode.Create)) { }
                    System.IO.File.Delete(reqCsvFileName_);
                }
                catch
                {
                    MessageBox.Show("Failed to create output file " + reqCsvFileName_, "Title_Error_Text",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                Command
                    command = new Command();

                command.Priority = CommandPriority.Admin;
                command.CommandType = CommandType.CreateActivationCode;
                // LimitVal and TimeT are added only for their own restriction option, and TimeT
                // carries only the date part of the chosen value.
                if (ms_Rd_Activation_Limited.IsChecked == true)
                    command.SetParamByName("LimitVal", userLimit.ToString());
                if (ms_Rd_Activation_Limited_Time.IsChecked == true && ms_Dme_Activation_Limited_Time_Val.Value.HasValue)
                    command.SetParamByName("TimeT", TimeStamp.Encode(ms_Dme_Activation_Limited_Time_Val.Value.Value.Date));
                command.SetParamByName("NumCreated", serialCount.ToString());
                command.SetParamByName("Products", productIds);
                // Only a School, Company or Organization adds Assoc_Org, and the IID cast requires
                // each of them to expose an ID.
                if (ms_Txt_Assoc_Org_Established.DataContext != null
                    && (ms_Txt_Assoc_Org_Established.DataContext is School
                    || ms_Txt_Assoc_Org_Established.DataContext is Company
                    || ms_Txt_Assoc_Org_Established.DataContext is Organization))
                    command.SetParamByName("Assoc_Org", Convert.ToString((ms_Txt_Assoc_Org_Established.DataContext
                        as IID).ID));
                // Sent as "True" or "False" from the Code radio, so the Car choice reads as
                // "False".
                command.SetParamByName("EstablishmentUse", (ms_Rd_Assoc_Org_Code.IsChecked == true).ToString());
                if (ms_Txt_Org_ID.Text.Trim().Length > 0)
                    command.SetParamByName("CustomerID", ms_Txt_Org_ID.Text.Trim());
                command.SetParamByName("ExportToMail", "False");
                command.SetParamByName("Multiple", (ms_Chk_Generate_Serials.IsChecked == true).ToString());
                // The callback runs later, so the control is disabled until it re-enables itself.
                DataClientQueue.Add(command, My_DataClientQueue_CommandAction);
                IsEnabled = false;
            }
        }

        private void My_DataClientQueue_CommandAction(Command command)
        {
            // The callback reads and writes controls, so its work is posted to the UI thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(
                    delegate()
                    {
                        if (command.Status == CommandStatus.Success)
                        {
                            using (StreamWriter writer = new StreamWriter(reqCsvFileName_, false))
                            {
                                // Counts and the serial base are read back from the returned
                                // command rather than from the form.
                                Int32
                                    numCreated = Convert.ToInt32(command.GetParamByName("NumCreated")),
                                    codeCustomerId = Convert.ToInt32(command.GetParamByName("CodeCustomerId")),
                                    codeRemainder = Convert.ToInt32(command.GetParamByName("CodeRemainder"));
                                Boolean
                                    multiple = Convert.ToBoolean(command.GetParamByName("Multiple"));

                                // Multiple mode writes a comma-separated header with separator
                                // rows; single mode writes space-aligned labels.
                                if (multiple)
                                {
                                    writer.WriteLine("Serials:," + numCreated + ",");
                                    writer.WriteLine("==========,");
                                    if (ms_Rd_Assoc_Org_Car.IsChecked == true)
                                        writer.WriteLine("Anticipated Usage: Car Tag,");
                                    if (ms_Rd_Assoc_Org_Code.IsChecked == true)
                                        writer.WriteLine("Anticipated Usage: Student Code,");
                                    if (ms_Txt_Org_ID.Text.Trim().Length > 0)
                                        writer.WriteLine("Customer Id:," + ms_Txt_Org_ID.Text.Trim() + ",");
                                    if (ms_Txt_Assoc_Org_Established.Text.Length > 0)
                                        writer.WriteLine("Assoc. Organization:," + ms_Txt_Assoc_Org_Established.Text);
                                    writer.WriteLine("==========,");
                                    writer.WriteLine("Product Mix:,");
                                }
                                if (!multiple)
                                {
                                    if (ms_Rd_Assoc_Org_Car.IsChecked == true)
                                        writer.WriteLine("Anticipated Usage: Car Tag");
                                    if (ms_Rd_Assoc_Org_Code.IsChecked == true)
                                        writer.WriteLine("Anticipated Usage: Student Code");
                                    if (ms_Txt_Org_ID.Text.Trim().Length > 0)
                                        writer.WriteLine("Customer Id:      " + ms_Txt_Org_ID.Text.Trim() + ",");
                                    if (ms_Txt_Assoc_Org_Established.Text.Length > 0)
                                        writer.WriteLine("Association:      " + ms_Txt_Assoc_Org_Established.Text);
                                    writer.WriteLine("Product Mix:      ");
                                }
                                // The product list is taken from the current selector state, not
                                // from the command, so it reflects what is checked when the reply
                                // arrives.
                                foreach (Product product in Product.Products)
                                    if (ProductCollectionCtl.IsProductSelected((FrameworkElement)ms_Grp_Products.Child, product))
                                        writer.WriteLine("                   " + product.DisplayTitle);
                                writer.WriteLine("==========,");
                                // The final branch runs when neither Unlimited nor use-limited is
                                // checked, and it reads the date value directly.
                                if (ms_Rd_Activation_Unlimited.IsChecked == true)
                                    writer.WriteLine("Licence Restrictions:   None");
                                else if (ms_Rd_Activation_Limited.IsChecked == true)
                                    writer.WriteLine("Licence Restrictions:   Expires after " + ms_Txt_Activation_Limited_Val.Text + " use(s).");
                                else
                                    writer.WriteLine("Licence Restrictions:   Expires after " + ms_Dme_Activation_Limited_Time_Val.Value.Value.Date.ToString("ddd, dd-MMM-yyyy") + ".");
                                // Sent as "False", so this line appears only if the returned
                                // command carries "True".
                                if (command.GetParamByName("ExportToMail") != null &&
                                  Convert.ToBoolean(command.GetParamByName("ExportToMail")) == true)
                                    writer.WriteLine("Email Licences:         True");
                                writer.WriteLine("");
                                // Multiple mode writes one serial from the base remainder.
                                // Otherwise numCreated serials are written with consecutive
                                // remainders; with numCreated 3 and remainder 100, remainders 100,
                                // 101 and 102 are encoded.
                                if (multiple)
                                {
                                    writer.WriteLine("");
                                    String
                                        serial = SerialNumbers.EncodeSerial(Convert.ToUInt32(codeCustomerId), Convert.ToUInt32(codeRemainder));
                                    writer.WriteLine(serial);
                                }
                                else
                                {
                                    for (int index = 1; index <= numCreated; ++index)
                                    {
                                        String
                                            serial = SerialNumbers.EncodeSerial(Convert.ToUInt32(codeCustomerId), Convert.ToUInt32(codeRemainder));
                                        writer.WriteLine(serial);
                                        ++codeRemainder;
                                    }
                                }
                            }
                            System.Windows.Forms.MessageBox.Show("Codes successfully generated.", "Title_Error_Text",
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            // Opened only after the writer is disposed, so the shell's default
                            // handler for the file type sees the finished file.
                            ProcessStartInfo psi = new ProcessStartInfo(reqCsvFileName_);
                            psi.UseShellExecute = true;
                            psi.Verb = "open";
                            System.Diagnostics.Process.Start(psi);
                        }
                        else if (command.Status == CommandStatus.Failed)
                        {
                            // A status other than Success or Failed shows no message, but the
                            // control is still re-enabled below.
                            System.Windows.Forms.MessageBox.Show("Code not generated, please try again.", "Title_Error_Text",
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        // Runs on every outcome, undoing the disable from the Generate click.
                        IsEnabled = true;
                    }));
        }

        private void My_TextBox_OrgChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // With no establishment, both radios return to the null state and are unlocked, and
            // the customer ID is cleared.
            if (ms_Txt_Assoc_Org_Established.DataContext == null)
            {
                ms_Rd_Assoc_Org_Code.IsChecked = null;
                ms_Rd_Assoc_Org_Car.IsChecked = null;
                ms_Rd_Assoc_Org_Code.IsEnabled = true;
                ms_Rd_Assoc_Org_Car.IsEnabled = true;
                ms_Txt_Org_ID.Text = String.Empty;
            }
            else
            {
                // A Company selects Car and any other establishment selects Code; the radios are
                // then locked so the association follows the establishment.
                if (ms_Txt_Assoc_Org_Established.DataContext is Company)
                    ms_Rd_Assoc_Org_Car.IsChecked = true;
                else
                    ms_Rd_Assoc_Org_Code.IsChecked = true;
                ms_Rd_Assoc_Org_Code.IsEnabled = false;
                ms_Rd_Assoc_Org_Car.IsEnabled = false;
                // An Organization supplies its own CustomerId; anything else is read as an
                // Establishment.
                if (ms_Txt_Assoc_Org_Established.DataContext is Organization)
                    ms_Txt_Org_ID.Text = (ms_Txt_Assoc_Org_Established.DataContext as Organization).CustomerId;
                else
                    ms_Txt_Org_ID.Text = (ms_Txt_Assoc_Org_Established.DataContext as Establishment).CustomerId;
            }

        }
    }
}
