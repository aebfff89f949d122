/*
 * Runs one exam in a borderless window, from an optional introduction through timed question
 * answering to a results screen with an optional per-objective report. The constructor picks the
 * questions. The Loaded handler either shows the introduction or calls StartExam, which starts a
 * one-second thread-pool timer that is marshalled back to the UI thread. Navigation goes through
 * ShowQuestion, which saves the shown answer before changing QuestionStep and redrawing.
 * FinishExam posts every score, totals the result, reports it to the portal or a local queue and
 * to another process, then switches the window to review mode, with Window_Closing routing a user
 * close through the same path.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.IO;
using System.Collections;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Documents;                                               

namespace Lorlaria
{
	using Viewer;
	using Data;
    using Allador.Util;
    using DalviLin.Data;
    using DalviLin.Printing;
    using DalviLin.Controls;
    using DalviLin.WCF;
    using DalviLin.WCF.PortalService;

    public partial class ClientMain : System.Windows.Window {
		readonly ContextMenu WindowContextMenu;
		readonly MenuItem RestoreMenuItem, MaximizeMenuItem;
		/// <summary>
		/// Fixed after construction; QuestionStep indexes into it, and the review list shows it or
		/// a filtered copy.
		/// </summary>
		readonly ObservableCollection<QuestionInstance> Questions;
		DateTime StartTime;
		Timer ElapsedTimer;
		Guid? ExamSessionId;
		readonly bool HasIntroduction;
		bool IsServerConnected;
		/// <summary>
		/// Subtracted from StartTime when the exam starts, so elapsed time counts from an earlier
		/// start.
		/// </summary>
		TimeSpan ResumeOffset;
		bool TimeWarningShown;
		uint CustomMessageId;
		HwndSource WindowSource;
		/// <summary>
		/// CloseAllowed records that a close has already been let through; CloseIfAllowed reads it
		/// so it does not call Close again.
		/// </summary>
		bool CompletionShown, CloseAllowed;
		int QuestionStep;
		bool ExitConfirmed, IsFinished;
		double FinalScore;
		TimeSpan TotalTime;
		Hashtable PointsByObjective;
		bool ExamStarted;
		readonly bool PrintQuestionsDisabled;

		/// <summary>
		/// Runs Exam.Current for User.Current: its question groups pick the questions. Launched for
		/// an exam session ("servermode"), each score and the result go to the portal under that
		/// session; otherwise they are queued for it. The launcher may forbid printing questions.
		/// </summary>
		public ClientMain(Guid? examSessionId, bool serverMode, bool disablePrintQuestions)
		{
			// Each group adds up to its ActualQuestionCount instances in order. They are shuffled
			// only when the exam randomizes and is not in debug mode.
			List<QuestionInstance> instances = new List<QuestionInstance>();
			foreach (QuestionGroup group in Exam.Current.QuestionGroups)
				group.BuildQuestionInstances(instances, Exam.Current.RandomizeQuestions && !Exam.Current.DebugMode, group.ActualQuestionCount);
			// Only the first FixedQuestionCount instances are kept. For example, 50 built with a
			// fixed count of 40 removes 10 starting at index 40.
			if (Exam.Current.FixedQuestionCount.HasValue && instances.Count > Exam.Current.FixedQuestionCount.Value)
				instances.RemoveRange(Exam.Current.FixedQuestionCount.Value, instances.Count - Exam.Current.FixedQuestionCount.Value);
			Questions = new ObservableCollection<QuestionInstance>(instances);
			ExamSessionId = examSessionId;
			IsServerConnected = serverMode;
			PrintQuestionsDisabled = disablePrintQuestions;
			// A timed exam waits on its introduction, so the clock starts when the user does.
			HasIntroduction = !string.IsNullOrEmpty(Exam.Current.CustomIntroduction) || Exam.Current.TimeLimit.HasValue;

			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, true);
			Title = TitleText.Text = Exam.Current.Title;
			QuestionView.AllowRandomized = !Exam.Current.DebugMode;

			RestoreMenuItem = new MenuItem { Header = "Restore" };
			RestoreMenuItem.Click += RestoreMenuItem_Click;
			MenuItem minimizeMenuItem = new MenuItem { Header = "Minimize" };
			minimizeMenuItem.Click += MinimizeMenuItem_Click;
			MaximizeMenuItem = new MenuItem { Header = "Maximize" };
			MaximizeMenuItem.Click += MaximizeMenuItem_Click;
			MenuItem closeMenuItem = new MenuItem { Header = "Close" };
			closeMenuItem.Click += CloseMenuItem_Click;
			// The menu is placed at ScoreImage and opened from that image's mouse-down handler.
			WindowContextMenu = new ContextMenu { PlacementTarget = ScoreImage, Items = { RestoreMenuItem, minimizeMenuItem, MaximizeMenuItem, closeMenuItem } };

			// The introduction or the exam is chosen only once the window's controls exist.
			Loaded += delegate { ShowIntroduction(); };
		}

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		static extern uint RegisterWindowMessage(string message);

		void ShowIntroduction()
		{
			if (HasIntroduction) {
				FlowDocument document;
				// A time limit with no custom text still shows the introduction panel, with an
				// empty document, so the clock waits for the start button.
				if (!string.IsNullOrEmpty(Exam.Current.CustomIntroduction)) {
					// The introduction is turned into bytes with UTF-8 encoding before being
					// parsed as XAML. Non-ASCII characters are kept.
					UTF8Encoding encoding = new UTF8Encoding();
					byte[] bytes = encoding.GetBytes(Exam.Current.CustomIntroduction);
					using (MemoryStream stream = new MemoryStream(bytes))
						document = (FlowDocument)System.Windows.Markup.XamlReader.Load(stream);
				}
				else
					document = new FlowDocument();
				// StartButton_Click calls StartExam from this panel.
				IntroductionViewer.Document = document;
				ExamPanel.Visibility = System.Windows.Visibility.Collapsed;
				IntroPanel.Visibility = System.Windows.Visibility.Visible;
			}
			else
				StartExam();
		}


		void OnTimerTick(object state)
		{
			// The timer runs on a thread-pool thread, so the UI update is posted to the dispatcher
			// at Send, its highest priority.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(UpdateElapsedTime));
		}
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // The registered message id is compared in WndProc. Registering the same string always
            // returns the same id within a session.
            CustomMessageId = RegisterWindowMessage(global::T.U(130));

            WindowSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (WindowSource != null)
                WindowSource.AddHook(new HwndSourceHook(this.WndProc));
        }
        public event EventHandler OnDeviceChange;

        /// <summary>
        /// Message 0x0219 is WM_DEVICECHANGE, and wParam 0x8000 is its device-arrival code. That
        /// case raises OnDeviceChange later on the UI thread. Messages with the registered id are
        /// also marked handled. Returning 1 with handled set stops default processing; every other
        /// message is passed on.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == 0x0219 && wParam.ToInt32() == 32768)	{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ThreadStart(this.RaiseDeviceChange));
				handled = true;
				return new IntPtr(1);
			}
			else if (msg == CustomMessageId) {
				handled = true;
				return new IntPtr(1);
			}
			else {
				handled = false;
				return IntPtr.Zero;
			}
		}


		void Window_Closed(object sender, EventArgs e)
		{
			try {
				// Errors while disposing the timer are ignored so that shutdown always runs.
				if (ElapsedTimer != null)					ElapsedTimer.Dispose();
			}
			catch {
			}
			System.Windows.Application.Current.Shutdown();
		}
		void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Once the completion message has been shown, or if the exam never started, the close
			// goes ahead unchecked.
			if (!CompletionShown && ExamStarted) {
				e.Cancel = !AllowExit;
				if (!e.Cancel) {
					// This is set before FinishExam so that the CloseIfAllowed it may reach does
					// not call Close during this close.
					CloseAllowed = !e.Cancel;
					FinishExam();
				}
				// This first close is cancelled so the completion message can be shown after the
				// handler returns. ShowCompletionMessage then closes again, and that second pass
				// skips this block.
				if (!e.Cancel && IsFinished && !string.IsNullOrEmpty(Exam.Current.CustomCompletionMessage)) {
                    e.Cancel = true;
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					    new System.Threading.ThreadStart(ShowCompletionMessage));
                    return;
				}
			}
			CloseAllowed = !e.Cancel;
		}

		void ShowCompletionMessage()
		{
			this.Visibility = System.Windows.Visibility.Hidden;
			TextWindow w = new TextWindow(Exam.Current.CustomCompletionMessage);
			w.ShowDialog();
			CompletionShown = true;
			this.Close();
		}
		void ScoreImage_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Restore is offered only when maximized, and Maximize only when normal.
			RestoreMenuItem.IsEnabled = WindowUtils.GetWindowState(this) == System.Windows.WindowState.Maximized;
			MaximizeMenuItem.IsEnabled = WindowUtils.GetWindowState(this) == System.Windows.WindowState.Normal;
			WindowContextMenu.IsOpen = true;
		}

		int CurrentQuestionStep {
			get {
				return QuestionStep;
			}
		}

		void PostScore(QuestionInstance question)
		{			question.CalculateScore();
			if (!question.Posted) {
				// Server mode needs ExamSessionId. A missing score is sent as 0, and the display
				// time is sent as whole seconds, truncated.
				if (IsServerConnected) {
					// attempt sending score over to WCF
					this.Cursor = System.Windows.Input.Cursors.Wait;
					try {
						OrbisServer.Current.PortalService.PostExamSessionQuestionScore(
							OrbisServer.Current.ServiceId,
							ExamSessionId.Value,
							question.Question.ID,
							question.Score.HasValue ? question.Score.Value : 0d,
							question.UserAnswer,
							question.QuestionDisplayTime.HasValue ? (int)question.QuestionDisplayTime.Value.TotalSeconds : 0,
                            question.Weight);
						this.Cursor = System.Windows.Input.Cursors.Arrow;
					}
					catch {
						// A failed post shows an error, shuts the application down and aborts the
						// calling thread, so the exam does not go on unrecorded.
						System.Windows.Forms.MessageBox.Show(global::T.U(132),
							global::T.U(23),
							System.Windows.Forms.MessageBoxButtons.OK,
							System.Windows.Forms.MessageBoxIcon.Hand);
						System.Windows.Application.Current.Shutdown();
                        System.Threading.Thread.CurrentThread.Abort();
					}
				}
				else {
					Command com;
                    // Offline, a critical PostExamResults command is queued with the user,
                    // formatted score, answer (empty when null) and an encoded timestamp.
                    Command newCommand = new Command();
                    newCommand.Critical = true;
                    newCommand.CommandType = CommandType.PostExamResults;
                    com = newCommand;
					com.SetParamByName(global::T.U(133), User.Current.ID.ToString());
                    com.SetParamByName(global::T.U(134), question.Score.HasValue ? question.Score.Value.ToString(global::T.U(135)) : global::T.U(11));
                    com.SetParamByName(global::T.U(136), question.UserAnswer ?? "");
                    com.SetParamByName(global::T.U(137), GlobalCommon.TimeStamp.Encode(DateTime.Now));
					DataClientQueue.Add(com);
				}
				question.Posted = true;
			}
		}
		void RefreshQuestionList()
		{
            // This shouldn't really ever happen, but it does on occasion (sometime during the
            // design process?), so we protect against crashing by skipping when null.
            if (QuestionListBox == null) return;  
			// The source is cleared first so the list rebinds even when the same collection is
			// assigned. It stays empty while the review panel is hidden.
			QuestionListBox.ItemsSource = null;
			if (ReviewBorder.IsVisible) {
				ObservableCollection<QuestionInstance> c;
				// While ReviewAllRadio is checked, the list holds only the questions marked for
				// review; otherwise it holds every question.
				if (ReviewAllRadio.IsChecked.HasValue && ReviewAllRadio.IsChecked.Value) {
					c = new ObservableCollection<QuestionInstance>();
					foreach (QuestionInstance question in Questions)
						if (question.Review)
							c.Add(question);
				}
				else
					c = Questions;
				QuestionListBox.ItemsSource = c;
			}
		}
		void SubmitButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			SaveCurrentAnswer();
			// AllowExit may ask the user; FinishExam runs only on consent.
			if (AllowExit)
				FinishExam();
		}
		public bool AllowExit {
			get {
				// Exit is allowed without asking when the user has confirmed before, the exam is
				// finished, or every question has a non-empty answer. This includes an exam with
				// no questions. Otherwise a yes/no prompt decides, and a Yes is remembered.
				if (ExitConfirmed)
					return true;
				else {
					bool flag = true;
					foreach(QuestionInstance m in Questions) {
						flag = (!string.IsNullOrEmpty(m.UserAnswer));
						if (!flag) {
							break;
						}
					}
					if (IsFinished || flag)
						return true;
					else if (System.Windows.Forms.MessageBox.Show(global::T.U(142), global::T.U(23), System.Windows.Forms.MessageBoxButtons.YesNo,
							System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)	{
						ExitConfirmed = true;
						return true;
					}
					else
						return false;
				}
			}
		}

		bool IsResultsTextShown {
			get {
				return ResultsText.IsVisible;
			}
			set {
				// Showing the text hides the graph and exhibits and opens the review list. Hiding
				// it restores them. Either way, the text is rebuilt from the graph.
				if (value)				{
					ResultsGrid.Visibility = System.Windows.Visibility.Collapsed;
					ExhibitBorder.Visibility = System.Windows.Visibility.Collapsed;
					ScorePanel.Visibility = System.Windows.Visibility.Visible;
					ShowReviewList();
					ResultsText.Visibility = System.Windows.Visibility.Visible;
				}
				else				{
					ResultsText.Visibility = System.Windows.Visibility.Collapsed;
					ResultsGrid.Visibility = System.Windows.Visibility.Visible;
					ExhibitBorder.Visibility = System.Windows.Visibility.Visible;
				}
				UpdateResultsLayout();
			}
		}
		void ShowReviewList()
		{
			bool review = false;
			foreach (QuestionInstance m in Questions) {
				if (m.Review)	{
					review = true;
					break;
				}
			}
			// With nothing marked for review, the "none" filter is selected before the list is
			// filled.
			if (!review)
				ReviewNoneRadio.IsChecked = true;
			ReviewBorder.Visibility = System.Windows.Visibility.Visible;
			RefreshQuestionList();
		}

		void FinishExam()
		{
			// The guard makes the call idempotent: the timer, the submit button and Window_Closing
			// can all reach it.
			if (!ExamStarted || IsFinished)
                return;
			// The shown answer must be saved before IsFinished is set, because SaveCurrentAnswer
			// does nothing afterwards.
			SaveCurrentAnswer();
            ExhibitCtl.CloseExhibits();
            IsFinished = true;
			try {
				if (ElapsedTimer != null)	{
					ElapsedTimer.Dispose();
					ElapsedTimer = null;
				}
			}
			catch {}
			ExamGrid.Visibility = System.Windows.Visibility.Collapsed;
			QuestionsBorder.Visibility = System.Windows.Visibility.Collapsed;
			
			ResultGrid.Visibility = System.Windows.Visibility.Hidden;
			ReviewBorder.Visibility = System.Windows.Visibility.Collapsed;
			PointsByObjective = new Hashtable();

			double totalScore = 0;
			double totalWeight = 0;
			
			// Both stores are bracketed around the batch of posts, and the finally block always
			// ends both in reverse order.
			DataClientQueue.BeginUpdate();
			CommandPersistence.BeginUpdate();
			try {
				foreach (QuestionInstance m in Questions) {
					m.Final = true;
					this.PostScore(m);
					// Points are tallied per ObjectiveId. Every question adds a possible point,
					// but only a score of 1 or more earns one.
					Points points = (Points)PointsByObjective[m.Question.ObjectiveId];
					if (points == null) {
						points = new Points();
						PointsByObjective[m.Question.ObjectiveId] = points;
					}
					if (m.Score.HasValue)			{
						double s;
                        // With WeightedSum the raw score counts; otherwise it is capped at 1. An
                        // unscored question still adds its weight.
                        if (Exam.Current.ScoreMethod == ScoreMethod.WeightedSum)
                            s = m.Score.Value;
                        else
                            s = m.Score.Value > 1 ? 1 : m.Score.Value;
						totalScore += s * m.Weight;
                        if (m.Score.Value >= 1)
							points.PointsEarned++;
					}
					points.PossiblePoints++;
                    totalWeight += m.Weight;
				}
			}
			finally {
				CommandPersistence.EndUpdate();
				DataClientQueue.EndUpdate();
			}
			RefreshQuestionList();
            // As an example, weights 1, 1, 2 with scores 1, 0.5, 1.5 are capped to 1, 0.5, 1. That
            // gives 3.5 out of 4, so FinalScore is 87.5 in percent mode; WeightedSum would give
            // 4.5.
            if (Exam.Current.ScoreMethod == ScoreMethod.WeightedSum)
                FinalScore = totalScore;
            else
                FinalScore = totalScore / totalWeight * 100.0;
			TotalTime = DateTime.Now.Subtract(StartTime);
			if (IsServerConnected) {
				try {
					OrbisServer.Current.PortalService.CompleteExamSession(
						OrbisServer.Current.ServiceId,
						ExamSessionId.Value,
						FinalScore,
                        Exam.Current.PassingScore,
						(int)TotalTime.TotalSeconds);
				}
				catch {
					// Unlike a failed score post, a failed completion only warns; the results
					// screen still appears.
					System.Windows.Forms.MessageBox.Show(global::T.U(132),
						global::T.U(23),
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
			// The score, pass mark and time spent go to another process over this channel, which
			// is disposed even if sending fails.
			InterProc interProc = new InterProc(global::T.U(138), 1024);
			try {
				ExamScore s = new ExamScore();
				s.RequiredScore = Exam.Current.PassingScore;
				s.ActualScore = FinalScore;
				s.TimeSpent = TotalTime;
				interProc.SendObjects(s);
			}
			finally {
				if (interProc != null)
					((IDisposable)interProc).Dispose();
			}
			TimeSpentText.Text = global::T.U(28) + DataStrings.GetTimeSpanShortString(TotalTime);
			ScoreGraph.PassingScore = Exam.Current.PassingScore;
			ScoreGraph.UserScore = FinalScore;
			IsResultsTextShown = false;
			UpdateView();
			// The objective report appears only when the exam asks for it and scores objectives
			// separately; otherwise the window tries to close.
			if (Exam.Current.ScoreReport && Exam.Current.ScoreMethod == ScoreMethod.SeparatedObjectives) {
				ObjectivesHeaderText.Visibility = Exam.Current.Objectives.Items.Length > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
				foreach (Objective obj in Exam.Current.Objectives.Items) {
					bool flag = false;
					// A top-level objective is listed only if at least one of its sub-objectives
					// had questions. Only those sub-objectives get a line.
					foreach (Objective sub in obj.Items) {
						Points q = (Points)PointsByObjective[sub.ID];
						if (q != null && q.PossiblePoints > 0) {
							flag = true;
							break;
						}
					}
					if (flag)	{
						ObjectivesPanel.Children.Add(new TextBlock {
							Text = obj.Description,
							TextWrapping = System.Windows.TextWrapping.Wrap
						});
						foreach (Objective n in obj.Items) {
							Points q = (Points)PointsByObjective[n.ID];
							if (q == null || q.PossiblePoints == 0)
								continue;
							ObjectivesPanel.Children.Add(new ObjectiveItemReport {
								Objective = n.Description,
								Points = q.PointsEarned,
								PossiblePoints = q.PossiblePoints
							});
						}
					}
				}
				// Questions whose ObjectiveId is Guid.Empty are reported together on one extra
				// line.
				Points rem = (Points)PointsByObjective[Guid.Empty];
				if (rem != null && rem.PossiblePoints > 0) {
					ObjectivesPanel.Children.Add(new ObjectiveItemReport {
						Objective = global::T.U(32),
						Points = rem.PointsEarned,
						PossiblePoints = rem.PossiblePoints,
						RootPanel = {
							Margin = new System.Windows.Thickness(0,4,0,4)
						}
					});
				}
				ReportPanel.Visibility = System.Windows.Visibility.Visible;
			}
			else
				CloseIfAllowed();
		}

		void ReviewFilter_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			RefreshQuestionList();
		}

		void StartButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			StartExam();
		}

		void StartExam()
		{
            ExamStarted = true;
			UpdateView();
			IntroPanel.Visibility = System.Windows.Visibility.Collapsed;
			ExamPanel.Visibility = System.Windows.Visibility.Visible;
			
			if (!Exam.Current.TimeLimit.HasValue)
				TimeLimitPanel.Visibility = System.Windows.Visibility.Collapsed;
			
			StartTime = DateTime.Now;
			// For example, a 5-minute offset makes the first tick show 5:00 elapsed, and that much
			// less remaining.
			if (ResumeOffset.TotalSeconds > 0)
				StartTime = StartTime.Subtract(ResumeOffset);
			// A due time of zero makes the first update run at once, then once per second.
			ElapsedTimer = new Timer(new TimerCallback(OnTimerTick), null, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1));
		}

		void ModeAllRadio_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			// This works only after the exam, when the exhibit viewer replaces the question list.
			if (!IsFinished)
				return;
			ExhibitCtl.CloseExhibits();
			QuestionsBorder.Visibility = System.Windows.Visibility.Collapsed;
            ReviewBorder.Visibility = System.Windows.Visibility.Collapsed;
            ExhibitViewerBorder.Visibility = System.Windows.Visibility.Visible;
		}

		void ModeReviewRadio_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			ExhibitViewerBorder.Visibility = System.Windows.Visibility.Collapsed;
			QuestionsBorder.Visibility = System.Windows.Visibility.Visible;
			ReviewBorder.Visibility = System.Windows.Visibility.Visible;
			ShowReviewList();
		}
        private void QuestionPreview_Loaded(object sender, RoutedEventArgs e)
        {
            ((QuestionPreview)sender).Render();
        }


		void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			CloseIfAllowed();
		}

        private void CloseIfAllowed()
        {
            // The window closes only if no close has yet been let through; Window_Closing sets the
            // flag on the way.
            if (!CloseAllowed)
                this.Close();
        }


		void ExitButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Close();
		}

		void RestoreMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			WindowUtils.SetWindowState(this, System.Windows.WindowState.Normal);
		}

		void MinimizeMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			WindowUtils.SetWindowState(this, System.Windows.WindowState.Minimized);
		}

		void MaximizeMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			WindowUtils.SetWindowState(this, System.Windows.WindowState.Maximized);
		}

		void CloseMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			CloseIfAllowed();
		}

		void UpdateElapsedTime()
		{
			TimeSpan elapsed = DateTime.Now.Subtract(StartTime);
			ElapsedText.Text = DataStrings.GetTimeSpanShortString(elapsed);
			if (Exam.Current.TimeLimit.HasValue) {
				// The remaining time may go negative between ticks; the check below ends the exam
				// at or past zero.
				TimeSpan remaining = TimeSpan.FromMinutes(Exam.Current.TimeLimit.Value).Subtract(elapsed);
				RemainingText.Text = DataStrings.GetTimeSpanShortString(remaining);
				if (!TimeWarningShown) {
					// The warning window is 20% of the limit, clamped to between 1 and 10 minutes.
					// For example, a 30-minute limit warns at 6, a 3-minute limit at 1 and a
					// 90-minute limit at 10. The colour change happens only once.
					int warningMinutes = (int)(Convert.ToDouble(Exam.Current.TimeLimit.Value) * 0.2);
					if (warningMinutes < 1)
						warningMinutes = 1;
					if (warningMinutes > 10)
						warningMinutes = 10;
					if (remaining.TotalMinutes <= warningMinutes) {
						TimeWarningShown = true;
						ElapsedLabel.Foreground = System.Windows.Media.Brushes.Red;
						RemainingText.Foreground = System.Windows.Media.Brushes.Red;
					}
				}
				if (remaining.TotalMilliseconds <= 0)
					FinishExam();
			}
		}

		/// <summary>
		/// Keeps the answer given to the question on show and scores it, adding the time it was shown.
		/// </summary>
		void SaveCurrentAnswer()
		{
			if (!ExamStarted || IsFinished || Questions.Count == 0)
				return;
			// QuestionStep is assumed to be a valid index; ShowQuestion callers keep it within
			// range.
			QuestionInstance question = Questions[CurrentQuestionStep];
			question.UserAnswer = QuestionView.CurrentAnswer;
			question.CalculateScore();
		}

		/// <summary>
		/// Shows the current question with its saved answer and review mark; after the exam, the
		/// results' buttons. Going back needs AllowReview.
		/// </summary>
		void UpdateView()
		{
			if (IsFinished) {
				ScorePanel.Visibility = System.Windows.Visibility.Visible;
				PrintQuestionsButton.Visibility = PrintQuestionsDisabled ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
				return;
			}
			if (Questions.Count == 0)
				return;
			QuestionInstance question = Questions[CurrentQuestionStep];
			// The display start is reset each time the question is shown.
			question.QuestionDisplayStart = DateTime.Now;
			QuestionView.DataContext = question.Question;
			QuestionView.CurrentAnswer = question.UserAnswer;
			ReviewCheckBox.IsChecked = question.Review;
			QuestionNumberText.Text = string.Format("{0} / {1}", CurrentQuestionStep + 1, Questions.Count);
			// Going back needs AllowReview. Forward is always possible until the last question.
			PreviousButton.IsEnabled = CurrentQuestionStep > 0 && Exam.Current.AllowReview;
			NextButton.IsEnabled = CurrentQuestionStep < Questions.Count - 1;
			RefreshQuestionList();
			// Setting the selection raises QuestionListBox_SelectionChanged, which does nothing
			// because the index equals the current step.
			QuestionListBox.SelectedItem = question;
		}

		/// <summary>
		/// The results line says in short what the graph shows.
		/// </summary>
		void UpdateResultsLayout()
		{
			ResultsText.Text = ScoreGraph.UserScoreText.Text + " " + ScoreGraph.ResultText.Text;
		}

		void ShowQuestion(int step)
		{
			SaveCurrentAnswer();
			QuestionStep = step;
			UpdateView();
		}

		void PreviousButton_Click(object sender, RoutedEventArgs e)
		{
			ShowQuestion(CurrentQuestionStep - 1);
		}

		void NextButton_Click(object sender, RoutedEventArgs e)
		{
			ShowQuestion(CurrentQuestionStep + 1);
		}

		void ReviewCheckBox_Click(object sender, RoutedEventArgs e)
		{
			Questions[CurrentQuestionStep].Review = ReviewCheckBox.IsChecked == true;
			// Reshowing the same step saves the answer and redraws, so the review list reflects
			// the new mark.
			ShowQuestion(CurrentQuestionStep);
		}

		/// <summary>
		/// During the exam a question picked in the list is shown to answer; after it, read-only
		/// with the answer given, and for a study exam the right one beside it.
		/// </summary>
		void QuestionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			QuestionInstance question = QuestionListBox.SelectedItem as QuestionInstance;
			if (question == null || !ExamStarted)
				return;
			if (!IsFinished) {
				// During the exam, a jump from the list is honoured only when review is allowed.
				if (Questions.IndexOf(question) != CurrentQuestionStep && Exam.Current.AllowReview)
					ShowQuestion(Questions.IndexOf(question));
				return;
			}
			QuestionView.BeginUpdate();
			QuestionView.DataContext = question.Question;
			QuestionView.ReadOnly = true;
			// A null score compares as false, so an unscored question shows as incorrect.
			QuestionView.IsCorrect = question.Score >= 1;
			QuestionView.ShowComparison = Exam.Current.ExamType == ExamType.Study;
			QuestionView.EndUpdate();
			// The answer is applied after EndUpdate, once the read-only question has been laid
			// out.
			QuestionView.CurrentAnswer = question.UserAnswer;
		}

		void PrintQuestionsButton_Click(object sender, RoutedEventArgs e)
		{
			// The list selection is preferred; otherwise the current question is used, or none
			// when there are no questions.
			QuestionInstance current = QuestionListBox.SelectedItem as QuestionInstance ?? (Questions.Count > 0 ? Questions[CurrentQuestionStep] : null);
			new PrintQuestionsWindow(current, Questions) { Owner = this }.ShowDialog();
		}

		void PrintResultsButton_Click(object sender, RoutedEventArgs e)
		{
			ExamReportData data = new ExamReportData {
				TimeSpent = TotalTime,
				UserScore = FinalScore,
				TimeLimitString = Exam.Current.TimeLimit.HasValue ? DataStrings.GetTimeSpanShortString(TimeSpan.FromMinutes(Exam.Current.TimeLimit.Value)) : "",
				ObjectiveScoresHash = PointsByObjective
			};
			new ExamReport().Print(data, Exam.Current.Title, "results");
		}

		void RaiseDeviceChange()
		{
			// The handler is copied so the null check and the call see the same delegate.
			EventHandler handler = OnDeviceChange;
			if (handler != null)
				handler(this, new EventArgs());
		}
	}
}
