/*
 * Exports each *.pexam file in a chosen source folder to a same-named .txt file in a chosen output
 * folder, running the export on a background thread and showing progress in a progress bar. The
 * constructor fills both folder boxes from stored settings. The Export handler checks both
 * folders, saves them back as settings, disables the window and starts the worker. The worker
 * reads its paths from those saved settings and swaps the shared ExamData.Current to each loaded
 * exam, restoring the previous one afterwards. When the worker ends, the dialog closes with its
 * result.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using ExamData = Lorlaria.Data.Exam;

namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for ExportExamsWnd.xaml
    /// </summary>
    public partial class ExportExamsWnd : Window
    {
        public ExportExamsWnd()
        {
            InitializeComponent();
            DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 28, false, null, null, logoImage);
            // A missing setting becomes empty text, so the length checks in btnExport_Click see an
            // empty box rather than null.
            sourceFolderBox.Text = DalviLin.Data.LocalDB.Current.GetSetting("Lorlaria_Exams_Folder") ?? "";
            targetFolderBox.Text = DalviLin.Data.LocalDB.Current.GetSetting("Lorlaria_Exams_Export_Folder") ?? "";
        }

        #region Control Event Handlers
        void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (sourceFolderBox.Text.Length == 0 || !Directory.Exists(sourceFolderBox.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show("Input folder must be specified and must exist.",
                    "Not Ready", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation);
                sourceFolderBox.Focus();
            }
            else if (targetFolderBox.Text.Length == 0 || !Directory.Exists(targetFolderBox.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show("Output folder must be specified and must exist.",
                    "Not Ready", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation);
                targetFolderBox.Focus();
            }
            else
            {
                // Saving must come before the worker starts, because the worker reads its folders
                // back from these settings rather than from the text boxes.
                DalviLin.Data.LocalDB.Current.SetSetting("Lorlaria_Exams_Folder", sourceFolderBox.Text.Trim());
                DalviLin.Data.LocalDB.Current.SetSetting("Lorlaria_Exams_Export_Folder", targetFolderBox.Text.Trim());

                // Disabling the whole window blocks a second export and any edits to the folder
                // boxes while the worker runs. Nothing re-enables it, because the callback closes
                // the dialog.
                IsEnabled = false;

                ThreadStart ts = new ThreadStart(() =>
                {
                    string basePath = DalviLin.Data.LocalDB.Current.GetSetting("Lorlaria_Exams_Folder"),
                        outFolder = DalviLin.Data.LocalDB.Current.GetSetting("Lorlaria_Exams_Export_Folder");

                    // The previous current exam is kept so that the finally block can restore it
                    // whether the loop completes or throws.
                    var lcurrent = ExamData.Current;

                    try
                    {
                        // GetFiles with only a pattern searches the top folder only, so exams in
                        // subfolders are not exported.
                        var files = Directory.GetFiles(basePath, "*.pexam");
                        // Controls may only be touched on the UI thread, so every progress update
                        // is posted through the Dispatcher.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => progressBar.Maximum = files.Length));
                        int exported = 0;

                        // A file that fails to load or export is skipped by the empty catch and is
                        // not counted. For example, 10 files with 2 failures leave the bar at 8 of
                        // 10, and the dialog still reports success.
                        foreach (string fn in files)
                            try
                            {
                                var oexam = ExamData.Load(fn, true);
                                ExamData.Current = oexam;
                                oexam.ExportAsText(Path.Combine(outFolder, Path.ChangeExtension(Path.GetFileName(fn), "txt")));
                                exported++;
                                // The lambda captures the variable exported, not its value at
                                // posting time, so a queued update may show a later count.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => progressBar.Value = exported));
                            }
                            catch { }
                    }
                    finally
                    {
                        ExamData.Current = lcurrent;
                    }
                });
                // The delegate runs on a thread-pool thread. The callback ends the call through the
                // delegate passed as state and closes the dialog on the UI thread, with a true
                // result only when the call ended without an error.
                ts.BeginInvoke(new AsyncCallback((res) =>
                {
                    if (res.IsCompleted)
                    {
                        bool ok = true;
                        try { ((ThreadStart)res.AsyncState).EndInvoke(res); }
                        catch { ok = false; }
                        Dispatcher.BeginInvoke(new ThreadStart(() => DialogResult = ok));
                    }
                }), ts);
            }
        }

        /// <summary>
        /// This only closes the dialog. During an export it cannot be clicked, because the window
        /// is disabled.
        /// </summary>
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void btnInFolder_Click(object sender, RoutedEventArgs e)
        {
            // The browser opens at whatever path is currently in the box, which is initially the
            // saved setting.
            var dlg = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = sourceFolderBox.Text };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                sourceFolderBox.Text = dlg.SelectedPath;
        }

        void btnOutFolder_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = targetFolderBox.Text };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                targetFolderBox.Text = dlg.SelectedPath;
        }
        #endregion
    }
}
