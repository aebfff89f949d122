/*
 * Lets the user choose a folder on a fixed local drive and opens a course install window that
 * treats that folder as a local content source. If the install window returns true, the client
 * containers are refreshed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using DalviLin.Runtime;
using Allador.Util;

namespace ObviRix.Setup
{
    /// <summary>
    /// Interaction logic for LocalSourcePromptPanel.xaml
    /// </summary>
    public partial class LocalSourcePromptPanel : UserControl
    {
        public LocalSourcePromptPanel()
        {
            InitializeComponent();
        }

        private void lnkInstallLocally_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "Browse to a folder that is out of the course directory, but located on the same drive";
            // The starting folder is two directory levels above the executing assembly's file,
            // which is the parent of the folder holding the assembly.
            dlg.SelectedPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // For "C:\Courses\X" this gives "C:\". That is the same form as DriveInfo.Name, so the
            // two are compared case-insensitively. Only drives of type Fixed are considered, so a
            // folder on a removable or network drive is rejected.
            string volumeName = Path.GetPathRoot(dlg.SelectedPath);
            bool validDrive = false;
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.DriveType != DriveType.Fixed)
                    continue;

                if (String.Compare(di.Name, volumeName, true) == 0)
                {
                    validDrive = true;
                    break;
                }
            }
            if (validDrive)
            {
                ContentSource cs = new ContentSource();
                cs.SourceType = ContentSourceType.Local;
                cs.Path = dlg.SelectedPath;
                cs.ResolvedPath = dlg.SelectedPath;
                // Path and ResolvedPath are both set to the chosen folder, and the window also
                // receives that folder directly.
                CourseInstallWnd window = new CourseInstallWnd(null, dlg.SelectedPath, cs);
                bool? result = window.ShowDialog();
                if (result.HasValue && result.Value == true)
                    ClientUI.RefreshContainers();
            }
            else
                System.Windows.Forms.MessageBox.Show("The selected source path is not valid.", ClientApp.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }
}
