/*
 * Asks the server to restore the progress of every student in one class for the courses the user
 * picks, then waits for its answer. Populate shows the class's students and products, and
 * ProductPanel_Created records each product panel by ID so that btnRestoreStudents_Click can find
 * the selected ones. That handler confirms with the user, locks the form, queues a
 * RestoreStudentProgress command and starts a five-minute timer. CredentialsHandler or the timer's
 * tick then stops the timer and ends the wait. Window_Closing refuses to close the window while
 * the timer is running.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Threading;


namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for RestoreStudentProgressWnd.xaml
    /// </summary>
    public partial class RestoreStudentProgressWnd : Window
    {
        private readonly Class mClassToClear;
        private readonly User mTeacher;
        /// <summary>
        /// Maps each product ID to the newest ProductSelectPanel created for it; this is the only
        /// source IsProductSelected reads.
        /// </summary>
        private readonly Hashtable mstblProdSelectPanels = new Hashtable();
        private readonly System.Windows.Forms.Timer mfrmTimer = new System.Windows.Forms.Timer();

        public RestoreStudentProgressWnd(User teacher, Class classToClear)
        {
            this.InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, this.imgLogo);
            
            mClassToClear = classToClear;
            mTeacher = teacher;

            // 5 * 60 * 1000 = 300000 ms, which is five minutes.
            mfrmTimer.Interval = 5 * 60 * 1000;
            mfrmTimer.Tick += mTimer_Tick;

            //  display header values
            txbClassName.Text = mClassToClear.DisplayName;
            txbTeacherName.Text = mTeacher.FirstName + T.U(248) + mTeacher.LastName;
            this.txbTeacherEmail.Text = T.U(249) + mTeacher.DisplayName + T.U(250);

            //  Populate the lists of associated students and products.
            Populate();

            //  Close the student portion of the window.
            this.expStudents.IsExpanded = false;

            //  Begin the opening animation.
            ((Storyboard)this.Resources[T.U(251)]).Begin(this);

        }
        //=============================================================================================================================
        void mTimer_Tick(object sender, EventArgs e)
        {
            // If no answer arrives within five minutes, the timer is stopped first, because
            // Window_Closing cancels any close while it runs. The window then closes with a true
            // result.
            mfrmTimer.Stop();
            System.Windows.Forms.MessageBox.Show(T.U(278), T.U(24));
            this.DialogResult = true;
        }
        //=============================================================================================================================
        private void Populate()
        {
            //  Populate the selection lists
            bdrAssociatedStudentList.Child = new CollectionPanel(mClassToClear.Students, typeof(UserPanel));
            // Only product panels get a creation callback, so only their selections are tracked.
            bdrAssociatedCourseList.Child = new CollectionPanel(mClassToClear.Products, typeof(ProductSelectPanel), ProductPanel_Created);
        }
        //=============================================================================================================================
        void ProductPanel_Created(object sender, PanelCreationArgs args)
        {
            Product product = (Product)args.Panel.DataContext;
            int productID = product.ID;

            // A panel may be created again for a product ID already seen. The new panel inherits
            // the old one's selection and replaces it in the table, so selections carry over to
            // rebuilt panels.
            var oldPanel = (ISelectPanel)mstblProdSelectPanels[productID];
            ((ISelectPanel)args.Panel).Selected = oldPanel != null && oldPanel.Selected;
            mstblProdSelectPanels[productID] = args.Panel;
        }
        //=============================================================================================================================
        private void btnRestoreStudents_Click(object sender, RoutedEventArgs e)
        {
            int productCount = 0;
            StringBuilder builder = new StringBuilder();

            //  Populate the list of selected courses
            foreach (ProductActivation prodActiv in mClassToClear.Products)
            {
                Product prod = prodActiv.Product;
                // Each selected product's OutlineFile is appended with the T.U(252) separator,
                // building the list that is sent as the T.U(255) parameter.
                if (IsProductSelected(prod))
                {
                    builder.Append(prod.OutlineFile + T.U(252));
                    productCount++;
                }
            }
            
            //  If no courses are selected, show the error warning
            if (productCount == 0)
            {
                System.Windows.Forms.MessageBox.Show(T.U(279), T.U(24));
                return;
            }

            //  Confirm that the user has chosen the course(s) to restore.
            string strProdPl = ""; if (productCount > 1) strProdPl = T.U(133);
            string strStudPl = ""; if (mClassToClear.Students.Count > 1) strStudPl = T.U(133);
            if (System.Windows.Forms.MessageBox.Show(T.U(280) + productCount + T.U(137) + strProdPl + T.U(136)
                                                        + mClassToClear.Students.Count + T.U(253) + strStudPl + T.U(254)
                                                        + mClassToClear.Name + T.U(138), 
                                                     T.U(24),
                                                     System.Windows.Forms.MessageBoxButtons.YesNo,
                                                     System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
            {
                //  Display the "Working..." indicator.
                lblWorking.Visibility = Visibility.Visible;

                //  Disable all of the buttons and workspace.
                btnOK.IsEnabled = false;
                // The form stays locked while the command runs, and only CredentialsHandler
                // unlocks it again, on failure.
                btnCancel.IsEnabled = false;
                bdrAssociatedCourseList.IsEnabled = false;
                bdrAssociatedCourseList.Opacity = 0.5;

                Command cmd = new Command()
                {
                    CommandType = CommandType.RestoreStudentProgress,
                    Critical = true
                };
                cmd.SetParamByName(T.U(75), mClassToClear.ID.ToString());
                cmd.SetParamByName(T.U(255), builder.ToString());
                DataClientQueue.Add(cmd, CredentialsHandler);

                // The timer starts after queuing; from here on Window_Closing cancels every close
                // until the timer is stopped.
                mfrmTimer.Start();
            }
        }
        //=============================================================================================================================
        private void CredentialsHandler(Command cmd)
        {
            if (cmd.Status == CommandStatus.Failed)
            {
                // BeginInvoke moves the outcome onto the UI thread. Other statuses are ignored and
                // leave the form locked.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    (ThreadStart)delegate()
                    {
                        // On failure the timer stops and the form is unlocked, so the user can
                        // retry or cancel.
                        mfrmTimer.Stop();
                        System.Windows.Forms.MessageBox.Show(T.U(282) + mClassToClear.Name + T.U(145), T.U(24));
                        btnOK.IsEnabled = true;
                        btnCancel.IsEnabled = true;
                        bdrAssociatedCourseList.IsEnabled = true;
                        bdrAssociatedCourseList.Opacity = 1;
                        lblWorking.Visibility = Visibility.Collapsed;
                    });
            }
            else if (cmd.Status == CommandStatus.Completed)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    (ThreadStart)delegate()
                    {
                        // The timer is stopped before DialogResult is set; otherwise
                        // Window_Closing would cancel the close.
                        mfrmTimer.Stop();
                        System.Windows.Forms.MessageBox.Show(T.U(283) + mClassToClear.Name + T.U(284), T.U(24));
                        DialogResult = true;
                    });
            }
        }
        //=============================================================================================================================
        private bool IsProductSelected(Product prod)
        {
            bool bolSelected = false;
            // A product with no recorded panel counts as unselected.
            if (mstblProdSelectPanels.Contains(prod.ID))
                bolSelected = ((ProductSelectPanel)mstblProdSelectPanels[prod.ID]).Selected;
            return bolSelected;
        }
        //=============================================================================================================================
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is blocked while a restore is pending, even through the window's own
            // buttons.
            if (mfrmTimer.Enabled)
                e.Cancel = true;
        }
    }
}
