/*
 * Lets a user give the students of one class time slots for a certification exam, then sends the
 * changes to the server. Loading is a chain of callbacks: class students, then each student's exam
 * sessions, then this exam's sessions, then a server list of the classes that block each student.
 * Only after that does PopulatePanels build the two panel lists. Schedule, Unschedule and
 * Reschedule only change in-memory lists and record each change in one of three pending lists.
 * Save sends one queued command per pending entry from a background worker, and the window closes
 * itself once every command has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DalviLin;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

namespace ObviRix.Academic
{
	/// <summary>
	/// Interaction logic for ScheduleExamWnd.xaml
	/// </summary>
	public partial class ScheduleExamWnd : Window
	{
		#region fields
		/// <summary>
		/// The exam being scheduled, together with its class, whose name is the one a blocking
		/// class is compared against.
		/// </summary>
		internal readonly CertificationExam certificationExam;
		internal readonly Class examClass;
		/// <summary>
		/// These two lists back the two panel lists: GetUnscheduledStudents and
		/// GetScheduledSessions return snapshots of them each time a CollectionPanel refreshes.
		/// </summary>
		internal readonly List<User> unscheduledStudents = new List<User>();
		internal readonly List<ExamSession> scheduledSessions = new List<ExamSession>();
		/// <summary>
		/// Maps a student id to the name of a class that blocks that student, as parsed in
		/// OnPreventingClassesReceived.
		/// </summary>
		internal readonly Dictionary<Guid, String> preventingClasses = new Dictionary<Guid, String>();
		/// <summary>
		/// Pending changes that Save turns into schedule, reschedule and delete commands; success
		/// callbacks remove entries from them.
		/// </summary>
		internal readonly List<ExamSession> newSessions = new List<ExamSession>();
		internal readonly List<ExamSession> rescheduledSessions = new List<ExamSession>();
		internal readonly List<ExamSession> deletedSessions = new List<ExamSession>();
		/// <summary>
		/// Counts students whose exam sessions are still loading; LoadExamSessions runs when it
		/// reaches zero.
		/// </summary>
		internal int pendingStudentCount;
		/// <summary>
		/// Maps each id to its current panel, so a rebuilt panel can take over the selection of the
		/// panel it replaces.
		/// </summary>
		internal readonly Dictionary<Guid, StudentPanel> studentPanels = new Dictionary<Guid, StudentPanel>();
		internal readonly List<Guid> selectedStudentIds = new List<Guid>();
		internal readonly Dictionary<Guid, ExamSessionPanel> sessionPanels = new Dictionary<Guid, ExamSessionPanel>();
		internal readonly List<Guid> selectedSessionIds = new List<Guid>();
		/// <summary>
		/// Guards the three pending lists while the command callbacks remove entries from them and
		/// test whether they are empty.
		/// </summary>
		internal Object syncLock = new Object();
		/// <summary>
		/// True from the start of a save until every command succeeds or one fails; while it is set
		/// the window refuses to close.
		/// </summary>
		internal bool isSaving;
		#endregion

		#region constructors
		public ScheduleExamWnd(CertificationExam exam)
		{
			InitializeComponent();
			// The loading chain starts from the constructor, so the panels appear only after every
			// asynchronous step has finished.
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, logoImage);

			certificationExam = exam;
			examClass = certificationExam.Class;

			classNameText.Text = examClass.Name;
			examTitleText.Text = certificationExam.Certification.ExamTitle;
			examDescriptionText.Text = certificationExam.Certification.ExamDescription;
			LoadStudents();
		}
		#endregion

		#region events
		void ScheduleExamWnd_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = isSaving;
		}

		void scheduleButton_Click(Object sender, RoutedEventArgs e)
		{
			Dictionary<Guid, String> t = new Dictionary<Guid, String>();
			// The case-insensitive name check skips a blocking class that has the same name as
			// this class, so those students raise no warning.
			foreach (Guid id in selectedStudentIds) if (preventingClasses.TryGetValue(id, out String cls) && (String.Compare(cls, examClass.Name, true) != 0)) t.Add(id, cls);
			if (t.Count > 0)
			{
				String s = T.U(57);
				// With exactly one blocked student the message names that student and the class;
				// with two or more the general T.U(57) text is used.
				if (t.Count == 1) foreach (var kv in t) s = String.Format(T.U(58), User.LoadById(kv.Key).DisplayName, kv.Value);
				// Cancel is the default button, and choosing it leaves every list unchanged.
				if (System.Windows.Forms.MessageBox.Show(s, T.U(59), System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Cancel) return;
			}

			var date = DateTime.Now;
			// The proposed start is the current minute with seconds dropped, and the end is one
			// hour later. For example, 14:37:52 gives 14:37:00 to 15:37:00.
			var start = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
			var end = start.AddHours(1);
			var wnd = new TimeRangeWnd(start, end);
			if (wnd.ShowDialog() == true)
			{
				// The chosen local times are stored as UTC, the form the session fields and the
				// save commands use.
				var udtStart = wnd.Begin.ToUniversalTime();
				var udtEnd = wnd.End.ToUniversalTime();
				foreach (Guid id in selectedStudentIds)
				{
					ExamSession sess = null;
					// If this student's session was removed earlier in the same dialog, that
					// session is used again. It then counts as a reschedule, not as a delete plus
					// a new session.
					foreach (var s in deletedSessions) if (s.StudentGuid == id) { sess = s; break; }
					if (sess == null) sess = new ExamSession(Guid.NewGuid()) { CertificationExamGuid = certificationExam.ID, StudentGuid = id };
					sess.ScheduledStartDateUtc = udtStart;
					sess.ScheduledEndDateUtc = udtEnd;
					// The student's panel entry is dropped so that a later panel for the same
					// student does not take its selection from this one.
					studentPanels.Remove(id);
					scheduledSessions.Add(sess);
					unscheduledStudents.Remove(User.LoadById(id));
					// A session that was used again moves from the deleted list to the rescheduled
					// list; any other session is new.
					if (deletedSessions.Contains(sess))
					{
						deletedSessions.Remove(sess);
						rescheduledSessions.Add(sess);
					}
					else newSessions.Add(sess);
				}
				unscheduledStudents.Sort();
				scheduledSessions.Sort();
				((CollectionPanel) studentPanelHost.Child).Refresh();
				((CollectionPanel) sessionPanelHost.Child).Refresh();
				// The ids are cleared because the selected students now sit in the session list
				// and no longer have student panels.
				selectedStudentIds.Clear();
				UpdateButtons();
			}
		}

		private void unscheduleButton_Click(Object sender, RoutedEventArgs e)
		{
			foreach (Guid id in selectedSessionIds)
			{
				// Each session's data comes from its panel, so a selected id must still have an
				// entry in sessionPanels.
				ExamSessionPanel panel = sessionPanels[id];
				ExamSession sess = (ExamSession) panel.DataContext;
				sessionPanels.Remove(id);
				unscheduledStudents.Add(User.LoadById(sess.StudentGuid));
				scheduledSessions.Remove(sess);
				// A session that was only created in this dialog is simply forgotten; a session
				// that already existed on the server is marked for deletion.
				if (newSessions.Contains(sess)) newSessions.Remove(sess);
				else deletedSessions.Add(sess);
			}
			unscheduledStudents.Sort();
			scheduledSessions.Sort();
			((CollectionPanel) studentPanelHost.Child).Refresh();
			((CollectionPanel) sessionPanelHost.Child).Refresh();
			selectedSessionIds.Clear();
			UpdateButtons();
		}

		private void rescheduleButton_Click(Object sender, RoutedEventArgs e)
		{
			var date = DateTime.Now;
			var start = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
			var end = start.AddHours(1);
			var wnd = new TimeRangeWnd(start, end);
			if (wnd.ShowDialog() == true)
			{
				var udtStart = wnd.Begin.ToUniversalTime();
				var udtEnd = wnd.End.ToUniversalTime();
				foreach (Guid id in selectedSessionIds)
				{
					ExamSessionPanel panel = sessionPanels[id];
					ExamSession sess = (ExamSession) panel.DataContext;
					sess.ScheduledStartDateUtc = udtStart;
					sess.ScheduledEndDateUtc = udtEnd;
					// A session that is still new goes to the server with its new times in the
					// schedule command, so it is not added here; an existing one is added at most
					// once.
					if (!newSessions.Contains(sess)) if (!rescheduledSessions.Contains(sess)) rescheduledSessions.Add(sess);
				}
				((CollectionPanel) sessionPanelHost.Child).Refresh();
			}
			UpdateButtons();
		}

		void saveButton_Click(Object sender, RoutedEventArgs e)
		{
			// With nothing pending, Save closes the window just as Cancel does.
			if ((newSessions.Count == 0) && (rescheduledSessions.Count == 0) && (deletedSessions.Count == 0)) DialogResult = false;
			else
			{
				isSaving = true;
				// Every control is disabled, which stops the pending lists from changing while the
				// background worker reads them.
				scheduleButton.IsEnabled = unscheduleButton.IsEnabled = rescheduleButton.IsEnabled = saveButton.IsEnabled = cancelButton.IsEnabled = studentPanelHost.IsEnabled = sessionPanelHost.IsEnabled = false;
				statusText.Text = T.U(56);
				statusText.Visibility = Visibility.Visible;
				System.ComponentModel.BackgroundWorker bg = new System.ComponentModel.BackgroundWorker();
				bg.DoWork += bg_DoWork;
				bg.RunWorkerAsync();
			}
		}
		private void cancelButton_Click(Object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
		#endregion

		#region private functions
		void LoadStudents()
		{
			// If the class's student list is already valid, the refresh round trip is skipped.
			if (examClass.Students.IsValid) LoadStudentExamSessions();
			else
			{
				examClass.Students.InvokeOnRequestItemsCompleted(OnStudentsLoaded);
				examClass.Students.Refresh();
			}
		}
		void LoadStudentExamSessions()
		{
			pendingStudentCount = examClass.Students.Count;
			// A class with no students goes straight to loading the exam sessions; otherwise the
			// count is decreased once for each student whose sessions are already valid, and once
			// in each completion callback.
			if (pendingStudentCount == 0) LoadExamSessions();
			else foreach (User user in examClass.Students)
			{
				// For example, with three students of whom two are already valid, the count goes
				// from 3 to 1 in this loop, and the one remaining callback brings it to 0.
				if (user.AsStudent.ExamSessions.IsValid)
				{
					pendingStudentCount--;
					if (pendingStudentCount == 0) LoadExamSessions();
				}
				else
				{
					user.AsStudent.ExamSessions.InvokeOnRequestItemsCompleted(OnStudentExamSessionsLoaded);
					user.AsStudent.ExamSessions.Refresh();
				}
			}
		}
		void OnStudentsLoaded(Object sender, EventArgs e)
		{
			LoadStudentExamSessions();
		}
		void OnStudentExamSessionsLoaded(Object sender, EventArgs e)
		{
			pendingStudentCount--;
			if (pendingStudentCount == 0) LoadExamSessions();
		}
		void LoadExamSessions()
		{
			certificationExam.ExamSessions.InvokeOnRequestItemsCompleted(OnExamSessionsLoaded);
			certificationExam.ExamSessions.Refresh();
		}
		void OnExamSessionsLoaded(Object sender, EventArgs e)
		{
			RequestPreventingClasses();
		}
		void RequestPreventingClasses()
		{
			Command command = new Command();
			command.CommandType = CommandType.CertificationExamPreventingClassesGet;
			command.SetParamByName(T.U(55), certificationExam.ID.ToString());
			DataClientQueue.Add(command, OnPreventingClassesReceived);
		}
		/// <summary>
		/// When the request fails, the panels are still built, only with no blocking classes.
		/// </summary>
		void OnPreventingClassesReceived(Command command)
		{
			if (command.Status == CommandStatus.Succeded)
			{
				String list = command.GetParamByName(T.U(61));
				// The reply is a list of entries split on the T.U(62) separator. Each entry is
				// split at its first '|' into a student Guid and a class name, and for a repeated
				// student only the first class is kept.
				foreach (String entry in list.Split(new String[] { T.U(62) }, StringSplitOptions.RemoveEmptyEntries))
				{
					String[] parts = entry.Split(new Char[] { '|' }, 2);
					Guid id = new Guid(parts[0]);
					if (!preventingClasses.ContainsKey(id)) preventingClasses.Add(id, parts[1]);
				}
			}
			// The callback may arrive off the UI thread, so building the panels is passed to the
			// dispatcher.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(PopulatePanels));
		}
		void PopulatePanels()
		{
			// Every student starts as unscheduled and is removed again once this exam already has
			// a session for that student.
			foreach (User user in examClass.Students) unscheduledStudents.Add(user);
			foreach (var sess in certificationExam.ExamSessions)
			{
				scheduledSessions.Add(sess);
				unscheduledStudents.Remove(sess.Student.User);
			}
			unscheduledStudents.Sort();
			scheduledSessions.Sort();
			// The collections are given getter delegates over the live lists, so Refresh on a
			// CollectionPanel shows the current list contents.
			var t1 = new ManagedCollection<User>(CommandType.None, "", GetUnscheduledStudents);
			studentPanelHost.Child = new CollectionPanel(t1, typeof(StudentPanel), OnStudentPanelCreated);
			var t2 = new ManagedCollection<ExamSession>(CommandType.None, "", GetScheduledSessions);
			sessionPanelHost.Child = new CollectionPanel(t2, typeof(ExamSessionPanel), OnSessionPanelCreated);
			statusText.Visibility = Visibility.Collapsed;
		}

		ExamSession[] GetScheduledSessions()
		{
			return scheduledSessions.ToArray();
		}

		User[] GetUnscheduledStudents()
		{
			return unscheduledStudents.ToArray();
		}
		void OnSessionPanelCreated(Object sender, PanelCreationArgs e)
		{
			ExamSessionPanel panel = (ExamSessionPanel) e.Panel;
			Guid id = ((ExamSession) panel.DataContext).ID;
			// If a panel already exists for this id, the new one takes its selection and the old
			// one is unhooked. Each id then has exactly one panel, and the selection survives a
			// rebuild.
			if (sessionPanels.TryGetValue(id, out ExamSessionPanel p))
			{
				panel.Selected = p.Selected;
				p.SelectedChanged -= OnSessionSelectedChanged;
				sessionPanels.Remove(id);
			}
			sessionPanels.Add(id, panel);
			panel.SelectedChanged += OnSessionSelectedChanged;
		}
		void OnSessionSelectedChanged(Object sender, EventArgs e)
		{
			ExamSessionPanel panel = (ExamSessionPanel) sender;
			ExamSession a = (ExamSession) panel.DataContext;
			// The Contains check keeps each id in the list only once.
			if (panel.Selected && !selectedSessionIds.Contains(a.ID)) selectedSessionIds.Add(a.ID);
			else if (!panel.Selected) selectedSessionIds.Remove(a.ID);
			UpdateButtons();
		}
		void OnStudentPanelCreated(Object sender, PanelCreationArgs e)
		{
			StudentPanel panel = (StudentPanel) e.Panel;
			var t = ((User) panel.DataContext).ID;
			if (studentPanels.TryGetValue(t, out StudentPanel p))
			{
				panel.Selected = p.Selected;
				p.SelectedChanged -= OnStudentSelectedChanged;
				studentPanels.Remove(t);
			}
			studentPanels.Add(t, panel);
			// A student with a blocking class shows that class on the panel.
			if (preventingClasses.TryGetValue(t, out String c)) panel.PreventingClass = c;
			panel.SelectedChanged += OnStudentSelectedChanged;
		}
		void OnStudentSelectedChanged(Object sender, EventArgs e)
		{
			StudentPanel panel = (StudentPanel) sender;
			User a = (User) panel.DataContext;
			if (panel.Selected && !selectedStudentIds.Contains(a.ID)) selectedStudentIds.Add(a.ID);
			else if (!panel.Selected) selectedStudentIds.Remove(a.ID);
			UpdateButtons();
		}
		void UpdateButtons()
		{
			scheduleButton.IsEnabled = selectedStudentIds.Count > 0;
			unscheduleButton.IsEnabled = selectedSessionIds.Count > 0;
			rescheduleButton.IsEnabled = selectedSessionIds.Count > 0;
			// Save is enabled only while some change is pending.
			saveButton.IsEnabled = newSessions.Count > 0 || rescheduledSessions.Count > 0 || deletedSessions.Count > 0;
		}
		void OnSessionScheduled(Command command)
		{
			// A failed command removes nothing, so the counts never reach zero; instead isSaving
			// is cleared and Cancel is enabled again so the window can be closed.
			if (command.Status == CommandStatus.Succeded)
			{
				// The lock joins the removal and the emptiness test into one step, so the callback
				// that removes the last entry sees all three lists empty and triggers completion.
				// For example, two new and one deleted session need three successful callbacks.
				lock (syncLock)
				{
					newSessions.RemoveAt(0);
					CheckSaveCompleted();
				}
			}
			else OnSaveFailed();
		}
		void OnSessionRescheduled(Command command)
		{
			if (command.Status == CommandStatus.Succeded)
			{
				lock (syncLock)
				{
					rescheduledSessions.RemoveAt(0);
					CheckSaveCompleted();
				}
			}
			else OnSaveFailed();
		}
		void OnSessionDeleted(Command command)
		{
			if (command.Status == CommandStatus.Succeded)
			{
				lock (syncLock)
				{
					deletedSessions.RemoveAt(0);
					CheckSaveCompleted();
				}
			}
			else OnSaveFailed();
		}
		void OnSaveFailed()
		{
			isSaving = false;
			// The callbacks may run off the UI thread, so the button change goes through the
			// dispatcher.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate { cancelButton.IsEnabled = true; }));
		}
		void CheckSaveCompleted()
		{
			if ((newSessions.Count == 0) && (rescheduledSessions.Count == 0) && (deletedSessions.Count == 0))
			{
				isSaving = false;
				// Setting DialogResult has to happen on the UI thread, so CompleteSave is passed
				// to the dispatcher.
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(CompleteSave));
			}
		}
		#endregion

		#region bakcground functions
		void bg_DoWork(Object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// The loops use snapshots because success callbacks remove entries from the live lists
			// while commands are still being queued.
			var newSessionsCopy = newSessions.ToArray();
			foreach (var item in newSessionsCopy)
			{
				// A student with a blocking class first loses every session of the same
				// certification that belongs to another class. These deletes are queued without a
				// callback, so they do not count toward completing the save.
				if (preventingClasses.ContainsKey(item.StudentGuid))
				{
					var student = User.LoadById(item.StudentGuid).AsStudent;
					EventHandler loaded = delegate (Object s, EventArgs v)
					{
						foreach (ExamSession sess in student.ExamSessions)
						{
							if ((sess.CertificationExam.CertificationGuid == certificationExam.CertificationGuid) && (sess.CertificationExam.ClassGuid != certificationExam.ClassGuid))
							{
								Command c = new Command();
								c.Critical = true;
								c.Priority = CommandPriority.Low;
								c.CommandType = CommandType.CertificationExamSessionDelete;
								c.SetParamByName(T.U(54), sess.ID.ToString());
								DataClientQueue.Add(c);
								sess.Deleted = true;
								sess.Save();
							}
						}
					};
					// The deletion runs at once when the student's sessions are already loaded,
					// and otherwise when their loading completes.
					if (student.ExamSessions.IsValid) loaded(null, EventArgs.Empty);
					else student.ExamSessions.InvokeOnRequestItemsCompleted(loaded);
				}
				Command command = new Command();
				command.Critical = true;
				command.Priority = CommandPriority.Low;
				command.CommandType = CommandType.CertificationExamSessionSchedule;
				command.SetParamByName(T.U(55), certificationExam.ID.ToString());
				command.SetParamByName(T.U(63), item.StudentGuid.ToString());
				command.SetParamByName(T.U(64), GlobalCommon.TimeStamp.Encode(item.ScheduledStartDateUtc));
				command.SetParamByName(T.U(65), GlobalCommon.TimeStamp.Encode(item.ScheduledEndDateUtc));
				DataClientQueue.Add(command, OnSessionScheduled);
				// The student's session list is marked invalid so that the next read fetches it
				// again with the saved change.
				item.Student.ExamSessions.Invalidate();
			}
			var rescheduledSessionsCopy = rescheduledSessions.ToArray();
			foreach (var item in rescheduledSessionsCopy)
			{
				Command command = new Command();
				command.Critical = true;
				command.Priority = CommandPriority.Low;
				command.CommandType = CommandType.CertificationExamSessionSchedule;
				// A reschedule uses the same command type as a new session but names the existing
				// session by id. Score, time and completion values are sent only when they have a
				// value.
				command.SetParamByName(T.U(54), item.ID.ToString());
				command.SetParamByName(T.U(64), GlobalCommon.TimeStamp.Encode(item.ScheduledStartDateUtc));
				command.SetParamByName(T.U(65), GlobalCommon.TimeStamp.Encode(item.ScheduledEndDateUtc));
				if (item.FinalScore.HasValue) command.SetParamByName(T.U(66), item.FinalScore.ToString());
				if (item.TotalTime.HasValue) command.SetParamByName(T.U(67), item.TotalTime.ToString());
				if (item.DateCompletedUtc.HasValue) command.SetParamByName(T.U(68), item.DateCompletedUtc.ToString());
				if (item.PassingScore.HasValue) command.SetParamByName(T.U(69), item.PassingScore.ToString());
				DataClientQueue.Add(command, OnSessionRescheduled);
				item.Student.ExamSessions.Invalidate();
			}
			var deletedSessionsCopy = deletedSessions.ToArray();
			foreach (var item in deletedSessionsCopy)
			{
				Command command = new Command();
				command.Critical = true;
				command.Priority = CommandPriority.Low;
				command.CommandType = CommandType.CertificationExamSessionDelete;
				command.SetParamByName(T.U(54), item.ID.ToString());
				DataClientQueue.Add(command, OnSessionDeleted);
				// Besides the server command, the session is marked deleted and saved locally.
				item.Deleted = true;
				item.Save();
				item.Student.ExamSessions.Invalidate();
			}
		}
		void CompleteSave()
		{
			DialogResult = true;
		}
		#endregion
	}

	/// <summary>
	/// Interaction logic for StudentPanel.xaml
	/// </summary>
	public partial class StudentPanel : UserControl, ISelectPanel
	{
		#region fields
		/// <summary>
		/// Backing field for the SelectedChanged event; the checkbox's Checked handler raises it.
		/// </summary>
		internal EventHandler selectedChanged;
		internal String preventingClass = String.Empty;
		/// <summary>
		/// Shared by every StudentPanel; the AllowSelectionHandler getter fills it on first use.
		/// </summary>
		internal static AllowSelectionHandler allowSelectionHandler;
		#endregion

		#region constructors
		public StudentPanel()
		{
			InitializeComponent();
		}
		public StudentPanel(User student, params Allador.Util.Action[] actions)
		{
			InitializeComponent();
			DataContext = student;
		}
		#endregion

		#region events
		private void selectionBox_Checked(Object sender, RoutedEventArgs e)
		{
			selectedChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region properties
		public String PreventingClass
		{
			get { return preventingClass; }
			set
			{
				preventingClass = value;
				// The T.U(72) text is used as a format template for the class name, and the line
				// becomes visible once any value is set.
				preventingClassText.Text = String.Format(T.U(72), preventingClass);
				preventingClassText.Visibility = Visibility.Visible;
			}
		}

		public Boolean Selected
		{
			get { return selectionBox.IsChecked == true; }
			// A disabled checkbox always ends up unchecked, whatever value is assigned.
			set { selectionBox.IsChecked = !selectionBox.IsEnabled ? false : value; }
		}
		public event EventHandler SelectedChanged
		{
			// The handler is combined with the current delegate and swapped in with
			// CompareExchange. If another thread changed the field in the meantime, the loop tries
			// again, so no concurrent subscription is lost.
			add
			{
				EventHandler handler2;
				EventHandler handler = selectedChanged;
				do
				{
					handler2 = handler;
					EventHandler handler3 = (EventHandler) Delegate.Combine(handler2, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref selectedChanged, handler3, handler2);
				} while (handler != handler2);
			}
			remove
			{
				EventHandler handler2;
				EventHandler handler = selectedChanged;
				do
				{
					handler2 = handler;
					EventHandler handler3 = (EventHandler) Delegate.Remove(handler2, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref selectedChanged, handler3, handler2);
				} while (handler != handler2);
			}
		}
		public AllowSelectionHandler AllowSelectionHandler
		{
			get 
			{
				// The default handler allows every selection, and assigning through this property
				// has no effect.
				if (allowSelectionHandler == null) allowSelectionHandler = delegate(Object sender) { return true; };
				return allowSelectionHandler;
			}
			set { } 
		}
		#endregion
	}
}
