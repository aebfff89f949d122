/*
 * Lets the user open a question file, tick questions from its groups, and either copy them into or
 * link them from a group of the current exam. Browsing loads the file into ImportedExam and fills
 * the source group list, and picking a group fills the question list. Ticked questions stay in
 * selectedQuestions across group switches, and RenderInternal enables the two action buttons from
 * it. The link and copy handlers pass the selected references to the current exam and close the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Lorlaria.Data;
using DalviLin.Controls;
using DalviLin.Data;
using Lorlaria.Viewer;
using Forms = System.Windows.Forms;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for ImportQuestionsWnd.xaml
	/// </summary>
	public partial class ImportQuestionsWnd : Window
	{
		/// <summary>
		/// Used as a set of chosen questions: only true is ever stored, and unticking removes the
		/// key.
		/// </summary>
		readonly Dictionary<QuestionReference, Boolean> selectedQuestions = new Dictionary<QuestionReference, bool>();
		
		public ImportQuestionsWnd(QuestionGroup targetQuestionGroup)
		{
			this.InitializeComponent();

			WindowUtils.FixBorderlessWindow(this, 28, true, null, TitleIcon, FooterIcon);
			
			TargetGroupComboBox.ItemsSource = Exam.Current.QuestionGroups;
			TargetGroupComboBox.SelectedItem = targetQuestionGroup;

		}

		void cancelBut_Click(Object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		Exam ImportedExam;
		void browseButton_Click(Object sender, RoutedEventArgs e)
		{
			// Opening another file drops the current selection, so the user confirms first when
			// anything is ticked.
			if (selectedQuestions.Count > 0)
				if (Forms.MessageBox.Show("Loading a new question file will erase the previously selected questions.  Continue loading the new file?", "QuizzZer", Forms.MessageBoxButtons.YesNo, Forms.MessageBoxIcon.Question) == Forms.DialogResult.No)
		                return;
			
			using (var ofd = new Forms.OpenFileDialog())
			{
				ofd.Title = "Select question file";
				ofd.Multiselect = false;
				ofd.Filter = "Text files (.txt)|*.txt|QuizzeR Exams and Surveys|*.qzx";
				var savedDir = LocalDB.Current.GetSetting("ImportQuestionsDir");
				// Starts in the last folder used for an import, or else in the current exam file's
				// folder.
				ofd.InitialDirectory = !String.IsNullOrEmpty(savedDir) ? savedDir : Path.GetDirectoryName(Exam.Current.Filename);
				if (ofd.ShowDialog() == Forms.DialogResult.OK)
				{
					// Compared by file name alone and without regard to case, so same-named files
					// in different folders are also refused.
					if (String.Compare(Path.GetFileName(Exam.Current.Filename), Path.GetFileName(ofd.FileName), true) == 0)
					{
						Forms.MessageBox.Show("The two files cannot be the same", "QuizzZer", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);
						return;
                    }
					Exam exam;
                    // Chosen by extension: .txt is parsed as plain text, .qzx goes through the
                    // legacy importer, and any other file is loaded as an exam.
                    if (string.Compare(Path.GetExtension(ofd.FileName), ".txt", true) == 0)
						exam = Exam.ImportQuestionsFromTextFile(ofd.FileName);
				    else if (string.Compare(Path.GetExtension(ofd.FileName), ".qzx", true) == 0)
				        exam = Exam.ImportLegacyExam(ofd.FileName);
				    else
				        exam = Exam.Load(ofd.FileName, false);

				    LocalDB.Current.SetSetting("ImportQuestionsDir", Path.GetDirectoryName(ofd.FileName));
				    // Cleared before the password prompt, so cancelling the prompt still empties
				    // the earlier selection.
				    this.selectedQuestions.Clear();
					// System admins skip this check. Other users must pass VerifyPasswordWnd when
					// the file has an import password, and a closed or false dialog aborts the
					// load.
					if (User.Current.UserType != UserType.SystemAdmin)
					{
						if (!String.IsNullOrEmpty(exam.ImportPassword))
						{
							var verifyPwdWnd = new VerifyPasswordWnd(exam.ImportPassword);
							var dlgResult = verifyPwdWnd.ShowDialog();
							if (!dlgResult.HasValue || !dlgResult.Value)
								return;
						}
					}
					this.ImportedExam = exam;

					FilePathTextBox.Text = ofd.FileName;
					SourceGroupComboBox.ItemsSource = ImportedExam.QuestionGroups;
					// Selecting the first group raises SelectionChanged, which fills the question
					// list.
					SourceGroupComboBox.SelectedIndex = 0;
					SourceGroupComboBox.IsEnabled = true;
					StatusText.Text = string.Compare(Path.GetExtension(FilePathTextBox.Text), ".txt", true) == 0
						? "Select questions to import from the text file into a question group in the current file."
						: "Select questions to link to in the external question file";
					this.RenderInternal();
				}
			}
		}

		void sourceQuestGroupCombo_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			var group = (SourceGroupComboBox.SelectedItem as QuestionGroup);
			// A fresh array resets the list's rows, whose check boxes then sync themselves in
			// checkBox_Loaded.
			QuestionList.ItemsSource = (group != null) ? group.Questions.ToArray() : null;
		}

		/// <summary>
		/// True while a row's check box is being set from selectedQuestions, so that the Checked
		/// and Unchecked handlers do not write that state back.
		/// </summary>
		Boolean IsSyncingCheckStates;
		void checkBox_Loaded(Object sender, RoutedEventArgs e)
		{
			this.IsSyncingCheckStates = true;
			try
			{
				((CheckBox)sender).IsChecked = selectedQuestions.ContainsKey((QuestionReference)((FrameworkElement)sender).DataContext);
			}
			finally
			{
				this.IsSyncingCheckStates = false;
			}
		}

		void checkBox_Checked(object sender, RoutedEventArgs _)
		{
			if (!this.IsSyncingCheckStates)
			{
				selectedQuestions[(QuestionReference) ((FrameworkElement) sender).DataContext] = true;
				this.RenderInternal();
			}
		}

		void checkBox_Unchecked(object sender, RoutedEventArgs _)
		{
			if (!this.IsSyncingCheckStates)
			{
				selectedQuestions.Remove((QuestionReference) ((FrameworkElement) sender).DataContext);
				this.RenderInternal();
			}
		}

		void selectAllMenuItem_Click(Object sender, EventArgs e)
		{
            if (SourceGroupComboBox.SelectedItem != null)
			{
				var group = (QuestionGroup)SourceGroupComboBox.SelectedItem;
				// Ticks every question of the shown group; reassigning ItemsSource reloads the
				// rows so their check boxes show the new state.
				foreach (QuestionReference qref in group.Questions)
					selectedQuestions[qref] = true;
				QuestionList.ItemsSource = group.Questions.ToArray();
			}
			this.RenderInternal();
		}

		void unselectAllMenuItem_Click(Object sender, EventArgs e)
		{
			if (SourceGroupComboBox.SelectedItem != null)
			{
				var group = (QuestionGroup) SourceGroupComboBox.SelectedItem;
				// Only the shown group's questions are removed, so picks from other groups stay.
				foreach (QuestionReference qref in group.Questions)
					selectedQuestions.Remove(qref);
				QuestionList.ItemsSource = group.Questions.ToArray();
			}
			this.RenderInternal();
		}

		/// <summary>
		/// Import needs at least one selected question; Link is also enabled only for a source file
		/// that is not .txt.
		/// </summary>
		void RenderInternal()
		{
			ImportCopiesButton.IsEnabled = selectedQuestions.Count > 0;
			ImportLinkedButton.IsEnabled = selectedQuestions.Count > 0 && string.Compare(Path.GetExtension(FilePathTextBox.Text), ".txt", true) != 0;
		}

		void linkToExternalQuestionsButton_Click(Object sender, RoutedEventArgs e)
		{
			var list = new QuestionReference[selectedQuestions.Keys.Count];
			selectedQuestions.Keys.CopyTo(list, 0);
			// Links the selected questions of the external file into the chosen target group.
			Exam.Current.LinkToExternalQuestions((QuestionGroup)TargetGroupComboBox.SelectedItem, 
                this.ImportedExam.Filename, list);

			// Exam.Lock receives the current user's name by reference; when it fails, the value it
			// leaves there is named in the warning as the one using the file.
			var modifiedBy = String.Format("{0} {1}", User.Current.FirstName, User.Current.LastName);
			if (!Exam.Lock(this.ImportedExam.Filename, ref modifiedBy))
				Forms.MessageBox.Show(String.Format("The external question file could not be saved to disk because it is currently in use by {0}.  The questions were linked successfully, but you will have to save the external question file manually.", modifiedBy), "QuizzZer", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);

			this.DialogResult = true;
		}

		void saveButton_Click(Object sender, RoutedEventArgs e)
		{
			// The Link button is enabled only for a non-.txt file with a selection; in that case
			// the user is asked first, and No keeps the dialog open.
			if (ImportLinkedButton.IsEnabled)
				if (Forms.MessageBox.Show("The two files cannot be the same", "QuizzZer", 
					Forms.MessageBoxButtons.YesNo, Forms.MessageBoxIcon.Question) == Forms.DialogResult.No)
					return;
			
			var list = new QuestionReference[selectedQuestions.Keys.Count];
			selectedQuestions.Keys.CopyTo(list, 0);
			// Copies the selected questions from the source file path into the target group.
			Exam.Current.ImportExternalQuestions(FilePathTextBox.Text, (QuestionGroup)TargetGroupComboBox.SelectedItem, list);
			this.DialogResult = true;
		}

		/// <summary>
		/// Sets the list selection by hand after a click on a question panel. anchorIndex is the
		/// panel's row, and clickedIndex is the list's SelectedIndex at release. When Shift is
		/// held, the event is marked handled so the list skips its own Shift handling.
		/// </summary>
		void questPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var anchorIndex = QuestionList.Items.IndexOf(((FrameworkElement)sender).DataContext);
			var clickedIndex = QuestionList.SelectedIndex;
			if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
				e.Handled = true;
			// Deferred to the dispatcher so it runs after the current input. Switching to Single
			// and back leaves the anchor row as the only selection, with focus. If Shift is still
			// held and there was a prior selection, the rows between the two indices are added:
			// anchorIndex 2 with clickedIndex 5 gives rows 2 to 5, and 6 with 3 gives rows 6 down
			// to 3.
			this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
				(ThreadStart)delegate() 
				{
					QuestionList.SelectionMode = SelectionMode.Single; 
					QuestionList.SelectedIndex = anchorIndex;
					var container = QuestionList.ItemContainerGenerator.ContainerFromIndex(anchorIndex) as FrameworkElement;
					if (container != null)
						container.Focus();
					QuestionList.SelectionMode = SelectionMode.Extended;

					if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && clickedIndex > -1)
					{
						QuestionList.SelectedItems.Clear();
						if (anchorIndex <= clickedIndex)
						{
							for (var i = anchorIndex; i <= clickedIndex; i++)
								QuestionList.SelectedItems.Add(QuestionList.Items[i]);
						}
						else
						{
							for (var i = anchorIndex; i >= clickedIndex; i--)
								QuestionList.SelectedItems.Add(QuestionList.Items[i]);
						}
					}
				});
		}

		void questPanel_Loaded(object sender, RoutedEventArgs e)
		{
			((QuestionPreview)sender).Render();
		}
	}
}
