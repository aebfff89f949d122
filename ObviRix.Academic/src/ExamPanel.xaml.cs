/*
 * Displays one certification exam as a panel showing its title, icon, status, attempt count, an
 * activation notice and a launch link. The main constructor renders at once when the
 * certification's product list already has items. Otherwise it shows a placeholder, asks for
 * Update to run on this control's dispatcher when the product request completes, and then starts
 * the refresh. Clicking the launch link hands the exam, and the Results from the latest Update, to
 * a launcher.
 */
using DalviLin.Data;
using DalviLin.Viewers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ObviRix.Academic
{
    /// <summary>
    /// Interaction logic for ExamPanel.xaml
    /// </summary>
    public partial class ExamPanel : UserControl
    {
        readonly CertificationExam _certificationExam;
        readonly ClassCtrl Controller;
        ExamResults Results;

        public ExamPanel()
        {
            InitializeComponent();
        }

        public ExamPanel(CertificationExam certificationExam, ClassCtrl classCtrl)
        {
            InitializeComponent();

            _certificationExam = certificationExam;
            Controller = classCtrl;
            if (!_certificationExam.Certification.Products.IsEmpty)
                Update();
            else
            {
                TitleText.Text = _certificationExam.Certification.ExamTitle;
                IconImage.Source = new BitmapImage(new Uri(Properties.Resources.GenericExamIconURI));
                StatusText.Text = StringsUI.CONTENT_UPDATING_NOW;
                // The callback is registered before Refresh starts, so a completion raised by the
                // refresh is not missed.
                _certificationExam.Certification.Products.InvokeOnRequestItemsCompleted(this.Dispatcher, (a, b) => Update());
                _certificationExam.Certification.Products.Refresh();
            }
        }

        public void Update()
        {
            // Results is rebuilt on every call, and the launch click reads this field, so a launch
            // always uses the most recent state.
            Results = new ExamResults(_certificationExam, User.Current.AsStudent, true);

            TitleText.Text = _certificationExam.Certification.ExamTitle;
            IconImage.Source = new BitmapImage(new Uri(Properties.Resources.CertificationExamIconURI + Results.Icon));
            StatusText.Text = Results.Status;
            LaunchLink.Text = Results.LaunchText;
            if (!Results.HasRequiredActivation)
            {
                var productNames = new List<string>();
                foreach (Product product in _certificationExam.Certification.Products)
                    productNames.Add(product.DisplayTitle);
                // A single product uses the singular message with its title. Zero or several
                // products use the plural message with the titles joined, e.g. "A, B".
                if (productNames.Count == 1)
                    ActivationText.Text = String.Format(StringsUI.TITLE_BOOK_PRODUCT_ACTIVATION_REQUIRED, productNames[0]);
                else
                    ActivationText.Text = String.Format(StringsUI.TITLE_BOOKS_PRODUCT_ACTIVATION_REQUIRED, String.Join(", ", productNames.ToArray()));
            }
            ActivationText.Visibility = Results.HasRequiredActivation ? Visibility.Collapsed : Visibility.Visible;
            LaunchLink.Visibility = Results.IsAvailable ? Visibility.Visible : Visibility.Collapsed;

            AttemptsText.Text = Results.Attempts.ToString();
            // The retakes panel shows only when at least one retake is allowed.
            RetakesPanel.Visibility = _certificationExam.AllowedRetakes > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Launches the Certification Exam.
        /// </summary>
        void _launchLink_Click(object sender, EventArgs e)
        {
            var exam = new CertificationExamLauncher(_certificationExam, Results, this.Dispatcher, Controller.DownloadProgress);
            exam.LaunchExam();
        }
    }
}
