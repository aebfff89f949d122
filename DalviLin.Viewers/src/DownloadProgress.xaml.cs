/*
 * A WPF control that shows the progress of a content retrieval reported through
 * ContentHandlerArgs. DoProgress ignores reports from any sender other than AcceptableSender. For
 * accepted reports it stores the args and a derived DownloadStatus under a lock, raises
 * PropertyChanged for CurrentStatus, then queues UpdateGUIWithCurrentArgs on the dispatcher. That
 * method reads the stored args under the same lock and sets the header, progress bar and text.
 * Only the latest args are kept, so several reports arriving before the dispatcher runs are shown
 * as one refresh of the newest.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Allador.Util;
using System.Threading;
using System.ComponentModel;

namespace DalviLin.Viewers
{
  public partial class DownloadProgress : UserControl, INotifyPropertyChanged
  {
    public enum DownloadStatus
    {
      None,
      Verifying,
      Unpacking,
      Downloading
    }

    public DownloadProgress()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Compared by reference in DoProgress, so if this is left null, only reports with a null
    /// sender pass.
    /// </summary>
    public object AcceptableSender { get; set; }

    public void DoProgress(object sender, ContentHandlerArgs args)
    {
      if (sender == AcceptableSender)
      {
        // Shares the lock with UpdateGUIWithCurrentArgs, so the UI thread never sees new args
        // paired with the old status.
        lock (this)
        {
          _currentArgs = args;

          if (args.RetrievalStatus == RetrievalStatus.InProgress)
          {
            // Verifying is the in-progress default when there is no download info, or no unzipping
            // file and zero bytes retrieved. An unzipping file wins over bytes retrieved.
            _currentStatus = DownloadStatus.Verifying;

            if (args.DownloadStatus != null)
            {
              if (args.DownloadStatus.Value.UnzippingFile != null)
                _currentStatus = DownloadStatus.Unpacking;
              else if (args.DownloadStatus.Value.BytesRetrieved > 0)
                _currentStatus = DownloadStatus.Downloading;
            }
          }
          else _currentStatus = DownloadStatus.None;

          // Raised on the reporting thread while the lock is held, before the UI refresh is
          // queued.
          if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("CurrentStatus"));
        }

        // Update the UI w/ current args.
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(UpdateGUIWithCurrentArgs));
      }
    }

    /// <summary>
    /// Trim drops the line break when the status part is empty, e.g. "Verifying File\r\n" becomes
    /// "Verifying File".
    /// </summary>
    public static string GenerateDownloadProgressString(ContentHandlerArgs args)
    {
      if (args.RetrievalStatus == RetrievalStatus.InProgress)
        return (GetDownloadHeader(args) + "\r\n" + GetDownloadStatus(args)).Trim();
      else return String.Empty;
    }

    DownloadStatus _currentStatus;
    public DownloadStatus CurrentStatus
    {
      get { return _currentStatus; }
    }

    static string GetDownloadHeader(ContentHandlerArgs a)
    {
      var header = "Verifying ";

      if (a.DownloadStatus != null)
      {
        if (a.DownloadStatus.Value.UnzippingFile != null)
          header = "Unpacking ";
        else if (a.DownloadStatus.Value.BytesRetrieved > 0)
          header = "Downloading ";
      }

      // The case is ignored, so "intro.WMV" gives ".wmv" and the header "Video".
      switch (Path.GetExtension(a.ContentPath).ToLower())
      {
        case ".smi": header += "Captioning"; break;
        case ".mnu": header += "Video Menu"; break;
        case ".text":
        case ".txt":
        case ".html":
        case ".htm": header += "Document"; break;
        case ".wmv":
        case ".avi": header += "Video"; break;
        case ".jpg":
        case ".png": header += "Image"; break;
        case ".zip":
          // The prefix is tested against the whole path, so "sims/lab1.zip" matches but
          // "data/sims1.zip" falls through to "Package".
          if (a.ContentPath.ToLower().StartsWith("sims"))
            header += "Lab Package";
          else if (a.ContentPath.ToLower().StartsWith("questions"))
            header += "Exam Package";
          else
            header += "Package";
          break;
        default: header += "File"; break;
      }

      // Only the last segment of Title is kept, e.g. Title "units/3" on a video download gives
      // "Downloading Video (Section 3)".
      return header + (String.IsNullOrEmpty(a.Title) ? "" : " (Section " + Path.GetFileName(a.Title) + ")");
    }

    public static string GetDownloadStatus(ContentHandlerArgs args)
    {
      if (args.DownloadStatus != null && args.DownloadStatus.Value.UnzippingFile != null)
        return "Unpacking file: " + args.DownloadStatus.Value.UnzippingFile;
      else if (args.DownloadStatus != null && args.DownloadStatus.Value.TotalBytes > 0)
      {
        var ds = args.DownloadStatus.Value;

        // The speed is omitted when KBps is 0. Time remaining is added only when an estimate
        // exists, is above MinValue and its Hours component is under 4.
        return
          DataStrings.GetDataSizeString(ds.BytesRetrieved) + " of " +
          DataStrings.GetDataSizeString(ds.TotalBytes) + " (" + ds.PercentDownloaded + "%) " +
          (ds.KBps > 0 ? ds.KBps + " KBps" : "") +
          (ds.EstimatedTimeRemaining != null && ds.EstimatedTimeRemaining.Value > TimeSpan.MinValue && ds.EstimatedTimeRemaining.Value.Hours < 4 ? "\nTime Remaining: " + DataStrings.GetTimeSpanString(ds.EstimatedTimeRemaining.Value) : "");
      }
      else return string.Empty;
    }

    /// <summary>
    /// Runs on the UI thread and shows whatever args are stored now, not the args from the call
    /// that queued it.
    /// </summary>
    void UpdateGUIWithCurrentArgs()
    {
      lock (this)
      {
        if (_currentArgs != null)
        {
          // Update current status w/ file
          if (_currentArgs.RetrievalStatus == RetrievalStatus.InProgress)
          {
            filename.Text = GetDownloadHeader(_currentArgs);

            if (_currentArgs.DownloadStatus != null && _currentArgs.DownloadStatus.Value.UnzippingFile != null)
            { // Unzipping
              // The bar reads UnzipProgress on a 0 to 100 scale.
              progressbar.Maximum = 100;
              progressbar.Value = _currentArgs.DownloadStatus.Value.UnzipProgress;

              progresstext.Text = GetDownloadStatus(_currentArgs);
              progresstext.Visibility = System.Windows.Visibility.Visible;
            }
            else if (_currentArgs.DownloadStatus != null && _currentArgs.DownloadStatus.Value.TotalBytes > 0)
            { // Downloading a file
              // The bar fraction is bytes over total, e.g. 250 of 1000 bytes fills a quarter.
              progressbar.Maximum = _currentArgs.DownloadStatus.Value.TotalBytes;
              progressbar.Value = _currentArgs.DownloadStatus.Value.BytesRetrieved;

              progresstext.Text = DownloadProgress.GetDownloadStatus(_currentArgs);
              progresstext.Visibility = System.Windows.Visibility.Visible;
            }
            else
            { // Other Progress
              progressbar.Value = 0;
              progressbar.Maximum = 1;
              progresstext.Text = "";
              // Hidden rather than Collapsed, so the text keeps its layout space while empty.
              progresstext.Visibility = System.Windows.Visibility.Hidden;
            }


            // Show if something is downloading.
            Visibility = System.Windows.Visibility.Visible;
          }
          else Visibility = System.Windows.Visibility.Hidden;
        }        
        else Visibility = System.Windows.Visibility.Hidden;
      }
    }

    /// <summary>
    /// Only the most recent report is kept, and every read or write happens under lock(this).
    /// </summary>
    ContentHandlerArgs _currentArgs;

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
