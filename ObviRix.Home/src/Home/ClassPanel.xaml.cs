/*
 * Summarizes one class for the student's home view: its name, its teacher, and its certification
 * exams counted as new, available, completed or not ready. A click opens the class page. The
 * constructor subscribes to the teacher's property changes and to the load-completed and
 * invalidated events of the class's certification exams and the student's exam sessions, then runs
 * Update once. Invalidated collections are prepared again, and completed loads queue Update on the
 * Dispatcher, which rebuilds every section from scratch. Certifications with unloaded product
 * lists have those lists requested, with another Update on arrival.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalviLin.Data;
using DalviLin.Controls;
using System.Threading;
using System.Windows.Threading;
using System.Collections.Generic;
using ObviRix.Academic;
using DalviLin.Runtime;

namespace ObviRix.Home {
	/// <summary>
	/// Interaction logic for ClassPanel.xaml
	/// </summary>
	public partial class ClassPanel : UserControl, IDisposable {
		/// <summary>
		/// Set once by the constructor, which dereferences it at once, so a null class throws
		/// there.
		/// </summary>
		readonly Class ClassItem;

		public ClassPanel(Class c) {
			InitializeComponent();
			ClassItem = c;
			ClassItem.Teacher.User.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(UserInfo_PropertyChanged);
			ClassItem.CertificationExams.RequestItemsCompleted += new EventHandler(CertificationExams_RequestItemsCompleted);
            ClassItem.CertificationExams.Invalidated += new EventHandler(CertificationExams_Invalidated);
            // Student is read from User.Current on each access. Construction therefore requires
            // the current user to be a student, or this dereference fails.
            Student.ExamSessions.RequestItemsCompleted += new EventHandler(ExamSessions_RequestItemsCompleted);
            Student.ExamSessions.Invalidated += new EventHandler(ExamSessions_Invalidated);
            // The first Update uses whatever data is already loaded; later loads refresh it.
            Update();
        }

        /// <summary>
        /// The sender is cast, so this handler must only be attached to a
        /// ManagedCollection&lt;CertificationExam&gt;; calling Prepare on it asks it to load again.
        /// </summary>
        void CertificationExams_Invalidated(object sender, EventArgs e) {
            ((ManagedCollection<CertificationExam>)sender).Prepare();
        }

        void ExamSessions_Invalidated(object sender, EventArgs e)
        {
            ((ManagedCollection<ExamSession>)sender).Prepare();
        }

		/// <summary>
		/// Each handler is removed with a new delegate of the same method and target, matching the
		/// ones added in the constructor.
		/// </summary>
		public void Dispose() {
			if (ClassItem != null
                && ClassItem.Teacher != null)
                ClassItem.Teacher.User.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(UserInfo_PropertyChanged);
			if (ClassItem != null) {
                ClassItem.CertificationExams.RequestItemsCompleted -= new EventHandler(CertificationExams_RequestItemsCompleted);
                ClassItem.CertificationExams.Invalidated -= new EventHandler(CertificationExams_Invalidated);
            }
            if (Student != null) {
                Student.ExamSessions.RequestItemsCompleted -= new EventHandler(ExamSessions_RequestItemsCompleted);
                Student.ExamSessions.Invalidated -= new EventHandler(ExamSessions_Invalidated);
            }
        }

		public Class Class {
			get { return ClassItem; }
		}

		void UserInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only a FullName change refreshes the panel, and the refresh is routed through the
			// Dispatcher to the UI thread.
			if (e.PropertyName == "FullName") Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate() { UpdateTeacherName(); });
		}

        void ExamSessions_RequestItemsCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)Update);
        }

        Student Student
        {
            get
            {
                // Returns null when nobody is logged in or the current user is not a student.
                return User.Current != null && User.Current.UserType == UserType.Student ? User.Current.AsStudent : null;
            }
        }

		// Fills in the information in the control from the class object.
		void Update() {
			if (ClassItem == null) return;

			// Name and Teacher
			ClassNameText.Text = ClassItem.Name;
			UpdateTeacherName();

			// Each exam goes into at most one of these lists; exams in none of them affect no
			// section.
			List<ExamResults> examsNotReady = new List<ExamResults>();
			List<ExamResults> examsAvail = new List<ExamResults>();
			List<ExamResults> examsCompleted = new List<ExamResults>();

			int newExamCount = 0;

			// Get products.
			foreach (CertificationExam exam in ClassItem.CertificationExams) {
				// If any exam has no Certification, the method stops here. The name and teacher
				// are updated, but the badge and the three panels keep their previous state.
				if (exam.Certification == null) return;
                ExamResults examResults = new ExamResults(exam, Student, true);
                // Completed takes precedence over available. An exam that is neither, and has zero
                // sessions, is skipped entirely.
                if (examResults.IsCompleted)
                    examsCompleted.Add(examResults);
                else if (examResults.IsAvailable) {
                    // Only available exams can add to the new-exam badge.
                    if (examResults.IsNew) ++newExamCount;
                    examsAvail.Add(examResults);
                } else if (examResults.Sessions.Count > 0)
                    examsNotReady.Add(examResults);
			}

			// New exams alert.
			if (newExamCount == 0) {
				NewExamBadge.Visibility = Visibility.Collapsed;
				NewExamText.Visibility = Visibility.Collapsed;
			} else {
				// Show the new exam text if there are new exams.
				NewExamBadge.Visibility = Visibility.Visible;
				if (newExamCount > 0) {
					// For example, 1 gives "1 New Exam" and 3 gives "3 New Exams".
					NewExamText.Text = string.Format("{0} New Exam{1}", newExamCount, newExamCount > 1 ? "s" : "");
					NewExamText.Visibility = Visibility.Visible;
				} else NewExamText.Visibility = Visibility.Collapsed;
			}

			if (examsNotReady.Count > 0) {
                List<string> headerText = new List<string>();
                foreach (ExamResults examResults in examsNotReady) {
                    // Being outside the scheduled window takes precedence over missing activation.
                    // An exam inside its window that has its activation adds no line.
                    if (!examResults.InScheduledTime)
                        headerText.Add(string.Format("Certification Exam Available from {0:g} to {1:g}",
                            examResults.LastSession.ScheduledStartDateUtc.ToLocalTime(),
                            examResults.LastSession.ScheduledEndDateUtc.ToLocalTime()));
                    else if (!examResults.HasRequiredActivation) {
                        List<string> productList = new List<string>();
                        foreach (Product prod in examResults.Exam.Certification.Products) productList.Add(prod.DisplayTitle);
                        // One product gives a single sentence. Several products are listed one per
                        // line under a heading, and zero products give the heading with an empty
                        // list.
                        if (productList.Count == 1)
                            headerText.Add(string.Format("Certification Exam Requires {0}.", productList[0]));
                        else
                            headerText.Add(string.Format("Certification Exam Requires one of the following:\r\n{0}", string.Join("\r\n", productList.ToArray())));
                    }
                }
                // If no exam produced a line, the panel is still shown, with empty text.
                this.RequirementsText.Text = string.Join("\r\n", headerText.ToArray());
                this.RequirementsPanel.Visibility = Visibility.Visible;
			} else this.RequirementsPanel.Visibility = Visibility.Collapsed;

			// Exams Available
			if (examsAvail.Count > 0) {
				// For example, 1 gives "Certification Exam Available" and 2 gives "2 Certification
				// Exams Available".
				AvailableText.Text = examsAvail.Count==1 ? "Certification Exam Available" : examsAvail.Count + " Certification Exams Available";
				AvailablePanel.Visibility = Visibility.Visible;
			} 
			else AvailablePanel.Visibility = Visibility.Collapsed;

			// Exams Completed
			if (examsCompleted.Count > 0) {
				CompletedText.Text = examsCompleted.Count == 1 ? "Certification Exam Completed" : examsCompleted.Count + " Certification Exams Completed";
				CompletedPanel.Visibility = Visibility.Visible;
			} 
			else CompletedPanel.Visibility = Visibility.Collapsed;
		}

		void UpdateTeacherName() {
			// The name is shown only when a user exists and the first and last names together are
			// not empty. The leading space lets the text follow the class name.
			TeacherText.Text = ClassItem.Teacher.User != null && !string.IsNullOrEmpty(ClassItem.Teacher.User.FirstName + ClassItem.Teacher.User.LastName) ?
				" taught by " + ClassItem.Teacher.User.FullName : "";
		}

		/// <summary>
		/// Products are requested only for lists that are both not valid and empty. The completion
		/// callback is registered before Prepare starts the request.
		/// </summary>
		void CertificationExams_RequestItemsCompleted(object sender, EventArgs e) {
			foreach (CertificationExam exam in ClassItem.CertificationExams) {
				if (!exam.Certification.Products.IsValid && exam.Certification.Products.IsEmpty) {
                    exam.Certification.Products.InvokeOnRequestItemsCompleted(Dispatcher, Products_RequestItemsCompleted);
					exam.Certification.Products.Prepare();
				}
			}
			// Update the course. We may have what we need to show cert exams now.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)Update);
		}

		/// <summary>
		/// This callback is registered with the panel's Dispatcher, so it calls Update directly.
		/// </summary>
		void Products_RequestItemsCompleted(object sender, EventArgs e) {
			Update();
		}

		/// <summary>
		/// Class.Current is set first, so it is already in place when ClassCtrl is shown.
		/// </summary>
		void Launch() {
			// Launch the class browser page.
			Class.Current = ClassItem;
			ClientUI.SetContentControl(typeof(ClassCtrl));
		}

		void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ClickBorder.CaptureMouse();
		}

		/// <summary>
		/// The class page opens only when the press and release both happen over ClickBorder.
		/// </summary>
		void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (ClickBorder.IsMouseCaptured) {
				ClickBorder.ReleaseMouseCapture();
				if (ClickBorder.IsMouseOver) Launch();
			}
		}
	}
}
