/*
 * Shows one user account's details and, for teacher accounts, a list of that teacher's classes as
 * ClassPanel children, along with action links supplied by the caller. For a teacher, the panel
 * listens to the teacher's class collection. When a request starts, the status text changes. When
 * a request completes, the work moves to the dispatcher and refreshPanel rebuilds the class list.
 * refreshPanel does nothing while commands are suspended, so SuspendCommands and ResumeCommands
 * bracket bulk updates, and ResumeCommands performs the deferred rebuild. Class actions (edit,
 * delete, clear and restore progress) are attached only when the current user may manage this
 * teacher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using DalviLin.Runtime;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for TeacherPanel.xaml
    /// </summary>

    public partial class TeacherPanel : UserControl, IDataPanel
    {
        /// <summary>
        /// Assigned only when the user's type is Teacher and null otherwise, which is why the
        /// destructor checks it before unsubscribing.
        /// </summary>
        readonly Teacher teacher;

        /// <summary>
        /// While true, refreshPanel returns at once: the class list is not rebuilt and the status
        /// text is not reset.
        /// </summary>
        bool commandsSuspended;

        /// <summary>
        /// Each caller-supplied action becomes a LinkLabel in spnActions. Passing suspendCommands
        /// as true makes the final refreshPanel call a no-op until ResumeCommands is called.
        /// </summary>
        public TeacherPanel(User u, bool suspendCommands, params Allador.Util.Action[] actions)
        {
            InitializeComponent();

            if (u.UserType == UserType.Teacher)
            {
                teacher = u.AsTeacher;
                // The class collection outlives this panel, so these subscriptions keep the panel
                // reachable until they are removed when the panel is unloaded.
                teacher.Classes.RequestItemsStarted += onUpdateStarted;
                teacher.Classes.RequestItemsCompleted += onUpdateComplete;
                Unloaded += (s, e) =>
                {
                    teacher.Classes.RequestItemsStarted -= onUpdateStarted;
                    teacher.Classes.RequestItemsCompleted -= onUpdateComplete;
                };
                // Loaded can fire again each time the panel re-enters the tree after Unloaded.
                // Removing the handlers before adding them keeps exactly one subscription per
                // handler. For example, the constructor's subscription followed by the first
                // Loaded still leaves one. The refresh then picks up class changes made while the
                // panel was unloaded.
                Loaded += (s, e) =>
                {
                    teacher.Classes.RequestItemsStarted -= onUpdateStarted;
                    teacher.Classes.RequestItemsCompleted -= onUpdateComplete;
                    teacher.Classes.RequestItemsStarted += onUpdateStarted;
                    teacher.Classes.RequestItemsCompleted += onUpdateComplete;
                    refreshPanel();
                };
            }
            // Assigned before the refresh at the end of the constructor so that the initial
            // refresh respects the caller's choice.
            commandsSuspended = suspendCommands;

            // refreshPanel and the class action handlers read the user back from DataContext, so
            // it must be set before the refresh below.
            DataContext = u;

            // This is a reference comparison with the account last chosen in ManageAccountLookup.
            if (ManageAccountLookup.SelectedAccount == u)
            {
                //Highlight in gold
                OuterGlowBitmapEffect o = new OuterGlowBitmapEffect();
                o.GlowColor = Color.FromRgb(255, 215, 0);
                o.GlowSize = 15;
                tblName.BitmapEffect = o;
            }

            // A professional user with no owner gets T.U(413) in place of UserTypeString. Every
            // other user shows UserTypeString. Either way the value sits between T.U(412) and
            // T.U(414).
            tblUserType.Text = T.U(412) + (u.IsProfessionalUser ? (u.Owner == null ? T.U(413) : u.UserTypeString) : u.UserTypeString) + T.U(414);
            // Any non-null Owner is cast to School. T.U(561) is chosen only for an owning school
            // that is not higher education; higher education and a missing owner both get
            // T.U(560).
            tblEstType.Text = u.Owner != null && !((School)u.Owner).HigherEd ? T.U(561) : T.U(560);
            tblOwner.Text = u.Owner != null ? u.Owner.Name : T.U(415);

            foreach (Allador.Util.Action action in actions)
            {
                // Tag stores the action so that the shared click handler can recover it from the
                // sender.
                LinkLabel l = new LinkLabel
                {
                    Tag = action,
                    Text = action.Title,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Width = double.NaN,
                    Height = double.NaN,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0)
                };

                l.Click += (sender, args) => 
                {
                    // The action is read from the clicked label's Tag, not from the loop variable.
                    // The handler receives this panel as sender and the panel's user as data
                    // context. An action with no handler does nothing when clicked.
                    Allador.Util.Action clicked = (Allador.Util.Action)((LinkLabel)sender).Tag;
                    if (clicked.ActionHandler != null)
                        clicked.ActionHandler(this, new ActionArgs(clicked, u));                                
                };

                spnActions.Children.Add(l);
            }
                
            // Collapsed when no actions were passed, so an empty action strip takes no space.
            spnActions.Visibility = spnActions.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            refreshPanel();
        }//constructor        

        //IDataPanel
        /// <summary>
        /// Suppresses the execution of commands during updating of the panel's content.
        /// </summary>
        public void SuspendCommands()
        {
            // A refresh already queued on the dispatcher is not cancelled; when it runs it simply
            // returns early.
            commandsSuspended = true;
        }//suspendCommands

        /// <summary>
        /// Stops the suppression of command executiong termed by SuspendCommands and refreshes the 
        /// content of the panel.
        /// </summary>
        public void ResumeCommands()
        {
            // The flag must be cleared first, because refreshPanel returns immediately while
            // suspended.
            commandsSuspended = false;
            refreshPanel();
        }//resumeCommands        

        /// <summary>
        /// Sets the visibility of an action to false.
        /// </summary>
        /// <param name="action"></param>
        public void HideAction(string action)
        {
            // Matches on the displayed title, so every link with that title is collapsed rather
            // than removed. The cast to LinkLabel holds because the constructor adds only
            // LinkLabels to spnActions.
            foreach (UIElement l in spnActions.Children)
            {
                if (((LinkLabel)l).Text == action)
                    l.Visibility = Visibility.Collapsed;
            }           
        }//hideAction

        /// <summary>
        /// Removes the class collection handlers when the panel is finalized. teacher is null for
        /// non-teacher users, hence the check.
        /// </summary>
        ~TeacherPanel()
        {
            if (teacher != null)
            {
                teacher.Classes.RequestItemsStarted -= onUpdateStarted;
                teacher.Classes.RequestItemsCompleted -= onUpdateComplete;
            }
        }//destructor
                
        /// <summary>
        /// Changes only the status text: true while a class request is running, false once
        /// refreshPanel has rebuilt the list.
        /// </summary>
        void startUpdate(bool updating)
        {
            tblStatus.Text = updating ? T.U(563) : T.U(562);                    
        }// startUpdate

        void refreshPanel()
        {
            if (!commandsSuspended)
            {
                // Cleared before rebuilding so that classes no longer in the collection disappear.
                // With a null DataContext the list stays empty.
                spnClasses.Children.Clear();

                if (DataContext != null)
                {
                    DalviLin.Data.User u = (DalviLin.Data.User)DataContext;

                    // Stays empty unless the permission check below passes, so ClassPanels for
                    // other viewers get no actions.
                    Allador.Util.Action[] cActions = new Allador.Util.Action[] { };

                    // Grants actions to the teacher themself, a SysAdmin, an organisation admin,
                    // or a school admin of the same school. Short-circuit evaluation means
                    // AsAcademicUser is read only when the first two tests fail.
                    if (DataContext == User.Current || User.Current.UserType == DalviLin.Data.UserType.SysAdmin || User.Current.AsAcademicUser.IsOrgAdmin || (User.Current.AsAcademicUser.IsSchoolAdmin && User.Current.AsAcademicUser.School == u.AsAcademicUser.School))                                        
                        cActions = new Allador.Util.Action[]
                        {
                            new Allador.Util.Action(T.U(69), editClass),  
                            new Allador.Util.Action(T.U(601), deleteClass),
                            new Allador.Util.Action(T.U(602), clearStudentProgress),
                            new Allador.Util.Action(T.U(603), restoreStudentProgress)
                        };
                    

                    // One ClassPanel per class, in collection order, all sharing the same cActions
                    // array.
                    foreach (DalviLin.Data.Class c in u.AsTeacher.Classes)
                    {
                        ClassPanel cp = new ClassPanel(c, cActions);
                        spnClasses.Children.Add(cp);
                    }//foreach
                }                    

                // Resets the status set by onUpdateStarted after every rebuild, closing the
                // start/complete pair.
                startUpdate(false);
            }            
        }//refreshPanel

        /// <summary>
        /// The teacher comes from this panel's DataContext and the class from the action's data
        /// context. The dialog is modal.
        /// </summary>
        private void clearStudentProgress(object sender, Allador.Util.ActionArgs args)
        {
            User t = (User)DataContext;
            DalviLin.Data.Class c = (DalviLin.Data.Class)args.DataContext;
            ClearStudentProgressWnd w = new ClearStudentProgressWnd(t, c);
            w.ShowDialog();
        }

        private void restoreStudentProgress(object sender, Allador.Util.ActionArgs args)
        {
            User t = (User)DataContext;
            DalviLin.Data.Class c = (DalviLin.Data.Class)args.DataContext;
            RestoreStudentProgressWnd w = new RestoreStudentProgressWnd(t, c);
            w.ShowDialog();
        }

        /// <summary>
        /// Static because it needs only the class from the action arguments.
        /// </summary>
        private static void editClass(object sender, Allador.Util.ActionArgs args)
        {
            ClassEditor w = new ClassEditor((DalviLin.Data.Class)args.DataContext);
            w.ShowDialog();            
        }//editClass

        private void deleteClass(object sender, Allador.Util.ActionArgs args)
        {
            User t = (User)DataContext;
            DalviLin.Data.Class c = (DalviLin.Data.Class)args.DataContext;
            // Button2 (No) is the default, so pressing Enter does not delete the class.
            if (System.Windows.Forms.MessageBox.Show(string.Format(T.U(432), c.Name), 
                                                                   T.U(24), 
                                                                   System.Windows.Forms.MessageBoxButtons.YesNo,
                                                                   System.Windows.Forms.MessageBoxIcon.Question,
                                                                   System.Windows.Forms.MessageBoxDefaultButton.Button2)
                                                                   == System.Windows.Forms.DialogResult.Yes)
            {
                // Deletion happens twice: a critical, blocking DeleteClass command keyed by the
                // class ID is queued, and the local object is also marked deleted and saved.
                Command cmd = new Command(); //deletes the class
                cmd.CommandType = CommandType.DeleteClass;
                cmd.Critical = true;
                cmd.Priority = CommandPriority.Blocking;
                cmd.SetParamByName("ClassID", c.ID.ToString());
                DataClientQueue.Add(cmd);

                c.Deleted = true;
                c.Save();
                t.AsTeacher.Classes.Refresh();
                // Redraws immediately instead of waiting for the collection's completion event.
                refreshPanel();
            }
        }//deleteClass

        /// <summary>
        /// BeginInvoke queues the status change on the panel's dispatcher, so the UI update runs on
        /// the thread that owns the panel whichever thread raised the event.
        /// </summary>
        private void onUpdateStarted(object sender, EventArgs args)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                startUpdate(true);                
            }));
        }//onUpdateStarted

        /// <summary>
        /// Also asynchronous, so the event source does not wait for the rebuild.
        /// </summary>
        private void onUpdateComplete(object sender, EventArgs args)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                refreshPanel();
            }));
        }//onUpdateComplete        
    }//TeacherPanel
}//Namespace
