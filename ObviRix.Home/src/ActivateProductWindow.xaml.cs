/*
 * Takes an activation code, checks it locally with DecodeSerial, then queues a high-priority
 * UserProductActivation command for the current user. The completion callback runs on the UI
 * thread. On success it refreshes the user's products, confirms, and closes with DialogResult
 * true; on failure it shows the server's detail and re-enables Activate. Cancel closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Markup;

namespace ObviRix
{
    /// <summary>
    /// Interaction logic for ActivateProductWindow.xaml
    /// </summary>
    public partial class ActivateProductWindow : Window
    {
        public ActivateProductWindow()
        {
            InitializeComponent();
            DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 28, false, null, null, LogoImage);
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void bActivate_Click(object sender, RoutedEventArgs e)
        {
            ActivateProduct();
        }

        private void txtActivationCode_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Enter and Key.Return share one value, so pressing either key submits.
            if (e.Key == Key.Enter || e.Key == Key.Return)
                ActivateProduct();
        }

        private void ActivateProduct()
        {
            // Whitespace-only input counts as empty and is not sent.
            if (ActivationCodeBox.Text.Trim().Length == 0)
            {
                StatusText.Text = "Please provide an activation code or click cancel.";
                StatusText.Visibility = Visibility.Visible;
                return;
            }

            uint gen1, gen2;

            string activationCode = ActivationCodeBox.Text.Trim();
            // Only whether decoding succeeds is used; the two decoded numbers are ignored, and the
            // trimmed text is what the command sends.
            if (!GlobalCommon.Text.SerialNumbers.DecodeSerial(activationCode, out gen1, out gen2))
            {
                StatusText.Text = "The activation code you entered is invalid.";
                StatusText.Visibility = Visibility.Visible;
                return;
            }

            DalviLin.WCF.PortalService.Command cmd = new DalviLin.WCF.PortalService.Command();
            cmd.Priority = DalviLin.WCF.PortalService.CommandPriority.High;
            cmd.CommandType = DalviLin.WCF.PortalService.CommandType.UserProductActivation;
            cmd.SetParamByName("userGuid", DalviLin.Data.User.Current.ID.ToString());
            cmd.SetParamByName("activationCode", ActivationCodeBox.Text.Trim());
            DalviLin.Data.DataClientQueue.Add(cmd, OnCommandComplete);

            StatusText.Visibility = Visibility.Hidden;
            // Disabled so the code can't be sent twice while the command is queued; only a failed
            // result enables it again.
            ActivateButton.IsEnabled = false;
        }

        private void OnCommandComplete(DalviLin.WCF.PortalService.Command cmd)
        {
            // The queue may call back off the UI thread, so all control updates are marshalled
            // through the dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(
                delegate
                {
                    if (cmd.Status == DalviLin.WCF.PortalService.CommandStatus.Success)
                    {
                        // The product list is invalidated and then refreshed, so it reflects the
                        // new activation.
                        DalviLin.Data.User.Current.Products.Invalidate();
                        StatusText.Visibility = Visibility.Hidden;

                        DalviLin.Data.User.Current.Products.Refresh();
                        System.Windows.Forms.MessageBox.Show("Product activation successful.", "LabSim", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                        DialogResult = true;
                        return;
                    }
                    else if (cmd.Status == DalviLin.WCF.PortalService.CommandStatus.Failed)
                    {
                        StatusText.Text = cmd.StatusDetail;
                        StatusText.Visibility = Visibility.Visible;

                        ActivateButton.IsEnabled = true;
                    }
                }
                ));
        }
    }
}
