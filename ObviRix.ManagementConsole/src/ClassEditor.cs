/*
 * A dialog for creating or editing a class, plus two small panels that show a class with clickable
 * action links. The editor fills a teacher picker, then loads students in a chain: first the
 * school's students, then the class's students when editing, then both lists go into panels.
 * Clicking the links on those panels moves students between the in-school and in-class lists.
 * Saving sends one queued command and waits for the result. On success it reloads the class and
 * the teacher's class list before closing, and the window refuses to close while a save is
 * running.
 */
namespace ObviRix.ManagementConsole {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using Allador.Util;
    using DalviLin.Controls;
    using DalviLin.Data;
    using DalviLin.WCF.PortalService;
    using Action = Allador.Util.Action;
    
    public partial class ClassEditor : Window {
        
        /// <summary>
        /// Students assigned in the editor. This list is sent as the student ID parameter on save.
        /// It starts empty and, when editing, is filled from the class's own student list.
        /// </summary>
        private readonly List<User> _StudentsInClass = new List<User>();
        
        /// <summary>
        /// School students who are not in the class. It is filled once the school's list loads, and
        /// each class member is then moved out of it.
        /// </summary>
        private readonly List<User> _StudentsInSchool = new List<User>();
        
        internal readonly School _School;
        
        /// <summary>
        /// Null for a new class. After a successful save it is replaced by the class loaded from
        /// the returned ID.
        /// </summary>
        internal Class _Class;
        
        /// <summary>
        /// While true, WindowClosing cancels every close attempt. It is set when a save starts and
        /// cleared when the save fails or finishes.
        /// </summary>
        internal bool _IsSaving;
        
        /// <summary>
        /// New-class constructor: _Class stays null, so the teacher list comes from the given
        /// school and the save sends no class ID parameter.
        /// </summary>
        public ClassEditor(string dialogTitle, School school) {
            this.InitializeComponent();
            this.title.Content = dialogTitle;
            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, titleWindowIcon);
            this._School = school;
            this.SetSelectTeacher();
            this.LoadStudentsInSchool();
            this.saveButton.Content = T.U(68);
        }
        
        /// <summary>
        /// Edit constructor: the school comes from the class, or from its teacher's school if the
        /// class has none. _Class is set before SetSelectTeacher so the current teacher can be
        /// preselected.
        /// </summary>
        public ClassEditor(Class aClass) {
            this.InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, titleWindowIcon);
            this._School = aClass.School;
            if ((this._School == null)) {
                if ((aClass.Teacher != null)) {
                    this._School = aClass.Teacher.School;
                }
            }
            this._Class = aClass;
            this.title.Content = T.U(69);
            this.SetSelectTeacher();
            this.nameField.Text = aClass.Name;
            this.LoadStudentsInSchool();
        }
        
        /// <summary>
        /// Show teacher list or name
        /// </summary> 
        private void SetSelectTeacher() {
            // Administrators, school admins and org admins get a drop-down of the school's
            // teachers. Other users only see their own name, and the save then sends the current
            // user as the teacher.
            if (((User.Current.UserType == UserType.Administrator) 
                        || (User.Current.AsAcademicUser.IsSchoolAdmin || User.Current.AsAcademicUser.IsOrgAdmin))) {
                School school;
                // When editing, the teacher list comes from the class's own school, or from the
                // school set in the constructor when the class has none. For a new
                // class it comes from the school passed in.
                if ((this._Class != null)) {
                    school = (this._Class.School ?? this._School);
                } else {
                    school = this._School;
                }
                foreach (User teacher in school.Teachers) {
                    this.selectTeacher.Items.Add(teacher);
                    if ((this._Class != null)) {
                        if (((this._Class.Teacher != null) && (teacher == this._Class.Teacher.User))) {
                            // The teacher was just appended, so Count - 1 is its index; for
                            // example, a match on the third teacher added selects index 2.
                            this.selectTeacher.SelectedIndex = (this.selectTeacher.Items.Count - 1);
                        }
                    }
                }
            } else {
                this.selectTeacher.Visibility = Visibility.Collapsed;
                this.singleSelectTeacher.Text = User.Current.DisplayName;
                this.singleSelectTeacher.Visibility = Visibility.Visible;
            }
        }
        
        /// <summary>
        /// The handler is attached before Refresh so the completion event is not missed.
        /// </summary>
        private void LoadStudentsInSchool() {
            this._School.Students.RequestItemsCompleted += this.LoadInSchoolStudentsOnCompleted;
            this._School.Students.Refresh();
        }
        
        private void LoadInSchoolStudentsOnCompleted(object sender, EventArgs e) {
            // The handler detaches itself so it runs once. Its work is passed to the Dispatcher
            // because the UI lists are touched next.
            this._School.Students.RequestItemsCompleted -= this.LoadInSchoolStudentsOnCompleted;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(this.LoadStudentsInSchoolResult));
        }
        
        private void LoadStudentsInClassOnCompleted(object sender, EventArgs e) {
            this._Class.Students.RequestItemsCompleted -= this.LoadStudentsInClassOnCompleted;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(this.FillStudentsLists));
        }
        
        private void LoadStudentsInSchoolResult() {
            foreach (User student in this._School.Students) {
                this._StudentsInSchool.Add(student);
            }
            // An existing class needs its own students loaded before the panels are built; a new
            // class goes straight to the panels with an empty class list.
            if ((this._Class != null)) {
                this._Class.Students.RequestItemsCompleted += this.LoadStudentsInClassOnCompleted;
                this._Class.Students.Refresh();
            } else {
                this.LoadStudentPanel();
            }
        }
        
        /// <summary>
        /// Each class member is removed from the school list and added to the class list. A member
        /// not found in the school list is still added to the class list.
        /// </summary>
        private void FillStudentsLists() {
            foreach (User student in this._Class.Students) {
                this._StudentsInSchool.Remove(student);
                this._StudentsInClass.Add(student);
            }
            this.LoadStudentPanel();
        }
        
        /// <summary>
        /// Each panel's collection loads through a delegate that returns an array copy of the
        /// backing list, so a refresh shows the list as it is at that moment. The processing label
        /// shown at startup is hidden once both panels exist.
        /// </summary>
        private void LoadStudentPanel() {
            ManagedCollection<User> classStudents = new ManagedCollection<User>(CommandType.FullSelect, "", new ManagedCollection<User>.LoadObjectsByQuery(this.LoadClassStudents));
            this.studentsInClass.Child = new CollectionPanel(classStudents, typeof(UserPanel), new Action(T.U(70), this.ReleaseStudent));
            ManagedCollection<User> schoolStudents = new ManagedCollection<User>(CommandType.FullSelect, "", new ManagedCollection<User>.LoadObjectsByQuery(this.LoadSchoolStudents));
            this.studentsInSchool.Child = new CollectionPanel(schoolStudents, typeof(UserPanel), new Action(T.U(71), this.AddStudent));
            this.processingLabel.Visibility = Visibility.Collapsed;
        }
        
        private User[] LoadClassStudents() {
            return this._StudentsInClass.ToArray();
        }
        
        private User[] LoadSchoolStudents() {
            return this._StudentsInSchool.ToArray();
        }
        
        /// <summary>
        /// Moves the clicked user from the class list back to the school list and re-sorts it using
        /// User's own ordering. The school panel is refreshed with the moved user and the class
        /// panel is fully refreshed.
        /// </summary>
        private void ReleaseStudent(object sender, ActionArgs e) {
            this._StudentsInSchool.Add(((User)(e.DataContext)));
            this._StudentsInSchool.Sort();
            this._StudentsInClass.Remove(((User)(e.DataContext)));
            ((CollectionPanel)(this.studentsInSchool.Child)).Refresh(e.DataContext);
            ((CollectionPanel)(this.studentsInClass.Child)).Refresh();
        }
        
        /// <summary>
        /// Mirror of ReleaseStudent: moves the clicked user into the class list, sorts it, and
        /// refreshes both panels.
        /// </summary>
        private void AddStudent(object sender, ActionArgs e) {
            this._StudentsInClass.Add(((User)(e.DataContext)));
            this._StudentsInClass.Sort();
            this._StudentsInSchool.Remove(((User)(e.DataContext)));
            ((CollectionPanel)(this.studentsInClass.Child)).Refresh(e.DataContext);
            ((CollectionPanel)(this.studentsInSchool.Child)).Refresh();
        }
        
        /// <summary>
        /// Read by the caller after the dialog closes. After a successful save it holds the
        /// reloaded class, including for a new class.
        /// </summary>
        public Class Class {
            get {
                return this._Class;
            }
        }
        
        private void SaveButtonClick(object sender, RoutedEventArgs e) {
            // A teacher is required only when the drop-down is shown, and the name must contain
            // some non-whitespace text.
            if (((this.selectTeacher.Visibility == Visibility.Visible) 
                        && (this.selectTeacher.SelectedItem == null))) {
                System.Windows.Forms.MessageBox.Show(T.U(72), T.U(24), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            } else {
                if ((this.nameField.Text.Trim().Length == 0)) {
                    System.Windows.Forms.MessageBox.Show(T.U(73), T.U(24), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    this.nameField.Focus();
                    return;
                } else {
                    // Anti-window closing if saving is proccessing
                    this._IsSaving = true;
                    // Disabling both buttons blocks a second save and a cancel while the command
                    // is pending.
                    this.saveButton.IsEnabled = false;
                    this.cancelButton.IsEnabled = false;
                    this.processingLabel.Text = T.U(74);
                    this.processingLabel.Visibility = Visibility.Visible;
                    Command com = new Command();
                    com.Critical = true;
                    com.Priority = CommandPriority.High;
                    com.CommandType = CommandType.TeacherSaveClass;
                    // Only an edit sends the class ID parameter; a new class sends just the
                    // school, teacher, name and students.
                    if ((this._Class != null)) {
                        com.SetParamByName(T.U(75), this._Class.ID.ToString());
                    }
                    com.SetParamByName(T.U(76), this._School.ID.ToString());
                    if ((this.selectTeacher.Visibility == Visibility.Visible)) {
                        com.SetParamByName(T.U(77), ((User)(this.selectTeacher.SelectedItem)).ID.ToString());
                    } else {
                        com.SetParamByName(T.U(77), User.Current.ID.ToString());
                    }
                    com.SetParamByName(T.U(54), this.nameField.Text.Trim());
                    // Each ID is appended with a separator, and any trailing commas are trimmed. A
                    // class with no students sends an empty string.
                    StringBuilder ids = new StringBuilder();
                    foreach (User student in this._StudentsInClass) {
                        ids.Append((student.ID.ToString() + T.U(78)));
                    }
                    com.SetParamByName(T.U(79), ids.ToString().TrimEnd(','));
                    // The command is queued rather than run here; SaveCommandCompleted receives it
                    // once it has finished.
                    DataClientQueue.Add(com, this.SaveCommandCompleted);
                    return;
                }
            }
        }
        
        private void SaveCommandCompleted(Command com) {
            // Only a completed command continues. For any other status, the dialog is unlocked
            // so the save can be retried or the window closed.
            if ((com.Status == CommandStatus.Completed)) {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate() {
                    // The class is reloaded from the ID of the first object the command returned,
                    // and its student list is refreshed.
                    this._Class = Class.LoadById(new Guid(com.Objects[0].ID));
                    this._Class.Students.Refresh();
                    if ((this._Class.Teacher != null)) {
                        // When the class has a teacher, the dialog closes only after that
                        // teacher's class list has reloaded.
                        this._Class.Teacher.Classes.RequestItemsCompleted += this.FinishSaveChanges;
                        this._Class.Teacher.Classes.Refresh();
                    } else {
                        // _IsSaving must be cleared before DialogResult is set, because setting it
                        // closes the window and WindowClosing would otherwise cancel the close.
                        this._IsSaving = false;
                        this.DialogResult = true;
                    }
                }));
            } else {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate() {
                    this._IsSaving = false;
                    this.saveButton.IsEnabled = true;
                    this.cancelButton.IsEnabled = true;
                    this.processingLabel.Visibility = Visibility.Collapsed;
                }));
            }
        }
        
        /// <summary>
        /// The list event may be raised off the UI thread, so finishing is passed to the
        /// Dispatcher.
        /// </summary>
        private void FinishSaveChanges(object sender, EventArgs e) {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(this.SaveFinishRefreshActions));
        }
        
        private void SaveFinishRefreshActions() {
            // Detaches the handler so later refreshes of this teacher's classes do not close the
            // dialog again, then calls InvalidateClasses on each student now in the editor's class
            // list.
            this._Class.Teacher.Classes.RequestItemsCompleted -= this.FinishSaveChanges;
            foreach (User student in this._StudentsInClass) {
                student.AsStudent.InvalidateClasses();
            }
            // Cleared before DialogResult for the same reason as above: the close must not be
            // cancelled.
            this._IsSaving = false;
            this.DialogResult = true;
        }
        
        private void CancelButtonClick(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the dialog. During a save this button is disabled, and
            // WindowClosing would cancel the close anyway.
            this.DialogResult = false;
        }
        
        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = this._IsSaving;
        }
        
        /// <summary>
        /// Picks the first teacher only when nothing is selected yet. With an empty list nothing
        /// changes, and the save check then stops with a message.
        /// </summary>
        private void selectTeacher_SelectFirstItem(object sender, EventArgs e) {
            if ((this.selectTeacher.SelectedItem == null)) {
                if ((this.selectTeacher.Items.Count > 0)) {
                    this.selectTeacher.SelectedItem = this.selectTeacher.Items[0];
                }
            }
        }
        
        /// <summary>
        /// Moves keyboard focus to the name box when it captures the mouse.
        /// </summary>
        private void nameField_GotMouseCapture(object sender, RoutedEventArgs e) {
            this.nameField.Focus();
        }
    }
    
    /// <summary>
    /// ClassPanel
    /// </summary>
    public partial class ClassPanel : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Adds one left-aligned link per action. Each link keeps its Action in Tag and reads it
        /// back on click. The handler receives this panel and the class c, and an action with no
        /// handler does nothing.
        /// </summary>
        public ClassPanel(Class c, params Action[] actions) {
            this.InitializeComponent();
            this.DataContext = c;
            foreach (Action act in actions) {
                LinkLabel lnk = new LinkLabel();
                lnk.Tag = act;
                lnk.Text = act.Title;
                lnk.HorizontalAlignment = HorizontalAlignment.Left;
                lnk.Width = double.NaN;
                lnk.Height = double.NaN;
                lnk.Margin = new Thickness(10, 0, 0, 0);
                lnk.Padding = new Thickness(0, 0, 0, 0);
                lnk.Click += delegate(object sender, EventArgs e) {
                    Action clicked = ((Action)(((LinkLabel)(sender)).Tag));
                    if ((clicked.ActionHandler != null)) {
                        clicked.ActionHandler(this, new ActionArgs(clicked, c));
                    }
                };
                this.actionLinksPanel.Children.Add(lnk);
            }
        }
        
        /// <summary>
        /// Maps to the teacher name's visibility: false collapses it, and the getter returns true
        /// only for Visible.
        /// </summary>
        public bool ShowTeacher {
            
            get {
                if ((this.teacherName.Visibility == Visibility.Visible)) {
                    return true;
                } else {
                    return false;
                }
            }
            
            set {
                if (value) {
                    this.teacherName.Visibility = Visibility.Visible;
                } else {
                    this.teacherName.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
    
    /// <summary>
    /// ClassWithTeacherPanel
    /// </summary>
    public partial class ClassWithTeacherPanel : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Same link building as ClassPanel, but each link is right-aligned with a right margin,
        /// and there is no teacher toggle.
        /// </summary>
        public ClassWithTeacherPanel(Class c, params Action[] actions) {
            this.InitializeComponent();
            this.DataContext = c;
            foreach (Action act in actions) {
                LinkLabel lnk = new LinkLabel();
                lnk.Tag = act;
                lnk.Text = act.Title;
                lnk.HorizontalAlignment = HorizontalAlignment.Right;
                lnk.Width = double.NaN;
                lnk.Height = double.NaN;
                lnk.Margin = new Thickness(0, 0, 10, 0);
                lnk.Padding = new Thickness(0, 0, 0, 0);
                lnk.Click += delegate(object sender, EventArgs e) {
                    Action clicked = ((Action)(((LinkLabel)(sender)).Tag));
                    if ((clicked.ActionHandler != null)) {
                        clicked.ActionHandler(this, new ActionArgs(clicked, c));
                    }
                };
                this.actionLinksPanel.Children.Add(lnk);
            }
        }
    }
}
