/*
 * Shows one student account as a panel: header titles taken from the owning establishment, a row
 * of link labels built from the caller's actions, and one ClassPanel for each of the student's
 * classes. UpdateUI rebuilds the class list whenever the student's class collection reports a
 * finished request. When a request starts, the busy label switches to refreshing text. Both
 * collection handlers post their work to the Dispatcher, and their subscriptions are kept in step
 * with Loaded and Unloaded. Class actions queue Commands on DataClientQueue and report outcomes in
 * message boxes, while SuspendCommands freezes the list until ResumeCommands.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Action = Allador.Util.Action;
using Res = ObviRix.ManagementConsole;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using System.Threading;
using Allador.Util;
using System.Windows.Threading;

namespace ObviRix.ManagementConsole
{
    public partial class StudentPanel : UserControl, IDataPanel
    {
        /// <summary>
        /// While true, UpdateUI leaves both the class list and the busy label untouched; set by the
        /// constructor and toggled by SuspendCommands and ResumeCommands.
        /// </summary>
        bool commandsSuspended;
        /// <summary>
        /// Student shown here, kept so the Loaded, Unloaded and finalizer code reach the same class
        /// collection the constructor subscribed to.
        /// </summary>
        User user;

        public StudentPanel(User u, bool suspendCommands, params Action[] actions)
	    {
            InitializeComponent();
            user = u;
            // Highlights the name with a glow when this user is the account currently selected in
            // ManageAccountLookup.
            if (ManageAccountLookup.SelectedAccount == u)
            {
                OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
                glow.GlowColor = Color.FromRgb(255, 215, 0);
                glow.GlowSize = 15;
                nameLabel.BitmapEffect = glow;
            }

            title0.Text = Res.TS.Student;
            // Middle title reads school years when the owner is a School that is not higher
            // education, and semesters when it is higher education or there is no owner; a
            // non-null Owner is cast to School, so it must be one.
            title1.Text = (u.Owner != null && !((School)u.Owner).HigherEd) ? Res.TS.SchoolYears : Res.TS.Semesters;
            title2.Text = (u.Owner != null) ? u.Owner.Name : Res.TS.Unknown;
            commandsSuspended = suspendCommands;
            DataContext = u;
            // Each action becomes a LinkLabel whose Tag holds the Action; the click handler reads
            // it back from the sender and passes the shown user u as the ActionArgs data context,
            // and an action with no handler does nothing when clicked.
            foreach (Action a in actions)
            {
                LinkLabel ll = new LinkLabel();
                ll.Tag = a;
                ll.Text = a.Title;
                ll.HorizontalAlignment = HorizontalAlignment.Left;
                // NaN lets WPF size the label to its content.
                ll.Width = Double.NaN;
                ll.Height = Double.NaN;
                ll.Margin = new Thickness(0, 0, 0, 0);
                ll.Padding = new Thickness(0, 0, 0, 0);
                ll.Click += delegate(object sender, EventArgs e)
                {
                    Action action = (Action)((LinkLabel)sender).Tag;
                    if (action.ActionHandler != null)
                        action.ActionHandler(this, new ActionArgs(action, u));
                };
                linkLabelPanel.Children.Add(ll);
            }
            // With no actions the link row is collapsed so it takes no space.
            linkLabelPanel.Visibility = (linkLabelPanel.Children.Count > 0) ?
                                        Visibility.Visible : Visibility.Collapsed;
            // Subscribed at construction so the panel follows class reloads even before its first
            // Loaded event.
            u.AsStudent.Classes.RequestItemsStarted += new EventHandler(OnClassesRequestItemsStarted);
            u.AsStudent.Classes.RequestItemsCompleted += new EventHandler(OnClassesRequestItemsCompleted);
            // Unhooked while unloaded, so the class collection does not keep a discarded panel alive.
            Loaded += delegate
            {
                // Removing before adding keeps a single subscription: on the first load the
                // constructor's handlers are still attached, and delegates built from the same
                // method and target compare equal, so -= removes them before += adds them back.
                user.AsStudent.Classes.RequestItemsStarted -= new EventHandler(OnClassesRequestItemsStarted);
                user.AsStudent.Classes.RequestItemsCompleted -= new EventHandler(OnClassesRequestItemsCompleted);
                user.AsStudent.Classes.RequestItemsStarted += new EventHandler(OnClassesRequestItemsStarted);
                user.AsStudent.Classes.RequestItemsCompleted += new EventHandler(OnClassesRequestItemsCompleted);
                // Rebuilds in case the classes changed while the panel was unloaded and not
                // listening.
                UpdateUI();
            };
            Unloaded += delegate
            {
                user.AsStudent.Classes.RequestItemsStarted -= new EventHandler(OnClassesRequestItemsStarted);
                user.AsStudent.Classes.RequestItemsCompleted -= new EventHandler(OnClassesRequestItemsCompleted);
            };
            UpdateUI();
        }

        /// <summary>
        /// Last attempt to detach from the class collection; any exception here is swallowed so the
        /// finalizer does not throw.
        /// </summary>
        ~StudentPanel()
        {
            try
            {
                user.AsStudent.Classes.RequestItemsStarted -= new EventHandler(OnClassesRequestItemsStarted);
                user.AsStudent.Classes.RequestItemsCompleted -= new EventHandler(OnClassesRequestItemsCompleted);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The class list shows the refreshing text until the classes are loaded again.
        /// </summary>
        void OnRefreshList(object sender, ActionArgs e)
        {
            ((User)DataContext).AsStudent.Classes.Refresh();
        }

        /// <summary>
        /// Swaps the class-list heading between the refreshing text and the normal title.
        /// </summary>
        void Busy(bool busy)
        {
            busyIndicatorLabel.Text = busy ? Res.TS.RefreshingClassesList : Res.TS.ClassList;
        }

        /// <summary>
        /// Rebuilds the class panels from the student's current Classes collection, skipping any
        /// class with no teacher. The class's own teacher or any staff user gets Refresh list as
        /// well as Disenroll, and everyone else gets Disenroll alone, which calls OnDropClass.
        /// While commands are suspended nothing runs, including the busy label reset.
        /// </summary>
        void UpdateUI()
        {
            if (!commandsSuspended)
            {
                classPanel.Children.Clear();
                if (DataContext != null)
                {
                    User us = (User)DataContext;

                    foreach (Class cls in us.AsStudent.Classes)
                    {
                        if (cls.Teacher == null) continue;
                        Allador.Util.Action[] classActions;
                        if ((User.Current.ID == cls.Teacher.ID && User.Current.UserType == UserType.Teacher) ||  User.Current.UserType == UserType.Staff)
                        classActions = new Action[2] {
                            new Action(Res.TS.Disenroll, OnDropClass),
		                    new Action(Res.TS.RefreshList, OnRefreshList)};
                        else 
                        classActions = new Action[1] {
                            new Action(Res.TS.Disenroll, OnDropClass)
		                    };
                        ClassPanel panel = new ClassPanel(cls, classActions);
                        panel.ShowTeacher = true;
                        classPanel.Children.Add(panel);
                    }
                }

                // Restores the normal heading set aside by OnClassesRequestItemsStarted.
                Busy(false);
            }
        }

        /// <summary>
        /// Asks for confirmation with No as the default button, then queues a critical
        /// DropStudentFromClass command carrying the student's ID and display name, the class name
        /// and the outline GUIDs of the class's products.
        /// </summary>
        void OnDisenroll(object sender, ActionArgs e)
        {
            User u = (User)DataContext;
            Class c = (Class)e.DataContext;
            if (System.Windows.Forms.MessageBox.Show(String.Format("Do you want to remove {0} from class {1}?", u.DisplayName, c.Name),
                Res.TS.AppName,
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
            {
                // Each GUID is followed by a semicolon, so products A and B give "A;B;" and a
                // class with no products gives an empty string.
                StringBuilder products = new StringBuilder();
                foreach (ProductActivation pa in c.Products)
                    products.Append(pa.Product.OutlineGuid + ";");
                Command cmd = new Command { CommandType = CommandType.DropStudentFromClass, Critical = true };
                cmd.SetParamByName("assignments", products.ToString());
                cmd.SetParamByName("username", u.ID.ToString());
                cmd.SetParamByName("itemname", c.Name);
                cmd.SetParamByName("displayname", u.DisplayName);
                // OnCommandStatusChanged is called back as the queued command's status changes.
                DataClientQueue.Add(cmd, OnCommandStatusChanged);
            }
        }

        /// <summary>
        /// Only Completed and Failed produce a message; other statuses are ignored. Each message
        /// box is posted through the Dispatcher so it runs on this panel's UI thread whatever
        /// thread the callback arrives on.
        /// </summary>
        void OnCommandStatusChanged(Command cmd)
        {
            if (cmd.Status == CommandStatus.Completed)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    System.Windows.Forms.MessageBox.Show(
                        String.Format("You have been removed from class {1} at {0}.",
                        cmd.GetParamByName("displayname"),
                        cmd.GetParamByName("itemname")),
                        Res.TS.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                }));
            }
            else if (cmd.Status == CommandStatus.Failed)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    System.Windows.Forms.MessageBox.Show(
                        String.Format("Disenrollment of {0} from class {1} failed. Please try again later.",
                        cmd.GetParamByName("displayname"),
                        cmd.GetParamByName("itemname")),
                        Res.TS.AppName);
                }));
            }
        }

        /// <summary>
        /// Handler behind each class's Disenroll action. The question names only the class when the
        /// shown student is the signed-in user, and names both the account and the class otherwise.
        /// On Yes a critical, low-priority RemoveMappingForAccount command is queued with no status
        /// callback, and the student's classes are refreshed right away without waiting for that
        /// command.
        /// </summary>
        void OnDropClass(object sender, ActionArgs e)
        {
            User us = (User)DataContext;
            Class c = (Class)e.DataContext;

            string msg;
            if (User.Current == us)
                msg = String.Format(Res.TS.DropClassQuestion, c.Name);
            else
                msg = String.Format(Res.TS.RemoveAccountFromClassQuestion, us.DisplayName, c.Name);
            if (System.Windows.Forms.MessageBox.Show(msg,
                Res.TS.AppName,
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
            {
                Command c2 = new Command() { Critical = true, Priority = CommandPriority.Low, CommandType = CommandType.RemoveMappingForAccount};
                c2.SetParamByName("username", c.ID.ToString());
                c2.SetParamByName("userid", us.ID.ToString());
                DataClientQueue.Add(c2);
                us.AsStudent.Classes.Refresh();
            }
        }

        /// <summary>
        /// Raised when the class collection starts a load; Busy is posted to the Dispatcher instead
        /// of being called directly.
        /// </summary>
        void OnClassesRequestItemsStarted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { Busy(true); }));
        }

        /// <summary>
        /// Rebuilds the class list on this panel's Dispatcher once the collection has finished
        /// loading.
        /// </summary>
        void OnClassesRequestItemsCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { UpdateUI(); }));
        }

        /// <summary>
        /// Freezes the class list, so later completions leave it as it is until ResumeCommands.
        /// </summary>
        public void SuspendCommands()
        {
            commandsSuspended = true;
        }

        /// <summary>
        /// Rebuilds at once so changes that arrived while suspended are shown.
        /// </summary>
        public void ResumeCommands()
        {
            commandsSuspended = false;
            UpdateUI();
        }

        /// <summary>
        /// Collapses every link label whose text equals the given title. Matching is by displayed
        /// text, so a title with no label changes nothing. The loop expects each child to be a
        /// LinkLabel, as the constructor adds.
        /// </summary>
        public void HideAction(string action)
        {
            foreach (LinkLabel ll in linkLabelPanel.Children)
            {
                if (ll.Text == action)
                    ll.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opens the enrolment dialog for this student and rebuilds the class list only when it
        /// returns true; false or null leave it unchanged.
        /// </summary>
        void OnEnroll(object sender, System.EventArgs e)
        {
            EnrollTool et = new EnrollTool((User)DataContext);
            bool? r = et.ShowDialog();
            if (r.HasValue && r.Value)
                UpdateUI();
        }
    }
}
