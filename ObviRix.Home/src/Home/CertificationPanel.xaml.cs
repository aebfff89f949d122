/*
 * Shows the exam status of one certification for the current student and starts that exam when the
 * panel is clicked. The constructor subscribes to the student's exam session collection. When that
 * collection finishes loading, or when the DataContext changes, the panel finds the first session
 * whose certification exam matches the bound Certification's ID and sets the status icon and text.
 * Dispose detaches the handler and clears CurrentStudent, and both status callbacks check that
 * field to stop work. A press and release on PanelBorder runs LaunchExam, which repeats the same
 * lookup and either starts the launcher or shows a message.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DalviLin.Data;
using DalviLin.Viewers;
using ObviRix.Academic;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace ObviRix.Home {
	/// <summary>
	/// Interaction logic for CertificationPanel.xaml
	/// </summary>
	public partial class CertificationPanel : UserControl, IDisposable {
		/// <summary>
		/// Only passed on to the exam launcher; the panel never reads it itself.
		/// </summary>
		readonly DownloadProgress DownloadProgressView;

		public CertificationPanel(DownloadProgress downloadProgress) {
			InitializeComponent();
            DownloadProgressView = downloadProgress;
            // If the current user has no student view, this is null, so no handler is attached and
            // status updates return at once.
            CurrentStudent = User.Current.AsStudent;
            AttachHandlers();
		}

		public void Dispose() {
			DetachHandlers();
			CurrentStudent = null;
		}

        private void AttachHandlers() {
			// Attach event handlers.
			if (CurrentStudent != null) {
				// The collection holds a reference to this panel until DetachHandlers or the
				// disposed check removes it.
				CurrentStudent.ExamSessions.RequestItemsCompleted += new EventHandler(ExamSessions_RequestItemsCompleted);
			}
		}

        /// <summary>
        /// A new delegate for the same method and target matches the one added in AttachHandlers.
        /// This must run before Dispose clears CurrentStudent, because the null check would
        /// otherwise skip the removal.
        /// </summary>
        private void DetachHandlers()
            {
            // Remove event handlers.
            if (CurrentStudent != null) CurrentStudent.ExamSessions.RequestItemsCompleted -= new EventHandler(ExamSessions_RequestItemsCompleted);
            }

		/// <summary>
		/// The sender is cast to ManagedCollection&lt;ExamSession&gt;, so this handler must only be
		/// attached to that collection type.
		/// </summary>
		void ExamSessions_RequestItemsCompleted(object sender, EventArgs e) {
			// Has this object been disposed?
			if (CurrentStudent == null) {
				// Disconnect the handler that was raised because this object was disposed.
				((ManagedCollection<ExamSession>)sender).RequestItemsCompleted -= new EventHandler(ExamSessions_RequestItemsCompleted);
				return;
			}

			// Wait for the UI thread.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)ExamSessions_RequestItemsCompleted);
		}

		// This event handler gets raised when the DataContext changes (WPF raises it when this
		// control gets rendered).
		void ControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// WPF raises DataContextChanged on the control's own thread, so the update runs
			// directly here without a Dispatcher hop.
			ExamSessions_RequestItemsCompleted();
		}
		// This method updates the Exam in the current course section UI control.
		void ExamSessions_RequestItemsCompleted() {
			// This object has been disposed.
            if (CurrentStudent == null) return;

			// Get the linked certification object.
			Certification cert = (Certification)DataContext;

            // Only the first matching session is used. If two sessions carry the same
            // certification ID, the later one is ignored.
            ExamResults examResults = null;
            foreach (ExamSession session in CurrentStudent.ExamSessions)
                if (session.CertificationExam != null && session.CertificationExam.CertificationGuid == cert.ID) {
                    examResults = new ExamResults(session.CertificationExam, CurrentStudent, true);
                    break;
                }
            if (examResults != null) {
                // Results that are neither completed nor available get the generic exam.png icon
                // with the text hidden, which is the same look as having no session at all.
                if (examResults.IsCompleted || examResults.IsAvailable) {
                    StatusText.Text = examResults.Status;
                    // The results' Icon is appended to the theme's 24x24 image folder URI, so it
                    // must name a file in that folder.
                    StatusIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/24x24/" + examResults.Icon));
                    StatusText.Visibility = Visibility.Visible;
                } else {
                    StatusIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/24x24/exam.png"));
                    StatusText.Visibility = Visibility.Collapsed;
                }
            } else {
                StatusIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/24x24/exam.png"));
                StatusText.Visibility = Visibility.Collapsed;
            }
		}

		/// <summary>
		/// The lookup runs again on every click, and the ExamResult field is overwritten, so a
		/// launch always uses the sessions as they are now.
		/// </summary>
		void LaunchExam() {
			// Get the linked certification object.
			Certification cert = (Certification)DataContext;

			// Find the certification exam tied to the current certification.
            ExamResult = null;
            foreach (ExamSession session in CurrentStudent.ExamSessions)
                if (session.CertificationExam != null && session.CertificationExam.CertificationGuid == cert.ID) {
                    ExamResult = new ExamResults(session.CertificationExam, CurrentStudent, true);
                    break;
                }
            if (ExamResult == null) {
                MessageBox.Show("You haven't been scheduled to take this certification exam. Your instructor must schedule the certification exam before you can take it.", "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Information);
            } else if (ExamResult.IsAvailable) {
                // Launch.
                CertificationExamLauncher launcher = new CertificationExamLauncher(ExamResult.Exam, ExamResult, Dispatcher, DownloadProgressView);
                // The launcher receives the panel's Dispatcher and the shared download progress
                // view.
                launcher.LaunchExam();
            } else {
                // Lets just tell the user they can't get into this.
                if (ExamResult.IsCompleted) {
                    // An exam that is inside its scheduled time but neither available nor
                    // completed gets no message.
                    MessageBox.Show("You have already completed this certification exam.", "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else if (!ExamResult.InScheduledTime) {
                    // The session times are stored in UTC and shown in local time with the general
                    // short "g" format.
                    MessageBox.Show(string.Format("This certification exam is only available from {0:g} to {1:g}.",
                        ExamResult.LastSession.ScheduledStartDateUtc.ToLocalTime(),
                        ExamResult.LastSession.ScheduledEndDateUtc.ToLocalTime()), "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
		}

		void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Capturing the mouse on press means the release is delivered to the border even if
			// the pointer has left it.
			this.PanelBorder.CaptureMouse();
		}

		void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (this.PanelBorder.IsMouseCaptured) {
				this.PanelBorder.ReleaseMouseCapture();
                // The exam launches only if the release happens over the border, so pressing and
                // then dragging away cancels the click.
                if (this.PanelBorder.IsMouseOver) LaunchExam();
			}
		}

        /// <summary>
        /// Null means the panel has been disposed or the user is not a student.
        /// </summary>
        Student CurrentStudent;
		ExamResults ExamResult;
	}
}
