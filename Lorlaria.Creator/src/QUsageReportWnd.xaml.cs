/*
 * Builds a report of which other exams use the questions stored in the currently open exam. On
 * first activation, Work runs off the UI thread. It scans the open exam's folder and all its
 * subfolders for .exam files and loads each one except the open exam. For each question id, it
 * collects the exams whose references point at a file with the open exam's name. Progress updates
 * and the finished dictionary are passed back to the UI thread through the Dispatcher, where
 * ShowUsage writes one section per question group into ReportBox and then hides the progress bar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using DalviLin.Controls;
using Lorlaria.Data;
using Lorlaria.Viewer;

namespace Lorlaria.Creator
{
  /// <summary>
  /// Interaction logic for QUsageReportWnd.xaml
  /// </summary>
  public partial class QUsageReportWnd : Window
  {
    public QUsageReportWnd()
    {
      InitializeComponent();
      WindowUtils.FixBorderlessWindow(this, 19, false, null, null, CloseImage);
    }

    private void OnCloseImageMouseDown(object a, MouseButtonEventArgs b)
    {
      DialogResult = false;
    }

    /// <summary>
    /// Activated fires every time the window regains focus, so this flag limits the scan to the
    /// first activation.
    /// </summary>
    private bool WorkerStarted;

    private void OnActivated(object a, EventArgs b)
    {
      if (WorkerStarted)
        return;

      WorkerStarted = true;
      ThreadStart f = Work;
      // Runs Work on a thread-pool thread; OnWorkComplete gets the same delegate back as
      // AsyncState to end the call.
      f.BeginInvoke(OnWorkComplete, f);
    }

    private void OnCloseButtonClick(object a, RoutedEventArgs b)
    {
      DialogResult = false;
    }

    private static void OnWorkComplete(IAsyncResult a)
    {
      try
      {
        // EndInvoke rethrows any exception Work raised, and the catch below discards it.
        if (a.IsCompleted)
          ((ThreadStart)a.AsyncState).EndInvoke(a);
      }
      catch
      {
        // ignore
      }
    }

    private void Work()
    {
      string examFilename = Exam.Current.Filename;
      string examFilenameAlt = Path.GetFileName(examFilename);
      string examPath = Path.GetDirectoryName(examFilename);

      List<string> allExamFilenames = new List<string>();
      GetAllExamFilenames(examPath, allExamFilenames);

      Dictionary<Guid, List<string>> usagedict = new Dictionary<Guid, List<string>>();

      int examcount = 0;

      foreach (string filename in allExamFilenames)
      {
        // The open exam is skipped by a case-insensitive comparison of the full path.
        if (string.Compare(filename, examFilename, true) == 0)
          continue;

        using (Exam exam = Exam.Load(filename, false))
        {
          foreach (QuestionGroup group in exam.QuestionGroups)
          {
            foreach (QuestionReference question in group.Questions)
            {
              // Only the file name is compared, case-insensitively, so a reference to a same-named
              // exam in another folder also counts.
              if (question.File != null && string.Compare(Path.GetFileName(question.File.Filename), examFilenameAlt, true) == 0)
              {
                List<string> usage;
                if (!usagedict.TryGetValue(question.QuestionId, out usage))
                {
                  usage = new List<string>();
                  usagedict[question.QuestionId] = usage;
                }
                usage.Add(Path.GetFileName(filename) + "（使用情境：" + question.UsageString + "）");
              }
            }
          }
        }

        examcount++;
        // The maximum is one less than the file count because the open exam is skipped; for
        // example, 5 files give a maximum of 4, and the second exam processed sets the value to 2.
        SetProgress(examcount, allExamFilenames.Count - 1);
      }

      Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { ShowUsage(usagedict); }));
    }

    private void ShowUsage(Dictionary<Guid, List<string>> usagedict)
    {
      foreach (QuestionGroup group in Exam.Current.QuestionGroups)
      {
        ReportBox.AppendText(string.Format("[{0}]\r", group.Name));

        bool hasfile = false;

        foreach (QuestionReference question in group.Questions)
        {
          // Only questions with a null File are reported, each looked up by QuestionId; hasfile
          // records whether the group has any such question.
          if (question.File == null)
          {
            hasfile = true;
            ReportBox.AppendText(string.Format("＊外部題目『{0}』被以下試卷使用：\r", question.QuestionNameString));
            List<string> users;
            if (usagedict.TryGetValue(question.QuestionId, out users))
            {
              foreach (string user in users)
                ReportBox.AppendText(string.Format(" - {0}\r", user));
            }
            else
              ReportBox.AppendText("  （沒有試卷使用本題目）\r");
          }
        }

        if (!hasfile)
          ReportBox.AppendText(string.Format("（本群組所有題目都在此試卷內，不需考慮是否被外部試卷引用）\r"));
      }

      Progress.Visibility = Visibility.Collapsed;
    }

    private void SetProgress(int value, int max)
    {
      // Copies the arguments into locals that the queued delegate captures, so the bar is updated
      // on the UI thread.
      QUsageReportWnd that = this;
      int mvalue = value, mmax = max;

      Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
      {
        that.Progress.Maximum = mmax;
        that.Progress.Value = mvalue;
      }));
    }

    private static void GetAllExamFilenames(string path, List<string> examFilenames)
    {
      foreach (string file in Directory.GetFiles(path, "*.exam"))
        examFilenames.Add(file);

      // Recurses depth-first, so a folder's own files are listed before those of its subfolders.
      foreach (string folder in Directory.GetDirectories(path))
        GetAllExamFilenames(folder, examFilenames);
    }
  }
}
