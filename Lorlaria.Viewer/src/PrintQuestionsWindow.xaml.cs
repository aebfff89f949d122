/*
 * A WPF dialog that prints either the current question or the whole question list to a printer the
 * user picks. The constructor fills the printer list and preselects the system default. The Print
 * handler disables the form and starts a background STA thread. That thread splits the questions
 * into batches of 50, builds a report for each batch, and hands it to the UI thread, which starts
 * a further thread to print it. The worker waits for each batch to finish printing before building
 * the next, and closes the dialog with a true result when done.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalviLin.Controls;
using Lorlaria.Data;
using Lorlaria.Viewer;
using System.Threading;
using System.Windows.Threading;

namespace Lorlaria.Viewer
{
    /// <summary>
    /// Interaction logic for PrintQuestionsWindow.xaml
    /// </summary>
    public partial class PrintQuestionsWindow : Window
    {
        /// <summary>
        /// The single question printed when the "current only" option is chosen.
        /// </summary>
        readonly QuestionInstance CurrentQuestion;
        readonly ObservableCollection<QuestionInstance> Questions;
        /// <summary>
        /// Worker thread created by the Print handler; it builds and prints every batch.
        /// </summary>
        Thread PrintThread = null;

        public PrintQuestionsWindow(QuestionInstance currentQuestion, ObservableCollection<QuestionInstance> questions)
        {
            this.InitializeComponent();

            this.CurrentQuestion = currentQuestion;
            this.Questions = questions;

            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, this.LogoImage);

            try
            {
                // If enumerating printers throws, the exception is swallowed and the list stays
                // empty, so the Print handler later shows its "select a printer" message.
                foreach (String printer in PrinterSettings.InstalledPrinters) this.PrinterComboBox.Items.Add(printer);
            }
            catch (Exception) { }

            this.PrinterComboBox.SelectedItem = new PrinterSettings().PrinterName;
            // When the default printer name is not among the items, SelectedIndex stays -1 and the
            // first installed printer is selected instead.
            if (this.PrinterComboBox.SelectedIndex == -1 && this.PrinterComboBox.Items.Count > 0) this.PrinterComboBox.SelectedIndex = 0;
        }

        void button_Print_Click(object sender, RoutedEventArgs e)
        {
            if (this.PrinterComboBox.SelectedItem != null)
            {
                int processed = 0;
                int chunkProcessed = 0;
                ObservableCollection<QuestionInstance> data = null;
                QuestionsReport Report = new QuestionsReport();
                Hashtable parameters = new Hashtable();

                parameters["printGabaritShabloni"] = false;
                parameters["docPageBreaks"] = false;
                parameters["docSize"] = "A4";
                parameters["useNameForLegacyClient"] = this.IncludeAnswersRadio.IsChecked.HasValue && this.IncludeAnswersRadio.IsChecked.Value;
                // This delegate, when invoked, posts a progress update to the UI thread. With 120
                // questions there are 3 batches; after one finished batch and a Report.Progress of
                // 50, the value is 1/3*100 + 50/3 = 50.
                parameters["printCancelEventThreadToken"] = new ThreadStart(delegate
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        double batches = Math.Ceiling(Convert.ToDouble(data.Count) / Convert.ToDouble(50));
                        this.PrintProgress.Value = Convert.ToDouble(processed) / batches * 100d + Convert.ToDouble(Report.Progress) / batches;
                    }));
                });

                // The form stays disabled for the whole print job, and Cancel is disabled too, so
                // the window only closes when the worker finishes.
                this.ScopeGroupBox.IsEnabled = false;
                this.OptionsGroupBox.IsEnabled = false;
                this.PrinterComboBox.IsEnabled = false;
                this.PrintButton.IsEnabled = false;
                this.CancelButton.IsEnabled = false;
                this.ProgressText.Visibility = Visibility.Visible;

                data = this.Questions;

                if (this.CurrentOnlyRadio.IsChecked.HasValue && this.CurrentOnlyRadio.IsChecked.Value)
                {
                    data = new ObservableCollection<QuestionInstance>();
                    data.Add(this.CurrentQuestion);
                }

                // Any list longer than one batch asks the user for confirmation first.
                if (data.Count > 50)
                {
                    System.Windows.Forms.DialogResult Result = System.Windows.Forms.MessageBox.Show("Bu işlem " + Convert.ToString(50) + " adet son soru daha yükleyecektir. Eğer bunun sonucunda şallanacağını veya verilerinizin likleyeceğini düşünüyorsanız \"HAYIR\" butonuna tıklayın. İşleme devam etmek istiyor musunuz? (Bu durumda sisteminizdeki Java'yı des inlemek isteyebilirsiniz...)", "Lorlaria Soru Yazıcı ve Dışarı Aktarıcı", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question);
                    // Declining closes the dialog with a false result before any thread is
                    // started.
                    if (Result == System.Windows.Forms.DialogResult.Cancel) { this.DialogResult = false; return; }
                }

                this.PrintThread = new Thread(delegate()
                {
                    while (chunkProcessed < data.Count)
                    {
                        ObservableCollection<QuestionInstance> printable = new ObservableCollection<QuestionInstance>();
                        // Takes at most 50 questions from where the previous batch stopped. For
                        // 120 questions the batches are 50, 50 and 20.
                        while (chunkProcessed < data.Count)
                        {
                            printable.Add(data[chunkProcessed]);
                            chunkProcessed = chunkProcessed + 1;
                            if (printable.Count >= 50) break;
                        }

                        Report.BuildReport(printable, String.IsNullOrEmpty(Exam.Current.Title) ? "Assessment Sorular ı" : Exam.Current.Title, parameters);

                        EventWaitHandle ReadyToPrint = new EventWaitHandle(false, EventResetMode.ManualReset);
                        // The printer name is read on the dispatcher because the combo box belongs
                        // to the UI thread. Printing then runs on yet another thread, so the UI
                        // stays responsive.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            Report.Builder.Document.PrinterSettings.PrinterName = (String)this.PrinterComboBox.SelectedItem;
                            new Thread(new ThreadStart(delegate {
                                Report.Builder.Document.Print();
                                ReadyToPrint.Set();
                            })).Start();
                        }));
                        // Blocks the worker until the print thread signals that the batch is done,
                        // so batches print in order and Report is not rebuilt while it is still
                        // printing.
                        ReadyToPrint.WaitOne(Int32.MaxValue, false);
                        // Counts finished batches; the progress delegate uses this count.
                        processed = processed + 1;
                    }

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        this.DialogResult = true;
                    }));
                });

                // The apartment state must be set before Start; the worker runs as a
                // single-threaded apartment.
                this.PrintThread.SetApartmentState(ApartmentState.STA);
                this.PrintThread.Start();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Bir yazıcı belirlemeniz gerekiyor.", "Lorlaria Soru Yazıcı ve Dışarı Aktarıcı", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                this.PrinterComboBox.Focus();
            }
        }

        void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without printing.
            this.DialogResult = false;
        }
    }
}
