/*
 * Shows one content source (CD, hard drive or web) and the courses installed from it. Update
 * resets the panel, fills the icon, title and path from the source type, then asks the source for
 * its installed course outline files. The callback moves onto the UI thread and adds a CoursePanel
 * for each known product whose outline file is in that list. The click handlers read the same
 * DataContext to open the install, uninstall or patch dialogs, and install and uninstall call
 * Update again so the list is rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using DalviLin.Data;
using Allador.Util;

namespace ObviRix.Setup 
{
    public partial class ContentSourcePanel : System.Windows.Controls.UserControl 
    {
        public ContentSourcePanel () 
        {
            InitializeComponent ();
        }

        /// <summary>
        /// A newly bound source triggers a full redraw of the panel.
        /// </summary>
        private void OnDataContextChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Update();
        }

        public void Update ()
        {
            // The cast expects a ContentSource; any other type throws InvalidCastException, and a
            // null DataContext fails when SourceType is read below.
            ContentSource contentSource = (ContentSource) this.DataContext;

            // While the course list loads, only the status text shows, and the old course panels
            // are cleared so a repeated Update does not append duplicates.
            this.StatusText.Visibility = Visibility.Visible;
            this.InstallLink.Visibility = Visibility.Collapsed;
            this.PatchLink.Visibility = Visibility.Collapsed;
            this.NoCoursesText.Visibility = Visibility.Collapsed;
            this.CourseList.Children.Clear();
            switch (contentSource.SourceType)
            {
                case ContentSourceType.CD:
                    this.SourceIcon.Source = new BitmapImage(new Uri("pack://application:,,,/ObviRix.Setup;component/src/Conduit.ico"));
                    this.SourceTitle.Text = "CD";
                    // A CD has no path to display.
                    this.SourcePath.Text = "";
                    break;
                case ContentSourceType.Harddrive:
                    this.SourceIcon.Source = new BitmapImage(new Uri("pack://application:,,,/ObviRix.Setup;component/src/Conduit.ico"));
                    this.SourceTitle.Text = "Hard Drive";
                    // An empty path is shown as "Temporary"; a path of "C:\Courses" shows "Path:
                    // C:\Courses".
                    this.SourcePath.Text = contentSource.Path.Length > 0 ? "Path: " + contentSource.Path : "Temporary";
                    break;
                case ContentSourceType.Network:
                    this.SourceIcon.Source = new BitmapImage(new Uri("pack://application:,,,/ObviRix.Setup;component/src/Conduit.ico"));
                    this.SourceTitle.Text = "Web";
                    // A Network of "host" and a Path of "courses" show "Network: host/courses".
                    this.SourcePath.Text = string.Format("Network: {0}/{1}", contentSource.Network, contentSource.Path);
                    break;
            }

            // The course list arrives through the callback, so the rest of the display is finished
            // there rather than here.
            contentSource.GetInstalledCourses(this.SourceCoursesAvailable);
        }

        private void SourceCoursesAvailable (IEnumerable<string> courseOutlineFiles)
        {
            // The callback may run off the UI thread, and WPF elements may only be changed on
            // their own thread, so the updates are queued on the dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
            (System.Action) delegate () 
            {
                // A null list shows the no-courses message and hides every link; an empty list
                // still shows the install link with no course panels.
                if (courseOutlineFiles != null)
                {
                    this.StatusText.Visibility = Visibility.Collapsed;
                    this.InstallLink.Visibility = Visibility.Visible;
                    this.NoCoursesText.Visibility = Visibility.Collapsed;
                    // Lower-cased keys make the match case-insensitive, and duplicate file names
                    // collapse into one entry.
                    Hashtable installed = new Hashtable();
                    foreach (string f in courseOutlineFiles) installed[f.ToLower()] = true;
                    // Panels appear in the order of Product.Products, not in the order of the
                    // returned files.
                    foreach (Product p in Product.Products)
                    {
                        if (installed.ContainsKey(p.OutlineFile.ToLower()))
                        {
                            CoursePanel cp = new CoursePanel(p);
                            cp.DetailsLink.Click += uninstall_Click;
                            this.CourseList.Children.Add(cp);
                        }
                    }

                    // Patching is offered only when at least one course matched.
                    this.PatchLink.Visibility = this.CourseList.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    this.StatusText.Visibility = Visibility.Collapsed;
                    this.InstallLink.Visibility = Visibility.Collapsed;
                    this.PatchLink.Visibility = Visibility.Collapsed;
                    this.NoCoursesText.Visibility = Visibility.Visible;
                }
            });
        }

        void uninstall_Click (object sender, EventArgs e)
        {
            ContentSource contentSource = (ContentSource) this.DataContext;
            string sourcePath = contentSource.ResolvedPath;
            // The clicked link's DataContext is cast to Product; a link bound to anything else
            // throws.
            Product p = (Product) (((FrameworkElement) sender).DataContext);
            if (System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to uninstall \"{0}\"?", p.Title), 
                "Uninstall?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                CourseUninstallWnd f = new CourseUninstallWnd(p.Title, p.OutlineFile, sourcePath, contentSource.SourceType, contentSource.Options);
                bool? cancelled = f.ShowDialog();
                // Only a true dialog result rebuilds the list; false or null leaves it unchanged.
                if (cancelled.HasValue && cancelled.Value) Update();
            }
        }

        void install_Click (object sender, EventArgs e)
        {
            ContentSource contentSource = (ContentSource) this.DataContext;
            string sourcePath = contentSource.ResolvedPath;
            CourseInstallWnd f = new CourseInstallWnd(null, sourcePath, contentSource);
            bool? cancelled = f.ShowDialog();
            if (cancelled.HasValue && cancelled.Value) Update();
        }
        

        void installPatches_Click (object sender, EventArgs e)
        {
            ContentSource contentSource = (ContentSource) this.DataContext;
            List<Product> installedProducts = new List<Product>();
            // The products come from the panels currently shown, so the patch dialog gets whatever
            // the last callback listed.
            foreach (FrameworkElement f in this.CourseList.Children) installedProducts.Add((Product) f.DataContext);

            InstallPatchWnd patchWnd = new InstallPatchWnd(contentSource, installedProducts);
            // Exceptions from the patch dialog are caught and discarded, and the course list is
            // not refreshed afterwards.
            try
            {
                patchWnd.ShowDialog();
            }
            catch
            {
            }
        }
    }
}
