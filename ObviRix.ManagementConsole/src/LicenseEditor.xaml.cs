/*
 * Dialog that creates a new license for an establishment or edits an existing one, then sends the
 * change to the portal as a command. The product list is rebuilt each time the shared product
 * collection finishes a refresh, until OK unhooks that event. OK validates the form and collects
 * the selected product IDs. An edit updates the license object, closes at once and runs the update
 * through CommandMonitor; an add queues a command and keeps the window locked until the server
 * answers. A MaxIndex of int.MaxValue - 1 marks a license with unlimited users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Threading;

using Allador.Util;
using GlobalCommon;
using DalviLin.Controls;
using DalviLin.WCF.PortalService;
using DalviLin.Data;
using DalviLin.Controls.DateControls;


namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for LicenseEditor.xaml
    /// </summary>
    public partial class LicenseEditor : Window
    {
        /// <summary>
        /// Null for a new license and set only by the editing constructor; whether it is set picks
        /// the update or the add path in btnOK_Click.
        /// </summary>
        readonly License license;
        LicenseType licenseType = LicenseType.Standard;
        bool productsLoaded = true;
        /// <summary>
        /// True while an add command awaits the server; Window_Closing cancels any close during
        /// that time.
        /// </summary>
        bool isProcessing;

        public LicenseEditor()
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, imgClose);

            // Default expiry is one year from today; the editing constructor overwrites it when
            // the license has an expiration date.
            dtpExpr.Value = DateTime.Today.AddYears(1);

            // Subscribing before Refresh ensures the completion of this refresh is seen; the
            // handler builds the product list.
            Product.Products.RequestItemsCompleted += Products_RequestItemsCompleted;
            Product.Products.Refresh();
        }

        public LicenseEditor(License lic) : this()
        {
            // The owner is looked up as a School first and, failing that, as a Company; the result
            // becomes the DataContext used as the owning establishment.
            Establishment establishment = School.LoadById(lic.EntityGuid);
            if (establishment == null)
            {
                establishment = Company.LoadById(lic.EntityGuid);
            }

            this.DataContext = establishment;

            license = lic;
            txtDescription.Text = lic.Description;
            // An expiration date wins over a month count if the license carries both; with
            // neither, the form keeps its defaults.
            if (lic.ExpirationDate.HasValue)
            {
                this.optExpDate.IsChecked = true;
                dtpExpr.Value = lic.ExpirationDate.Value;
            }
            else if (lic.ExpirationMonths.HasValue)
            {
                this.optExpMonths.IsChecked = true;
                txtExpMonths.Text = lic.ExpirationMonths.Value.ToString();
            }

            // A MaxIndex below the unlimited marker means a user cap, shown as used plus remaining
            // activations, e.g. 12 used and 38 remaining shows 50.
            if (lic.MaxIndex < int.MaxValue - 1)
            {
                chkUnlimitedUsers.IsChecked = false;
                txtMaxUserCnt.Text = (lic.ActivationsUsed + lic.ActivationsRemaining).ToString();
            }

            txtActiveCnt.Text = "Activations used: " + lic.ActivationsUsed;
            txtActiveCnt.Visibility = Visibility.Visible;

            // Builds the product list at once for the license's titles instead of waiting for the
            // product refresh event.
            Product_RequestItemsCompleted();
        }

        public LicenseType LicenseType
        {
            get
            {
                return this.licenseType;
            }
            set
            {
                this.licenseType = value;

                // Only Standard licenses show the description and expiry content and the
                // unlimited-users option; other types push the users label down 21 units instead.
                this.contentPanel.Visibility = this.licenseType == LicenseType.Standard ? Visibility.Visible : Visibility.Collapsed;
                this.chkUnlimitedUsers.Visibility = this.contentPanel.Visibility;
                this.lblUsers.Margin = new Thickness(0, this.licenseType == LicenseType.Standard ? 0 : 21, 0, 0);

                // A SCORM license needs an explicit user count, so unlimited is cleared.
                if (licenseType == LicenseType.SCORM)
                    chkUnlimitedUsers.IsChecked = false;
            }
        }

        void Products_RequestItemsCompleted(object sender, EventArgs e)
        {
            // Queued onto the window's dispatcher so the list is built on the UI thread, whatever
            // thread raised the event.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(Product_RequestItemsCompleted));
        }

        void Product_RequestItemsCompleted()
        {
            // Replaces the whole list control, so any selection made in the previous one is lost;
            // license is null for a new license.
            border_productList.Child = ProductCollectionCtl.CreateCtl(license?.Titles);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Blocks closing while an add is pending.
            e.Cancel = isProcessing;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            unregisterProductCollectionNotify();
        }

        void unregisterProductCollectionNotify()
        {
            if (productsLoaded)
            {
                Product.Products.RequestItemsCompleted -= Products_RequestItemsCompleted;
                productsLoaded = true;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Stays 0 unless the months option is chosen and its text parses.
            int months = 0;
            // SCORM and other non-Standard types skip the description and expiry checks.
            if (licenseType == LicenseType.Standard)
            {
                if (txtDescription.Text.Trim().Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Please enter license description", "Create License", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    txtDescription.Focus();
                    return;
                }

                if (optExpMonths.IsChecked.HasValue && optExpMonths.IsChecked.Value)
                {
                    // Rejects text that is not a number and any count below one month.
                    if (!int.TryParse(txtExpMonths.Text.Trim(), out months) || months < 1)
                    {
                        System.Windows.Forms.MessageBox.Show("Please enter the number of months", "Create License", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        txtExpMonths.Focus();
                        return;
                    }
                }

                if (optExpDate.IsChecked.HasValue && optExpDate.IsChecked.Value && !dtpExpr.Value.HasValue)
                {
                    System.Windows.Forms.MessageBox.Show("Please enter the expiration date.", "Create License", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    dtpExpr.Focus();
                    return;
                }
            }

            // Starts at the unlimited marker; when unlimited is checked the parse is
            // short-circuited and this value is kept, otherwise TryParse overwrites it, and a
            // failed parse or a count below 1 stops here.
            int maxUserCnt = int.MaxValue - 1;
            if (!(chkUnlimitedUsers.IsChecked.HasValue && chkUnlimitedUsers.IsChecked.Value) && !(int.TryParse(txtMaxUserCnt.Text.Trim(), out maxUserCnt) && maxUserCnt >= 1))
            {
                System.Windows.Forms.MessageBox.Show("Please enter the maximum number of users.", "Create License", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtMaxUserCnt.Focus();
                return;
            }

            // When editing, the cap may not drop below the activations already used, e.g. 12 used
            // rejects a cap of 10; the unlimited marker always passes.
            if (license != null && maxUserCnt < license.ActivationsUsed)
            {
                System.Windows.Forms.MessageBox.Show("The maximum number of users cannot be less than the number of activations used.", "Create License", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                txtMaxUserCnt.Focus();
                return;
            }

            string idList = string.Empty;
            // Builds a comma list of the selected product IDs, e.g. IDs 3 and 7 give "3,7," which
            // the trim turns into "3,7".
            foreach (Product prod in Product.Products)
            {
                if (ProductCollectionCtl.IsProductSelected((FrameworkElement)this.border_productList.Child, prod))
                    idList += prod.ID + ",";
            }
            idList = idList.Trim(',');

            if (idList.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show("Please select at least one product title for this license.", "Create License", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                return;
            }

            // Unhooked before submitting so a late product refresh cannot rebuild the list after
            // it has been read.
            unregisterProductCollectionNotify();

            // Locks the form and, through isProcessing, blocks closing until the add finishes.
            this.mainPanel.IsEnabled = false;
            isProcessing = true;

            Command cmd = new Command();
            if (license != null)
            {
                cmd.SetParamByName("LID", license.ID.ToString());

                cmd.CommandType = CommandType.UpdateLicense;
                
                List<string> props = new List<string>();

                // Only the property names collected in props are passed to ToPortalObject for the
                // update.
                license.Description = txtDescription.Text.Trim();
                props.Add(LicenseCbx.Description);

                // Only one of date or months is sent, matching the chosen option.
                if (optExpDate.IsChecked.HasValue && optExpDate.IsChecked.Value)
                {
                    license.ExpirationDate = dtpExpr.Value.Value.Date;
                    props.Add(LicenseCbx.ExpirationDate);
                }

                if (optExpMonths.IsChecked.HasValue && optExpMonths.IsChecked.Value)
                {
                    license.ExpirationMonths = months;
                    props.Add(LicenseCbx.ExpirationMonths);
                }

                // A capped license keeps its MinIndex and ends maxUserCnt slots later, e.g.
                // MinIndex 1 with 50 users gives MaxIndex 50.
                if (chkUnlimitedUsers.IsChecked.HasValue && chkUnlimitedUsers.IsChecked.Value)
                    license.MaxIndex = int.MaxValue - 1;
                else
                    license.MaxIndex = license.MinIndex + maxUserCnt - 1;
                props.Add(LicenseCbx.MaxIndex);

                props.Add(LicenseCbx.TitleIDs);
                props.Add(LicenseCbx.TitleCnt);

                // The selected IDs replace the license's title list, and the four title-related
                // property names are sent with it.
                license.CDIDList = idList;

                props.Add(LicenseCbx.TitleSerNos);
                props.Add(LicenseCbx.TitleCDKeyPerms);

                cmd.AddObject(license.ToPortalObject(props.ToArray()));

                // Cleared before DialogResult is set so Window_Closing does not cancel the close;
                // the update then runs through CommandMonitor after the dialog has its result.
                isProcessing = false;

                this.DialogResult = true;
                CommandMonitor.PeformCommand("Update product license", cmd, License_Updated);
            }
            else
            {
                cmd.CommandType = CommandType.AddSchoolLicense;
                // Casts DataContext, so a new-license dialog needs its DataContext set to an
                // Establishment by the caller before OK.
                cmd.SetParamByName("SID", ((Establishment)this.DataContext).ID.ToString());

                if (licenseType == LicenseType.Standard)
                {
                    cmd.SetParamByName("Desc", txtDescription.Text.Trim());

                    // Cnt carries the month count and Exp the encoded date; which one is sent
                    // follows the chosen option.
                    if (optExpMonths.IsChecked.HasValue && optExpMonths.IsChecked.Value)
                        cmd.SetParamByName("Cnt", months.ToString());

                    if (optExpDate.IsChecked.HasValue && optExpDate.IsChecked.Value)
                        cmd.SetParamByName("Exp", dtpExpr.Value.Value.Date.Encode());
                }
                else
                {
                    cmd.SetParamByName("Desc", "SCORM license");
                }

                // With unlimited users this sends the int.MaxValue - 1 marker as the user count.
                cmd.SetParamByName("Users", maxUserCnt.ToString());
                cmd.SetParamByName("Titles", idList);

                // For an add, the dialog stays open and locked until the server answers; on
                // failure it is unlocked again.
                DataClientQueue.Add(cmd, AddLicense_Completed);
            }
        }

        /// <summary>
        /// Static because the dialog has already closed when it runs; on success it reloads the
        /// license by the LID parameter and refreshes its establishment's license list, and other
        /// statuses are ignored.
        /// </summary>
        static void License_Updated(Command cmd)
        {
            if (cmd.Status == CommandStatus.Bingo)
            {
                License license = License.LoadById(Convert.ToInt32(cmd.GetParamByName("LID")));
                license.Establishment.Licenses.Refresh();
            }
        }

        /// <summary>
        /// Runs when the queued add finishes; success refreshes the establishment's licenses and
        /// closes the dialog, while failure unlocks the form so the user can retry or cancel.
        /// </summary>
        void AddLicense_Completed(Command cmd)
        {
            if (cmd.Status == CommandStatus.Bingo)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    ((Establishment)this.DataContext).Licenses.Refresh();
                    // Sets the result only once; isProcessing is cleared first so the close is not
                    // cancelled.
                    if (!this.DialogResult.HasValue)
                    {
                        this.isProcessing = false;
                        this.DialogResult = true;
                    }
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    this.isProcessing = false;
                    this.mainPanel.IsEnabled = true;
                }));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// The null check covers calls made before txtMaxUserCnt is connected, such as while
        /// InitializeComponent runs.
        /// </summary>
        private void chkUnlimitedUsers_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (this.txtMaxUserCnt != null)
            {
                this.txtMaxUserCnt.IsEnabled = !this.chkUnlimitedUsers.IsChecked.Value;

                // Re-enabling refills the count with the current cap for a capped license, the
                // used count for an unlimited one, or 1000 for a new license; disabling clears it.
                if (this.txtMaxUserCnt.IsEnabled)
                {
                    if (license != null)
                    {
                        if (license.MaxIndex < int.MaxValue - 1)
                            this.txtMaxUserCnt.Text = (license.ActivationsUsed + license.ActivationsRemaining).ToString();
                        else
                            this.txtMaxUserCnt.Text = license.ActivationsUsed.ToString();
                    }
                    else
                        this.txtMaxUserCnt.Text = "1000";
                }
                else
                    this.txtMaxUserCnt.Text = "";
            }
        }
    }
}
