/*
 * Copies course content from a CD/DVD source to a folder on a local fixed drive by running an
 * install window. DoCopy asks the user for a target folder, accepts it only if its root matches a
 * fixed drive, and builds a directory-only content source. InstallDiscsToSpecificPath does the
 * same with a given path. Both show the status text and hide the copy options while the modal
 * install window runs, rebuild the course browser's content sources on success, and then restore
 * the panel.
 */
namespace DalviLin.Courses {
   using System;
   using System.IO;
   using System.Reflection;
   using System.Windows;
   using System.Windows.Controls;
   using DalviLin.Data;
   using DalviLin.Runtime;
   using ObviRix.Setup;
   using Allador.Util;
   using DalviLin.Controls;

   public partial class CopyDiskCtl : UserControl {

      public CopyDiskCtl() {
         InitializeComponent();
      }

      private void ButtonClickHandler(object sender, EventArgs e) {
         this.DoCopy(false);
      }

           /// <summary>
           /// Hiding by opacity keeps the panel's layout space; disabling it as well stops the
           /// invisible panel from taking input.
           /// </summary>
           public void AllowPreventCopyToHD(bool allow)
           {
               this.CopyOptionsPanel.Opacity = allow ? 100 : 0;
               this.CopyOptionsPanel.IsEnabled = allow;
           }

      public void DoCopy(bool forceUpdates) {
          ContentSource CurrentSource = ContentRetriever.CurrentSource;
          // The folder dialog opens only for a CD/DVD source that has an alternate path set; in
          // any other case the method does nothing.
          if(CurrentSource != null && CurrentSource.SourceType == ContentSourceType.CdDvd && !String.IsNullOrEmpty(CurrentSource.AlternatePath)) {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                fbd.Description = "Please select the folder where you would like the CD/DVD content to be placed. (The default installation folder is currently selected.)";
                // Starts one level above the folder holding the running assembly, so
                // C:\App\bin\X.dll preselects C:\App.
                fbd.SelectedPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                if(fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    bool bMatched = false;
                    // GetPathRoot on D:\Courses gives D:\, the same form as DriveInfo.Name. The
                    // match ignores case, and UNC roots match no drive, so they are rejected.
                    string path = Path.GetPathRoot(fbd.SelectedPath);

                    foreach (DriveInfo di in DriveInfo.GetDrives()) {
                        if (di.DriveType == DriveType.Fixed) {
                            if (string.Compare (di.Name, path, true) == 0)
                            {
                                bMatched = true;
                                break;
                            }
                        }
                    }
                    if (bMatched)
                    {
                        // The outline file path comes from shared runtime data and is cast to
                        // string.
                        string filePath = (string)RuntimeData.GetData( "CURRENT_OUTLINEFILE");
                        ContentSource copySource;


                      copySource = new ContentSource();
                      copySource.SourceType = ContentSourceType.DirectoryPathOnly; 
                      copySource.Path = fbd.SelectedPath;
                      copySource.ResolvedPath = copySource.Path;

            CourseInstallWnd wnd = new CourseInstallWnd(filePath, fbd.SelectedPath, copySource);
                        // Passes the caller's choice through; the button handler always passes
                        // false.
                        wnd.ForceUpdates = forceUpdates;
            this.StatusText.Visibility = Visibility.Visible;
            this.CopyOptionsPanel.Visibility = Visibility.Hidden;
                        // ShowDialog blocks until the install window closes; a false or null
                        // result skips the rebuild.
                        bool? result = wnd.ShowDialog();
            if (result != null && result.Value == true)
                if (StatusText.Visibility == Visibility.Visible)
                    CourseBrowserCtl.RebuildContentSources();
                        this.StatusText.Visibility = Visibility.Hidden;
            this.CopyOptionsPanel.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show( "The location you has specified is not valid for this purpose.\r\n\r\n" +
                            "Only local hard drives can be used as a replacement for CD/DVD content storage.", "LabSim", System.Windows.Forms.MessageBoxButtons.OK, 
                            System.Windows.Forms.MessageBoxIcon.Warning);
                    }

                }
            }
            
      }


    /// <summary>
    /// Uses the path as given, with no folder prompt, no source-type check and no fixed-drive
    /// check.
    /// </summary>
    public void InstallDiscsToSpecificPath(string path)
    {
      string filePath = (string)RuntimeData.GetData("CURRENT_OUTLINEFILE");
      ContentSource copySource;

      copySource = new ContentSource();
      copySource.SourceType = ContentSourceType.DirectoryPathOnly; 
      copySource.Path = path;
      copySource.ResolvedPath = copySource.Path;

      CourseInstallWnd wnd = new CourseInstallWnd(filePath, path, copySource);
      // Updates are never forced on this path.
      wnd.ForceUpdates = false;
      this.StatusText.Visibility = Visibility.Visible;
      this.CopyOptionsPanel.Visibility = Visibility.Hidden;
      bool? result = wnd.ShowDialog();
      if (result != null && result.Value == true)
        if (StatusText.Visibility == Visibility.Visible)
          CourseBrowserCtl.RebuildContentSources();
      this.StatusText.Visibility = Visibility.Hidden;
      this.CopyOptionsPanel.Visibility = Visibility.Visible;
    }
  }
}
