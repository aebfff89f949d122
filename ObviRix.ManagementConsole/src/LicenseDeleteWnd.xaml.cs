/*
 * Confirmation dialog for deleting a license: the caller passes the prompt text, reads
 * DialogResult from the Yes or No button, and reads DeleteActivations for the checkbox state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for LicenseDeleteWnd.xaml
    /// </summary>
    public partial class LicenseDeleteWnd : Window
    {
        /// <summary>
        /// Private, so every instance goes through the message constructor, which chains here
        /// first.
        /// </summary>
        private LicenseDeleteWnd()
        {
            InitializeComponent();

            DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 28, false, null, null, imgClose);
        }

        public LicenseDeleteWnd(string message)
            : this()
        {
            this.txtMsg.Text = message;
        }

        /// <summary>
        /// An unchecked or indeterminate checkbox both count as false.
        /// </summary>
        public bool DeleteActivations => this.chkActivations.IsChecked ?? false;

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
