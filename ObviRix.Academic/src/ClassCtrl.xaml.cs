/*
 * Shows the class in Class.Current to the current student: its name, teacher, school and the
 * certification exams the student has sessions for in it. While the control is visible it listens
 * to two collections, the class's exams and the student's exam sessions. Invalidation of either
 * calls Prepare on it. A finished request, or a one-minute thread-pool timer, calls the
 * parameterless OnTimerTick, which redraws only once both collections are valid. MakeVisible must
 * run before MakeInvisible, because MakeInvisible disposes the timer that MakeVisible creates. The
 * refresh link invalidates the sessions and stays disabled for ten seconds through a one-shot
 * retry timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using DalviLin.Data;
using DalviLin.Runtime;
using Allador.Util;

using Lorlaria.Interop;

namespace ObviRix.Academic
{
    /// <summary>
    /// Interaction logic for ClassCtrl.xaml
    /// </summary>
    public partial class ClassCtrl : UserControl, IVisibilityTransition
    {
        /// <summary>
        /// Copied from Class.Current in MakeVisible. Events are hooked on its collections, so it
        /// must stay the same object between registering and unregistering.
        /// </summary>
        Class SelectedClass;
        /// <summary>
        /// Created in MakeVisible and disposed in MakeInvisible. Its callback runs on a thread-pool
        /// thread.
        /// </summary>
        System.Threading.Timer RefreshTimer;
        /// <summary>
        /// One-shot timer that re-enables the refresh link. It is non-null while the link is
        /// disabled, so a second click creates no second timer.
        /// </summary>
        System.Threading.Timer RetryTimer;

        public ClassCtrl() 
        {
            this.InitializeComponent();
            DownloadIndicator.AcceptableSender = this;
        }

        public void RegisterRequestItemsCompleted()
        {
            // Detaching first means a repeated MakeVisible never attaches the same handlers twice.
            this.UnRegisterRequestItemsCompleted();
            if(SelectedClass != null)
            {
                SelectedClass.CertificationExams.RequestItemsCompleted += new EventHandler(OnClassCertificationExamsRequestItemsCompleted);
                SelectedClass.CertificationExams.Invalidated += new EventHandler(OnClassCertificationExamsInvalidated);
                // Session events are hooked only when User.Current is set, and the same check
                // guards their removal.
                if(User.Current != null)
                {
                    User.Current.AsStudent.ExamSessions.RequestItemsCompleted += new EventHandler(OnStudentExamSessionsRequestItemsCompleted);
                    User.Current.AsStudent.ExamSessions.Invalidated += new EventHandler(OnStudentExamSessionsInvalidated);
                }
            }
        }

        public void UnRegisterRequestItemsCompleted()
        {
            if (SelectedClass != null)
            {
                // A newly built delegate still removes the earlier one, because delegates to the
                // same method on the same instance compare equal.
                SelectedClass.CertificationExams.RequestItemsCompleted -= new EventHandler(OnClassCertificationExamsRequestItemsCompleted);
                SelectedClass.CertificationExams.Invalidated -= new EventHandler(OnClassCertificationExamsInvalidated);
                if (User.Current != null)
                {
                    User.Current.AsStudent.ExamSessions.RequestItemsCompleted -= new EventHandler(OnStudentExamSessionsRequestItemsCompleted);
                    User.Current.AsStudent.ExamSessions.Invalidated -= new EventHandler(OnStudentExamSessionsInvalidated);
                }
            }
        }

        /// <summary>
        /// The sender is cast back to the exam collection and prepared again, so this handler may
        /// only be attached to that collection.
        /// </summary>
        void OnClassCertificationExamsInvalidated(object a, EventArgs b)
        {
            ((ManagedCollection<CertificationExam>)a).Prepare();
        }

        void OnStudentExamSessionsInvalidated(object a, EventArgs b)
        {
            ((ManagedCollection<ExamSession>)a).Prepare();
        }

        public void MakeVisible()
        {
            // Stays shown until OnTimerTick finds both collections valid.
            this.LoadingText.Visibility = Visibility.Visible;
            this.SelectedClass = Class.Current;            
            this.RegisterRequestItemsCompleted();
            // The first tick comes at once (TimeSpan.Zero) and then one every minute, off the UI
            // thread.
            if (RefreshTimer == null) RefreshTimer = new System.Threading.Timer(this.OnTimerTick, null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            if(SelectedClass != null)
            {
                // Invalidating both collections forces fresh data each time the control is shown,
                // and their Invalidated handlers then call Prepare.
                SelectedClass.CertificationExams.Invalidate();
                if (User.Current != null) User.Current.AsStudent.ExamSessions.Invalidate();
            }
            // Draws at once if the data is already valid. Otherwise the view waits for a
            // completion event or a timer tick.
            this.OnTimerTick();
            ((Storyboard)this.Resources["makeVisible"]).Begin(this);
        }

        void OnTimerTick(object a)
        {
            // WPF elements may only be touched on their dispatcher thread, so the timer callback
            // queues the real redraw there.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(this.OnTimerTick));
        }

        public void MakeInvisible()
        {
            RefreshTimer.Dispose();
            RefreshTimer = null;
            this.UnRegisterRequestItemsCompleted();
            // Clears the global selection only when no other class has replaced it in the
            // meantime.
            if (this.SelectedClass == Class.Current) Class.Current = null;
            ((Storyboard)this.Resources["makeInvisible"]).Begin(this);
        }

        public DalviLin.Viewers.DownloadProgress DownloadProgress
        {
            get
            {
                return this.DownloadIndicator;
            }
        }

        /// <summary>
        /// Both completion handlers only ask for a redraw, and the redraw checks both collections,
        /// so it produces output only after the second of them has finished.
        /// </summary>
        void OnStudentExamSessionsRequestItemsCompleted(object a, EventArgs b)
        {
            this.OnTimerTick();
        }

        void OnClassCertificationExamsRequestItemsCompleted(object a, EventArgs b)
        {
            this.OnTimerTick();
        }

        void OnTimerTick()
        {
            // Does nothing until both collections are valid, so LoadingText stays visible
            // meanwhile.
            if (SelectedClass != null && SelectedClass.CertificationExams.IsValid && User.Current.AsStudent.ExamSessions.IsValid)
            {
                this.ClassNameText.Text = SelectedClass.Name;
                // Messaging needs the school to allow it and, if the school has an organization,
                // the organization too. With a school true and an organization false the result is
                // false, and with no school it stays false.
                bool allowMessages = false;
                if (SelectedClass.School != null)
                {
                    allowMessages = SelectedClass.School.UseMessages;
                    if (SelectedClass.School.Organization != null) allowMessages &= SelectedClass.School.Organization.UseMessages;
                }
                if (SelectedClass.Teacher != null && SelectedClass.Teacher.User != null)
                {
                    this.TeacherNameText.Text = SelectedClass.Teacher.User.FullName;
                    this.MessageTeacherLink.Visibility = allowMessages ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    this.TeacherNameText.Text = "";
                    this.MessageTeacherLink.Visibility = Visibility.Collapsed;
                }
                    
                // Set only when a school exists. Otherwise the text keeps whatever it showed
                // before.
                if (SelectedClass.School != null) this.SchoolTypeText.Text = SelectedClass.School.HigherEd ? "Ã„rre KeretÃ¼i" : "Orta KeretÃ¼i";
                this.SchoolNameText.Text = SelectedClass.School != null ? SelectedClass.School.Name : "BaÄ?Ä±msÄ±z";
                
                // Takes each exam of the student's sessions whose ID is also among the class's
                // exams, in session order, and drops repeats by the exams' own equality.
                List<DalviLin.Data.CertificationExam> exams = new List<DalviLin.Data.CertificationExam>();
                foreach (ExamSession es in User.Current.AsStudent.ExamSessions)
                {
                    bool ok = false;
                    foreach (CertificationExam e in SelectedClass.CertificationExams)
                        if (e.ID == es.CertificationExam.ID)
                        {

                            ok = true;
                            break;
                        }
                    if (ok)
                        if (!exams.Contains(es.CertificationExam)) exams.Add(es.CertificationExam);
                }
                // The panels are rebuilt from scratch on every redraw.
                this.ExamPanelsStack.Children.Clear();
                this.ExamsGrid.Visibility = exams.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                foreach (CertificationExam exam in exams)
                    this.ExamPanelsStack.Children.Add(new ExamPanel(exam, this));
                this.ExamsBorder.Visibility = exams.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

                this.LoadingText.Visibility = Visibility.Collapsed;
            }
        }

        void OnSendMessage(object a, EventArgs b)
        {
            SendMessage wnd = new SendMessage(SelectedClass.Teacher.User);
            wnd.Show();
        }

        void OnLink_Click(object a, EventArgs b)
        {
            this.LoadingText.Visibility = Visibility.Visible;
            // Only the sessions are invalidated. The class exams keep their current state.
            User.Current.AsStudent.ExamSessions.Invalidate();
            this.RefreshLink.IsEnabled = false;
            this.RefreshLink.Opacity = 0.7;
            // A ten-second due time with a zero period makes the timer fire once.
            if (RetryTimer == null) RetryTimer = new System.Threading.Timer(this.OnVisibilityTimerTick, null, TimeSpan.FromSeconds(10), TimeSpan.Zero);
        }

        void OnVisibilityTimerTick(object a)
        {
            // Disposed on the pool thread before the UI work is queued, so the next click can
            // create a new timer.
            this.RetryTimer.Dispose();
            this.RetryTimer = null;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(this.OnVisibilityTimerTick));
        }

        void OnVisibilityTimerTick()
        {
            this.RefreshLink.IsEnabled = true;
            this.RefreshLink.Opacity = 1;
        }
    }
}
