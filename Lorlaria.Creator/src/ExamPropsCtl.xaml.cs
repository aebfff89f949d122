/*
 * Keeps the exam settings form in step with Exam.Current. When the data context changes, every
 * check box, radio button and spinner is loaded from the exam, with isRefreshing set so the events
 * raised by those assignments don't write back. After that, each control's event handler writes
 * the user's change into Exam.Current, but only once isInitialized is set at the end of
 * construction. Optional numbers pair a check box, which chooses between null and a value, with a
 * spinner that supplies the value. Password and custom-text options open a dialog and untick their
 * box if the dialog is cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Allador.Util;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using Lorlaria;
using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for ExamPropsCtl.xaml
	/// </summary>
	public partial class ExamPropsCtl : UserControl
	{
		/// <summary>
		/// False while InitializeComponent runs, so events raised while the XAML loads are ignored
		/// by every handler.
		/// </summary>
		bool isInitialized;
		/// <summary>
		/// True only while UserControl_DataContextChanged copies exam values into the controls;
		/// handlers check it so those copies are not written back.
		/// </summary>
		bool isRefreshing;

		public ExamPropsCtl()
		{
			InitializeComponent();

			isInitialized = true;  // Prevent premature source updates...
		} // ExamPropsCtl

		private void examType_Selected(object sender, RoutedEventArgs e)
		{
			if (!isRefreshing && isInitialized)
				Exam.Current.ExamType = ExamType.REGULAR;
		} // examType_Selected

		private void practiceType_selected(object sender, RoutedEventArgs e)
		{
			if (!isRefreshing && isInitialized)
				Exam.Current.ExamType = ExamType.PRACTICE;
		} // practiceType_selected

		/// <summary>
		/// The event only triggers the reload; the values come from Exam.Current, not from the new
		/// DataContext. With no current exam, the controls keep whatever they showed before.
		/// </summary>
		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Set the flag to avoid infinite update loops...
			// Perform updates...
			if (Exam.Current == null)
				return;

			// Set before the first control assignment, because each assignment below can raise a
			// Checked, Unchecked or ValueChanged handler.
			isRefreshing = true;

			// The finally block clears the flag even if an assignment throws; otherwise every
			// handler would stay silent from then on.
			try
			{
				passwordCheckBox.IsChecked = !String.IsNullOrEmpty(Exam.Current.Password);
				importPasswordCheckBox.IsChecked = !String.IsNullOrEmpty(Exam.Current.ImportPassword);

				// A value matching neither case changes no radio button, so the previous selection
				// stays.
				switch (Exam.Current.ExamType)
				{
					case ExamType.REGULAR:
						examTypeFirstRadio.IsChecked = true;
						break;
					case ExamType.PRACTICE:
						examTypeSecondRadio.IsChecked = true;
						break;
				} // switch

				switch (Exam.Current.ScoreMethod)
				{
					case ScoreMethod.EXERCISE:
						scoreMethodFirstRadio.IsChecked = true;
						break;
					case ScoreMethod.QUESTION:
						scoreMethodSecondRadio.IsChecked = true;
						break;
				} // switch

				allowReviewCheckBox.IsChecked = Exam.Current.AllowReview;

				passingScoreCheckBox.IsChecked = Exam.Current.PassingScore != null;
				// With no passing score the spinner is preloaded with 80, so ticking the box later
				// stores 80 through hasPassing_Checked.
				passingScoreUpDown.Value = Exam.Current.PassingScore != null ? (int) Exam.Current.PassingScore : 80;

				scoreReportCheckBox.IsChecked = Exam.Current.ScoreReport;

				fixedQuestionCheckBox.IsChecked = Exam.Current.FixedQuestionCount != null;
				// Same pattern with defaults of 100 questions and 60 for the time limit; the
				// unticked box still keeps the stored value null.
				fixedQuestionUpDown.Value = (int) (Exam.Current.FixedQuestionCount != null ? Exam.Current.FixedQuestionCount : 100);

				timeLimitCheckBox.IsChecked = Exam.Current.TimeLimit != null;
				timeLimitUpDown.Value = (int) (Exam.Current.TimeLimit != null ? Exam.Current.TimeLimit : 60);

				randomizeQuestionsCheckBox.IsChecked = Exam.Current.RandomizeQuestions;
				hideReferencesCheckBox.IsChecked = Exam.Current.HideReferences;

				customIntroductionCheckBox.IsChecked = !String.IsNullOrEmpty(Exam.Current.CustomIntroduction);
				customCompletionCheckBox.IsChecked = !String.IsNullOrEmpty(Exam.Current.CustomCompletionMessage);
			} // try
			finally
			{
				// Unlock flag...
				isRefreshing = false;
			} // finally
		} // UserControl_DataContextChanged

		private void validPassing_Checked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			// One handler serves both password boxes, and the sender tells which exam property to
			// set.
			bool isImport = sender == importPasswordCheckBox;

			// A new password is only made when none is stored, so re-ticking a box never replaces
			// an existing password.
			if (String.IsNullOrEmpty(isImport ? Exam.Current.ImportPassword : Exam.Current.Password))
			{
				// Instructors get the value returned by T.U(3) without a dialog; other users type
				// a password in SetPasswordWnd.
				if (User.Current.UserType == UserType.INSTRUCTOR)
				{
					if (isImport)
						Exam.Current.ImportPassword = T.U(3);
					else
						Exam.Current.Password = T.U(3);
				} // if
				else
				{
					SetPasswordWnd spw = new SetPasswordWnd();

					// ShowDialog returns a nullable bool, and anything but true counts as a
					// cancel. Unticking the box then raises checkPass_Unchecked, which stores
					// null.
					if (spw.ShowDialog() == true)
					{
						if (isImport)
							Exam.Current.ImportPassword = spw.Password;
						else
							Exam.Current.Password = spw.Password;
					} // if
					else
						((CheckBox) sender).IsChecked = false;
				} // else
			} // if
		} // validPassing_Checked

		private void checkPass_Unchecked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			if (sender == importPasswordCheckBox)
				Exam.Current.ImportPassword = null;
			else
				Exam.Current.Password = null;
		} // checkPass_Unchecked

		private void hasPassing_Checked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			// The spinner value becomes the stored score only while the box is checked; the
			// spinner handler below writes when the value changes only while the box is
			// checked.
			Exam.Current.PassingScore = passingScoreUpDown.Value;
			// Refreshes the scoring note, which depends on this box.
			UpdThresh();
		} // hasPassing_Checked

		private void hasPassing_Unchecked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.PassingScore = null;
			UpdThresh();
		} // hasPassing_Unchecked

		private void hasTime_Checked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.TimeLimit = timeLimitUpDown.Value;
		} // hasTime_Checked

		private void hasTime_Unchecked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.TimeLimit = null;
		} // hasTime_Unchecked

		/// <summary>
		/// Writes only while the checkbox is checked, so moving the spinner with the option off
		/// leaves the stored value alone.
		/// </summary>
		private void numPassing_ValueChanged(object sender, RoutedEventArgs e)
		{
			// IsChecked is a nullable bool; comparing with true treats null the same as false.
			if (isRefreshing || !isInitialized || passingScoreCheckBox.IsChecked != true)
				return;

			Exam.Current.PassingScore = passingScoreUpDown.Value;
		} // numPassing_ValueChanged

		private void numTime_ValueChanged(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized || timeLimitCheckBox.IsChecked != true)
				return;

			Exam.Current.TimeLimit = timeLimitUpDown.Value;
		} // numTime_ValueChanged

		private void randQs_Checked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.RandomizeQuestions = true;
		} // randQs_Checked

		private void randQs_Unchecked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.RandomizeQuestions = false;
		} // randQs_Unchecked

		private void customIntro_Checked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			// On cancel the box is unticked, which runs customIntro_Unchecked and stores null.
			if (!DoEditCustomIntro())
				customIntroductionCheckBox.IsChecked = false;
		} // customIntro_Checked

		private void customIntro_Unchecked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.CustomIntroduction = null;
		} // customIntro_Unchecked

		private void editCustomIntro_Click(object sender, RoutedEventArgs e)
		{
			// The result is ignored, so a cancelled edit leaves both the stored text and the check
			// box unchanged.
			DoEditCustomIntro();
		} // editCustomIntro_Click

		/// <summary>
		/// Opens the editor preloaded with any existing introduction. On OK it stores the editor
		/// text and returns true; otherwise it returns false and leaves the exam unchanged.
		/// </summary>
		public bool DoEditCustomIntro()
		{
			TextEditWnd ctw = new TextEditWnd();

			if (!String.IsNullOrEmpty(Exam.Current.CustomIntroduction))
				ctw.DocumentText = Exam.Current.CustomIntroduction;

			if (ctw.ShowDialog() == true)
			{
				Exam.Current.CustomIntroduction = ctw.DocumentText;
				return true;
			} // if
			else
				return false;
		} // DoEditCustomIntro

		private void customComplete_Checked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			if (!DoEditCustomComplete())
				customCompletionCheckBox.IsChecked = false;
		} // customComplete_Checked

		private void customComplete_Unchecked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.CustomCompletionMessage = null;
		} // customComplete_Unchecked

		private void editCustomComplete_Click(object sender, RoutedEventArgs e)
		{
			DoEditCustomComplete();
		} // editCustomComplete_Click

		/// <summary>
		/// Same flow as DoEditCustomIntro, for the completion message.
		/// </summary>
		public bool DoEditCustomComplete()
		{
			TextEditWnd ctw = new TextEditWnd();

			if (!String.IsNullOrEmpty(Exam.Current.CustomCompletionMessage))
				ctw.DocumentText = Exam.Current.CustomCompletionMessage;

			if (ctw.ShowDialog() == true)
			{
				Exam.Current.CustomCompletionMessage = ctw.DocumentText;
				return true;
			} // if
			else
				return false;
		} // DoEditCustomComplete

		private void allowReview_Changed(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			// A null IsChecked is stored as false.
			Exam.Current.AllowReview = allowReviewCheckBox.IsChecked != null && (bool) allowReviewCheckBox.IsChecked;
		} // allowReview_Changed

		private void fixedQs_Checked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.FixedQuestionCount = fixedQuestionUpDown.Value;
		} // fixedQs_Checked

		private void fixedQs_Unchecked(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.FixedQuestionCount = null;
		} // fixedQs_Unchecked

		private void numQs_ValueChanged(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized || fixedQuestionCheckBox.IsChecked != true)
				return;

			Exam.Current.FixedQuestionCount = fixedQuestionUpDown.Value;
		} // numQs_ValueChanged

		private void hideRefs_Changed(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.HideReferences = hideReferencesCheckBox.IsChecked != null && (bool) hideReferencesCheckBox.IsChecked;
		} // hideRefs_Changed

		private void showScore_Changed(object sender, RoutedEventArgs e)
		{
			if (isRefreshing || !isInitialized)
				return;

			Exam.Current.ScoreReport = scoreReportCheckBox.IsChecked != null && (bool) scoreReportCheckBox.IsChecked;
		} // showScore_Changed

		private void byExercise_Checked(object sender, RoutedEventArgs e)
		{
			if (!isRefreshing && isInitialized)
				Exam.Current.ScoreMethod = ScoreMethod.EXERCISE;

			// Runs even while refreshing, so the note follows the radio button that the loader
			// sets.
			UpdThresh();
		} // byExercise_Checked

		private void UpdThresh()
		{
			// Any exception is swallowed, and the note keeps its previous visibility.
			try
			{
				// Visible only when a passing score is enabled and scoring is by exercise; any
				// null or false check hides it.
				scoreMethodNote.Visibility = passingScoreCheckBox.IsChecked != null && (bool) passingScoreCheckBox.IsChecked
					&& scoreMethodFirstRadio.IsChecked != null && (bool) scoreMethodFirstRadio.IsChecked
						? Visibility.Visible : Visibility.Collapsed;
			} // try
			catch
			{
			} // catch
		} // UpdThresh

		private void byQuestion_Checked(object sender, RoutedEventArgs e)
		{
			if (!isRefreshing && isInitialized)
				Exam.Current.ScoreMethod = ScoreMethod.QUESTION;

			// Same as byExercise_Checked: the exam is only written outside a refresh, but the note
			// is always updated.
			UpdThresh();
		} // byQuestion_Checked
	} // ExamPropsCtl
} // Lorlaria.Creator
