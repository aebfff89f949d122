/*
 * Modal window that changes which of a school's classes a student is enrolled in. Loading is a
 * chain of one-shot subscriptions. The school's classes are refreshed and copied into unenrolled,
 * then the student's classes are refreshed and moved into enrolled, and each step resumes on the
 * dispatcher. Two collection panels then move classes between the lists locally. Saving sends one
 * command with the full enrolled ID list; on success it refreshes the student's classes and closes
 * with a true result, and the window cannot be closed during a save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

using Allador.Util;

using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
    public partial class EnrollTool : Window
    {
        #region Private Fields
        /// <summary>
        /// True from the start of a save until it fails or finishes; Window_Closing cancels any
        /// close while it is set.
        /// </summary>
        private bool _doingWork;
        /// <summary>
        /// The two lists split the school's classes between them; AddItem and RemoveItem move a
        /// class across, and the save sends only enrolled.
        /// </summary>
        private readonly List<Class> unenrolled = new List<Class>();
        private readonly List<Class> enrolled = new List<Class>();
        private readonly School school;
        private readonly User user;
        #endregion

        #region Public Constructors
        public EnrollTool(User student)
        {
            InitializeComponent();

            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, closeSmall);

            this.DataContext = student;
            user = student;
            school = student.AsAcademicUser.School;
            // The constructor only starts loading; the lists stay empty until both fetches
            // complete.
            EnrollTool_BeginGetItems();
        }
        #endregion

        #region Private Methods

        private void EnrollTool_BeginGetItems()
        {
            // Subscribing before Refresh ensures the completion event cannot be missed.
            school.Classes.RequestItemsCompleted += new EventHandler(EnrollTool_EndGetItems);
            school.Classes.Refresh();
        }

        private void EnrollTool_EndGetItems(object o, EventArgs a)
        {
            // Unsubscribing makes the handler one-shot, so later refreshes of the school's classes
            // do not restart the chain.
            school.Classes.RequestItemsCompleted -= new EventHandler(EnrollTool_EndGetItems);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(EnrollTool_EndClassesFetch));
        }

        private void EnrollTool_BeginUserClassesFetch(object o, EventArgs a)
        {
            // This is the completion handler for the student's class refresh; it detaches itself
            // and hands off to the dispatcher.
            user.AsStudent.Classes.RequestItemsCompleted -= new EventHandler(EnrollTool_BeginUserClassesFetch);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(EnrollTool_EndUserClassesFetch));
        }

        private void EnrollTool_EndClassesFetch()
        {
            // Every school class starts as unenrolled; the student's classes are moved out in the
            // next step.
            foreach (Class c in school.Classes)
                unenrolled.Add(c);
            user.AsStudent.Classes.RequestItemsCompleted += new EventHandler(EnrollTool_BeginUserClassesFetch);
            user.AsStudent.Classes.Refresh();
        }

        private void EnrollTool_EndUserClassesFetch()
        {
            foreach (Class c in user.AsStudent.Classes)
            {
                // Remove takes out the first equal class; a student class missing from the school
                // list is still added to enrolled.
                unenrolled.Remove(c);
                enrolled.Add(c);
            }
            EnrollTool_ShowClasses();
        }

        private void EnrollTool_ShowClasses()
        {
            // classesAvailable shows the enrolled list with a remove link, and classesEnrolled
            // shows the unenrolled list with an enroll link. Each delegate returns a fresh array
            // of its current list, so a panel refresh picks up moves.
            classesAvailable.Child = new CollectionPanel(new ManagedCollection<Class>(CommandType.None, "", delegate() { return enrolled.ToArray(); }), typeof(ClassWithTeacherPanel), new Action("management console.enroll.remove from class", new ActionHandler(RemoveItem)));
            classesEnrolled.Child = new CollectionPanel(new ManagedCollection<Class>(CommandType.None, "", delegate() { return unenrolled.ToArray(); }), typeof(ClassWithTeacherPanel), new Action("management console.enroll.enroll in class", new ActionHandler(AddItem)));
            statusMessage.Visibility = Visibility.Collapsed;
        }

        private void RemoveItem(object sender, ActionArgs dca)
        {
            // Moves the class back to unenrolled and re-sorts it, then refreshes both panels.
            unenrolled.Add((Class)dca.DataContext);
            unenrolled.Sort();
            enrolled.Remove((Class)dca.DataContext);
            ((CollectionPanel)classesEnrolled.Child).Refresh(dca.DataContext);
            ((CollectionPanel)classesAvailable.Child).Refresh();
        }

        private void AddItem(object sender, ActionArgs dca)
        {
            // Mirror of RemoveItem: moves the class into enrolled, re-sorts it and refreshes both
            // panels.
            enrolled.Add((Class)dca.DataContext);
            enrolled.Sort();
            unenrolled.Remove((Class)dca.DataContext);
            ((CollectionPanel)classesAvailable.Child).Refresh(dca.DataContext);
            ((CollectionPanel)classesEnrolled.Child).Refresh();
        }

        private void LaunchSiteClicked(object sender, RoutedEventArgs e)
        {
            // Locks the window before queuing so it cannot be closed or resubmitted while the
            // command runs.
            _doingWork = true;
            btnShowMembership.IsEnabled = false;
            btnCancel.IsEnabled = false;
            statusMessage.Text = "management console.enroll.message.save changes";
            statusMessage.Visibility = Visibility.Visible;

            Command c = new Command();
            c.Critical = true;
            c.Priority = CommandPriority.Immediate;
            c.CommandType = CommandType.EnrollUserInClass;
            c.SetParamByName("management console.enroll.param.user id", user.ID.ToString());
            // IDs are joined with commas and the trailing comma is trimmed: classes 3 and 7 give
            // "3,7", and no enrolled classes give an empty string.
            StringBuilder ids = new StringBuilder();
            foreach (Class cls in enrolled)
                ids.Append(cls.ID + ",");
            c.SetParamByName("management console.enroll.param.enrolled ids", ids.ToString().TrimEnd(','));

            // Both outcomes are passed to the dispatcher because the window's controls must be
            // updated on its own thread.
            DataClientQueue.Add(c, delegate(Command cmd)
            {
                // Only success continues; on failure the window is unlocked and the status is shown.
                if (cmd.Status == CommandStatus.Succeeded)
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(EnrollTool_SaveSuccess));
                else
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate() { EnrollTool_SaveFailed(cmd); }));
            });
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; Window_Closing still cancels this while a
            // save is running.
            this.DialogResult = false;
        }

        private void EnrollTool_SaveFailed(Command cmd)
        {
            _doingWork = false;
            btnShowMembership.IsEnabled = true;
            btnCancel.IsEnabled = true;
            // Shows the command's status name as the error text.
            statusMessage.Text = cmd.Status.ToString();
            statusMessage.Visibility = Visibility.Visible;
        }

        private void EnrollTool_SaveSuccess()
        {
            // Closing waits for this refresh of the student's classes to complete.
            user.AsStudent.Classes.RequestItemsCompleted += new EventHandler(EnrollTool_AfterSaveGetItems);
            user.AsStudent.Classes.Refresh();
        }

        private void EnrollTool_AfterSaveGetItems(object o, EventArgs a)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(EnrollTool_CloseAfterSave));
        }

        private void EnrollTool_CloseAfterSave()
        {
            // _doingWork is cleared before DialogResult is set because setting it closes the
            // window, and Window_Closing would otherwise cancel the close.
            user.AsStudent.Classes.RequestItemsCompleted -= new EventHandler(EnrollTool_AfterSaveGetItems);
            _doingWork = false;
            this.DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = _doingWork;
        }
        #endregion
    }
}
