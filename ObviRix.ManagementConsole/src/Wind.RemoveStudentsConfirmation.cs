/*
 * Lets the user pick students of one school to remove or erase, from a candidate list built on the
 * server. The constructor fills in default date bounds and queues a GetStudentsForDeletion
 * command. cmd_Completed then downloads the zipped report the server names, and once all bytes
 * have arrived it unzips the file and PopulateStudentsGrid adds one check control per student row.
 * btnOK_Click gathers the checked students and queues EraseStudentsFromSchool. Closing the window
 * asks the server to delete the temporary report named in mstrExcelDataFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

using System.IO;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;


using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

using CommandType = DalviLin.WCF.PortalService.CommandType;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for RemoveStudentsConfirmationWind.xaml
    /// </summary>
    public partial class RemoveStudentsConfirmationWind : Window
    {
        //=================================
        private readonly School mSchoolToRemove;
        /// <summary>
        /// Report name returned by the server; it stays null until the query completes, and the
        /// Closing handler queues the cleanup command only when it is set.
        /// </summary>
        private string mstrExcelDataFile;

        //=================================
        public RemoveStudentsConfirmationWind(School school, DateTime? dtAfterDate, DateTime? dtBeforeDate, DateTime? dtLoginTime,
                                              bool bolLookForExpiredActivations, bool bolLookForNonEnrolledStudents)
        {
            mSchoolToRemove = school;
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, this.imgLogo);


            //=================================
            //  Set the title.
            txbTitle.Text = T.U(299) + mSchoolToRemove.Name;

            //=================================
            //  Apply the filter conditions.
            if (!dtAfterDate.HasValue) dtAfterDate = DateTime.Parse(T.U(300));
            // Missing upper bounds become a date fifty years from now, so every parameter is
            // always sent with a value.
            if (!dtBeforeDate.HasValue) dtBeforeDate = DateTime.Now.AddYears(50);
            if (!dtLoginTime.HasValue) dtLoginTime = DateTime.Now.AddYears(50);

            // Expired activations are looked for only when asked: then the bound is now, otherwise
            // it is pushed fifty years ahead like the other missing bounds.
            DateTime expireBeforeDate = bolLookForExpiredActivations ? DateTime.Now : DateTime.Now.AddYears(50);


            //=================================
            //  Retrieve the candidate students for deletion.
            Command cmd = new Command()
            {
                CommandType = CommandType.GetStudentsForDeletion,
                Parameters = new CommandParameter[]{new CommandParameter(T.U(76), school.ID.ToString()),
                                                    new CommandParameter(T.U(301), dtAfterDate.ToString()),
                                                    new CommandParameter(T.U(302), dtBeforeDate.ToString()),
                                                    new CommandParameter(T.U(303), dtLoginTime.ToString()),
                                                    new CommandParameter(T.U(304), expireBeforeDate.ToString()),
                                                    new CommandParameter(T.U(297), bolLookForNonEnrolledStudents.ToString())}
            };
            // cmd_Completed receives the outcome, and the list stays empty until then.
            DataClientQueue.Add(cmd, cmd_Completed);


            //=================================
            //  Begin the animation.
            ((Storyboard)this.Resources[T.U(251)]).Begin(this);

        }
        //=============================================================================================================================
        private void cmd_Completed(Command cmd)
        {
            // Only Completed and Failed are handled; any other status leaves the window waiting
            // with no list.
            if (cmd.Status == CommandStatus.Completed)
            {
                mstrExcelDataFile = cmd.GetParamByName(T.U(305));
                // The zip and the XML inside it share the server's file name under
                // Paths.ReportDataPath and differ only in suffix, so the XML path can be worked
                // out before the zip is extracted.
                string strExcelZipFile = System.IO.Path.Combine(Paths.ReportDataPath, mstrExcelDataFile + T.U(306));
                string strReportXmlFile = System.IO.Path.ChangeExtension(strExcelZipFile, T.U(307));
                string strReportUrl = cmd.GetParamByName(T.U(308));
                WebRetriever r = new WebRetriever(null, new Uri(strReportUrl), strExcelZipFile);

                r.DownloadProgress += delegate(object sender, WebRetriever.DownloadProgressArgs progArgs)
                {

                    // Progress updates and extraction are marshalled onto the UI thread with
                    // BeginInvoke, because they touch window controls.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                    {
                        // The percentage is bytes retrieved over total bytes, times 100, rounded:
                        // 512 of 2048 bytes gives 25.
                        lblStatus.Text = T.U(295) + Convert.ToInt32(Convert.ToDouble(progArgs.BytesRetrieved) / Convert.ToDouble(progArgs.TotalBytes) * 100) + T.U(296);
                        // Extraction and list building happen only in the progress report where
                        // the retrieved count reaches the total; there is no separate completion
                        // step.
                        if (progArgs.BytesRetrieved == progArgs.TotalBytes)
                        {
                            //  Unzip the file.  
                            ICSharpCode.SharpZipLib.Zip.FastZip fast = new ICSharpCode.SharpZipLib.Zip.FastZip();
                            fast.ExtractZip(strExcelZipFile, Paths.ReportDataPath, "");
                            // The filter flag comes from comparing the command's T.U(297)
                            // parameter with the T.U(298) text. T.U(297) is the name under which
                            // the constructor sent bolLookForNonEnrolledStudents.
                            PopulateStudentsGrid(strReportXmlFile, cmd.GetParamByName(T.U(297)) == T.U(298));
                        }
                    });
                };
                r.BeginDownload();
            }
            else if (cmd.Status == CommandStatus.Failed)
            {
                ShowNoReport();
            }
        }
        //=============================================================================================================================
        private void PopulateStudentsGrid(string filename, bool bolShowOnlyNonLoggedIn)
        {
            DataSet ds = new DataSet();
            // Only the first table of the extracted XML is used.
            ds.ReadXml(filename);
            DataTable students;
            if (bolShowOnlyNonLoggedIn)
            {
                // Filtering copies the matching rows into a new table through a DataView with the
                // T.U(309) row filter; without filtering, the original table is used.
                DataView dv = new DataView(ds.Tables[0]);
                dv.RowFilter = T.U(309);
                students = dv.ToTable();
            }
            else
            {
                students = ds.Tables[0];
            }

            foreach (DataRow row in students.Rows)
            {
                RemoveStudentCheckCtl item = new RemoveStudentCheckCtl();
                // The id column must hold GUID text, because new Guid throws on anything else.
                item.StudentGuid = new Guid(row[T.U(310)].ToString());
                item.StudentName = row[T.U(311)] + T.U(312) + row[T.U(313)];

                DateTime creationDate;
                // Blank or unparsable dates become null instead of failing the row.
                if (DateTime.TryParse(row[T.U(314)].ToString(), out creationDate))
                    item.CreationDate = creationDate;
                else
                    item.CreationDate = null;

                DateTime loginDate;
                if (DateTime.TryParse(row[T.U(315)].ToString(), out loginDate))
                    item.LastLoginDate = loginDate;
                else
                    item.LastLoginDate = null;

                DateTime expires;
                // Courseware counts as active only if the expiry parses and is today or later; a
                // blank expiry counts as inactive.
                item.HasActiveCourseware = DateTime.TryParse(row[T.U(316)].ToString(), out expires) && expires >= DateTime.Today;
                // Any class count above zero marks the student as in a class.
                item.IsInClass = Convert.ToInt32(row[T.U(317)]) > 0;

                this.stkStudentsList.Children.Add(item);
            }
            ((Storyboard)this.Resources[T.U(318)]).Begin(this);
        }
        //=============================================================================================================================
        private void ShowNoReport()
        {
            // Invoke runs on the UI thread and waits for it. The message is shown, then
            // DialogResult is set to false, which closes the window with no list.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                MessageBox.Show(T.U(329), T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.DialogResult = false;
            });
        }
        //=============================================================================================================================
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // bolRemove is only compared with the remove radio button below. A null IsChecked does
            // not equal true, so in that case the T.U(321) confirmation text is chosen.
            bool bolRemove = true;
            List<string> deleteStudentGuids = new List<string>();
            bool bolNoStudentsSelected = true;
            //=========================================
            //  Generate a list of students to delete.
            foreach (UIElement ele in this.stkStudentsList.Children)
            {
                RemoveStudentCheckCtl studItem = ele as RemoveStudentCheckCtl;
                // Children that are not student check controls are skipped.
                if (studItem != null)
                {
                    if (studItem.IsChecked)
                    {
                        bolNoStudentsSelected = false;
                        deleteStudentGuids.Add(studItem.StudentGuid.ToString());
                    }
                }
            }
            //=========================================
            //  Make sure students were actually selected.
            if (bolNoStudentsSelected)
            {
                // With nothing checked the user is told, and the window stays open.
                MessageBox.Show(T.U(319), T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            //=================================
            //  Ask if sure to delete.
            if (MessageBox.Show(this.rdoRemoveStudents.IsChecked == bolRemove ? T.U(320) : T.U(321), T.U(24), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
            {
                //=================================
                //  Set up the parameters for the command.
                String selectedStudents = String.Join(T.U(78), deleteStudentGuids.ToArray());
                // The GUIDs are joined with the T.U(78) separator. The erase flag is T.U(322) when
                // the remove radio button is checked and T.U(70) otherwise; this is the same radio
                // button that chose the confirmation text.
                string strErase = IsChecked(this.rdoRemoveStudents) ? T.U(322) : T.U(70);

                //=================================
                //  Execute a web command to erase the students.
                Command cmd = new Command()
                {
                    CommandType = CommandType.EraseStudentsFromSchool,
                    Critical = true
                };

                cmd.SetParamByName(T.U(323), selectedStudents);
                cmd.SetParamByName(T.U(324), strErase);

                // The erase command is queued with no completion handler. The success message and
                // DialogResult true therefore follow right after queuing, before the server has
                // answered.
                DataClientQueue.Add(cmd);
                MessageBox.Show(T.U(325), T.U(24), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.DialogResult = true;
            }
        }
        //=============================================================================================================================
        private static bool IsChecked(ToggleButton rdoEraseStudents)
        {
            // A null IsChecked, the indeterminate state, counts as unchecked.
            return rdoEraseStudents.IsChecked.HasValue && rdoEraseStudents.IsChecked.Value;
        }
        //=============================================================================================================================
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        //=============================================================================================================================
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // Checking select-all sets every student check control at once, and unchecking it
            // clears them all.
            SetSelections(true);
        }
        //=============================================================================================================================
        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            SetSelections(false);
        }
        //=============================================================================================================================
        private void SetSelections(bool selected)
        {
            foreach (UIElement ele in this.stkStudentsList.Children)
            {
                RemoveStudentCheckCtl studItem = ele as RemoveStudentCheckCtl;
                if (studItem != null)
                {
                    studItem.IsChecked = selected;
                }
            }
        }
        //=============================================================================================================================
        private void rdoEraseStudents_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can be raised while InitializeComponent is still building the window, before
            // btnOK is assigned. The caption is therefore set only once the button exists.
            if (this.btnOK != null)
                this.btnOK.Content = T.U(326);
        }
        //=============================================================================================================================
        private void rdoRemoveStudents_Checked(object sender, RoutedEventArgs e)
        {
            if (this.btnOK != null)
                this.btnOK.Content = T.U(327);
        }

        private void RemoveStudentsConfirmationWind_Closing(object sender, CancelEventArgs e)
        {
            // This runs on every close, whether by OK or Cancel. The temporary report is deleted
            // on the server, at low priority, only if a name was received.
            if (!string.IsNullOrEmpty(mstrExcelDataFile))
            {
                Command cmd = new Command()
                {
                    CommandType = CommandType.DeleteTemporaryExcelReport,
                    Critical = true,
                    Priority = CommandPriority.Low
                };
                cmd.SetParamByName(T.U(305), mstrExcelDataFile);
                DataClientQueue.Add(cmd);
            }
        }
    }
}
