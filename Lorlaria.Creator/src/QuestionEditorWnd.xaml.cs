/*
 * Hosts a window that creates a question or edits one question of a group, showing an editor
 * control built for the type picked in the type combo box. The one-argument constructor starts a
 * new question. The two-argument one finds the question's index in the group and loads its fields,
 * and Previous/Next then walk the group. Any edit enables Apply. Commit asks the editor to
 * validate and generate a fresh question object, copies the shared fields onto it, then either
 * replaces the old question in Exam.Current or saves it with a new reference in TargetGroup.
 * PromptForSave runs before navigating and closing so that pending edits can be kept or dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Forms;

using Lorlaria.Data;
using Allador.Util;
using DalviLin.Data;

namespace Lorlaria.Creator
{
	public partial class QuestionEditorWnd: Window
	{
		/// <summary>
		/// Group that receives new questions; its Questions list drives Previous/Next navigation.
		/// </summary>
		internal QuestionGroup TargetGroup = null;
        /// <summary>
        /// Filled by LoadQuestion with each group reference whose Question is set; it is added to
        /// on every load and not cleared here.
        /// </summary>
        List<QuestionReference> QuestionReferences = new List<QuestionReference>();
        /// <summary>
        /// Index of the loaded question in TargetGroup.Questions; -1 when the question is not in
        /// the group.
        /// </summary>
        int CurrentIndex = 0;
        /// <summary>
        /// True while LoadQuestion fills the controls, so the UpdateQuestionType call fired by the
        /// combo box selection change returns early.
        /// </summary>
        bool IsLoading = false;
        /// <summary>
        /// Folder of the file last picked in the browse dialog, used as the starting folder when no
        /// exhibit is listed.
        /// </summary>
        string LastFileDirectory = null;

		/// <summary>
		/// ctor for adding a new question of type multiple choice
		/// </summary>
		/// <param name="addToQuestionGroup">the question group to which the new question will be added</param>
		public QuestionEditorWnd(QuestionGroup addToQuestionGroup)
		{
			InitializeComponent();
			DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 28, false, null, null, LogoImage);
            InitializeEditor();
			// Question stays null here, so Commit takes the path that saves a new question and
			// adds a reference to this group.
			this.TargetGroup = addToQuestionGroup;
			this.LinkedPanel.Visibility = Visibility.Collapsed;

			// With Question null the objective list is filled but nothing is selected.
			LoadObjectives();
            // Builds the editor for the combo box's initial selection; with Question null the
            // editor starts empty.
            UpdateQuestionType();
		}

		/// <summary>
		/// ctor for editing or viewing an existing question
		/// </summary>
		/// <param name="questionGroup">the question group containing the question</param>
		/// <param name="question">the question to be edited or viewed</param>
		public QuestionEditorWnd(QuestionGroup questionGroup, QuestionBase question)
		{
			InitializeComponent();
			DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 28, false, null, null, LogoImage);
            InitializeEditor();
			// The search compares by reference; if no match is found the index stays -1 and
			// UpdateUI disables both Previous and Next.
			this.CurrentIndex = -1;
			for (int i = 0 ; i < questionGroup.Questions.Count; i++)
			{
				if (questionGroup.Questions[i].Question == question)
				{
					this.CurrentIndex = i;
					break;
				}
			}
			this.TargetGroup = questionGroup;

			LoadQuestion(questionGroup, question);
            UpdateUI();
		}

        /// <summary>
        /// sets up the tabs for the current user type
        /// </summary>
        void InitializeEditor()
        {
            // The explanation and references fields are still read by UpdateQuestionProperties
            // when their tabs are hidden.
            if (User.Current.UserType != UserType.Instructor)
            {
                this.ExplanationTab.Visibility = System.Windows.Visibility.Collapsed;
                this.ReferencesTab.Visibility = System.Windows.Visibility.Collapsed;
                this.AdvancedTab.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.EditorTabs.SelectedIndex = 0;
        }

		/// <summary>
		/// load all the elements of this question into the UI
		/// </summary>
		/// <param name="question">the question whose elements should be loaded</param>
		void LoadQuestion(QuestionGroup questionGroup, QuestionBase question)
        {
            // Edit mode shows navigation and Apply and hides OK and Cancel; PromptForSave only
            // prompts while Apply is visible.
            this.PreviousButton.Visibility = System.Windows.Visibility.Visible;
            this.NextButton.Visibility = System.Windows.Visibility.Visible;
            this.ApplyButton.Visibility = System.Windows.Visibility.Visible;
            this.OkButton.Visibility = System.Windows.Visibility.Collapsed;
            this.CancelButton.Visibility = System.Windows.Visibility.Collapsed;

			foreach (QuestionReference qr in questionGroup.Questions)
			{
				if (qr.Question != null)
					this.QuestionReferences.Add(qr);
			}

			// Set before the controls are filled, because LoadObjectives and UpdateQuestionType
			// both read Question.
			this.Question = question;

            if (!question.IsLinked)
            {
                this.LinkedPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.LinkedPanel.Visibility = System.Windows.Visibility.Visible;
                // A linked question whose database password differs from the current exam's hides
                // the OK and Apply buttons and shows a status message.
                if (Exam.Current.Password != Exam.ExtractPassword(Question.Database))
                {
                    this.OkButton.Visibility = System.Windows.Visibility.Collapsed;
                    this.ApplyButton.Visibility = System.Windows.Visibility.Collapsed;
                    StatusText.Text = global::T.U(119);
                }
            }

            // Setting TypeComboBox.SelectedIndex fires OnSelectionChanged; IsLoading makes that
            // call skip the rebuild, so the editor is built once after the finally block.
            IsLoading = true;
            try
            {
                NameTextBox.Text = question.Name;

                // Maps the runtime type name of the question to a combo box item; an unmatched
                // type leaves the selection unchanged.
                string qt = Question.GetType().ToString();
                if (qt == global::T.U(120))
                    this.TypeComboBox.SelectedIndex = this.TypeComboBox.Items.IndexOf(global::T.U(124));
                else if (qt == global::T.U(121))
                    this.TypeComboBox.SelectedIndex = this.TypeComboBox.Items.IndexOf(global::T.U(125));
                else if (qt == global::T.U(122))
                    this.TypeComboBox.SelectedIndex = this.TypeComboBox.Items.IndexOf(global::T.U(126));
                else if (qt == global::T.U(123))
                    this.TypeComboBox.SelectedIndex = this.TypeComboBox.Items.IndexOf(global::T.U(127));

				this.ExplanationRegion.Text = question.Explanation;
				this.ReferencesRegion.Text = question.References;

				LoadObjectives();
            }
            finally
            {
                IsLoading = false;
            }

            UpdateQuestionType();

            // Filling the fields fires change handlers that enable Apply; disabling it here marks
            // the freshly loaded question as unchanged.
            this.ApplyButton.IsEnabled = false;

            UpdateUI();
        }

        /// <summary>
        /// The question being edited; each successful Commit replaces it with the generated object.
        /// For a new question it is null until the first Commit.
        /// </summary>
        public QuestionBase Question { get; private set; }

        /// <summary>
        /// update the enabled state of the buttons for this dialog
        /// </summary>
        void UpdateUI()
        {
            // Example: with 5 questions, index 0 enables only Next, index 4 only Previous, and -1
            // neither.
            this.PreviousButton.IsEnabled = this.CurrentIndex > 0;
            this.NextButton.IsEnabled = CurrentIndex > -1 && CurrentIndex < this.TargetGroup.Questions.Count - 1;
        }

        /// <summary>
        /// handle the cancel button click
        /// </summary>
        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// handle the type combo box selection change by updating the editor control for the new question type
        /// </summary>
        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ApplyButton is checked for null because this handler can run while
            // InitializeComponent is still wiring the named elements.
            UpdateQuestionType();
            if (this.ApplyButton != null)
                this.ApplyButton.IsEnabled = true;
        }

        void UpdateQuestionType()
        {
            // EditorHost is null while InitializeComponent is still running.
            if (this.EditorHost == null || this.IsLoading)
                return;

            UIElement editor = null;
            UIElement options = null;

            // Each known type gets a fresh editor whose PropertyChanged enables Apply; any other
            // selection throws.
            string type = this.TypeComboBox.SelectedItem.ToString();
            if (type == global::T.U(124))
            {
                editor = new MultipleChoiceEditCtl();   //create a multiple choice question editor
                (editor as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(editor_PropertyChanged);
            }
            else if (type == global::T.U(125))
            {
                editor = new DragDropEditCtl();         //create a drag and drop question editor
                (editor as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(editor_PropertyChanged);
            }
            else if (type == global::T.U(126))
            {
                editor = new FillInBlankEditCtl();      //create a fill-in-the-blank question editor
                (editor as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(editor_PropertyChanged);
            }
            else if (type == global::T.U(127))
            {
                editor = new SimQuestionEditCtl();      //create a sim question editor
                (editor as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(editor_PropertyChanged);
            }
            else
                throw new Exception(global::T.U(128));

            ((ScrollViewer)this.EditorHost.Child).Content = editor;

            //if the editor is a question editor, fill in its values
            if (editor is IQuestionEditor)
            {
                // For a new question the editor is left empty.
                if (this.Question != null)
                    (editor as IQuestionEditor).LoadQuestion(this.Question);
                options = (editor as IQuestionEditor).GetOptionsControl();
                // The editor decides whether exhibits apply to its question type, which shows or
                // hides the exhibit section.
                this.ExhibitBorder.Visibility = (editor as IQuestionEditor).AllowExhibit ? Visibility.Visible : Visibility.Collapsed;
            }

            //fill in the exhibit list
            if (this.Question != null)
            {
                // Exhibit is a '|'-separated list of paths, and empty parts are skipped:
                // "a.png||b.png" yields two items.
                this.ExhibitList.Items.Clear();
                if (!string.IsNullOrEmpty(this.Question.Exhibit))
                {
                    string[] files = this.Question.Exhibit.Split('|');
                    foreach (string file in files)
                    {
                        if (file.Length > 0)
                            this.ExhibitList.Items.Add(file);
                    }
                }
            }

            // When the editor gives no options control, options stays null and the host is
            // cleared.
            this.OptionsHost.Child = options;
        }

        #region external event event handlers

        /// <summary>
        /// handle the ok button click, commiting any pending changes
        /// </summary>
        void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // The window closes only if Commit validated and stored the question.
            if (Commit())
                this.DialogResult = true;
        }

        void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
			// Unlike Commit, this removes every reference to the old question, saves the generated
			// question with a new reference in TargetGroup, and closes the dialog.
			IQuestionEditor editor = (IQuestionEditor)((ScrollViewer)this.EditorHost.Child).Content;
			if (!editor.Validate())
				return;

            QuestionBase old = this.Question;

			Exam exam = Exam.Current;

			//delete all the old references to the question
			List<XSimDb.Persistent> references = exam.FindQuestionReferences(old);
			foreach (QuestionReference qr in references)
				exam.DeleteQuestionReference(qr);

			this.Question = CreateQuestion();
			// The name copied from NameTextBox by CreateQuestion is cleared before saving.
			this.Question.Name = string.Empty;

			//fix up question references
			exam.SaveQuestion(this.Question);
			// The reference points at the question by ID; it is saved, added to the group, and
			// then the group itself is saved.
			QuestionReference reference = new QuestionReference() { QuestionId = Question.ID, Owner = this.TargetGroup };
			exam.SaveQuestionReference(reference);
			TargetGroup.Questions.Add(reference);
			exam.SaveQuestionGroup(this.TargetGroup);

			this.DialogResult = true;
        }

        private QuestionBase CreateQuestion()
        {
			IQuestionEditor editor = (IQuestionEditor)((ScrollViewer)this.EditorHost.Child).Content;
            // The editor returns a new object; elements with no owner are attached to it. Nothing
            // is saved here, so OnPreviewClick can use the result.
            QuestionBase question = editor.GenerateQuestion();

            foreach (ElementBase element in question.Elements)
            {
                if (element.Owner == null)
                    element.Owner = question;
            }

            UpdateQuestionProperties(question);

            return question;
        }

        private void UpdateQuestionProperties(QuestionBase q)
        {
            q.Name = this.NameTextBox.Text.Trim();
			q.Explanation = this.ExplanationRegion.Text;
			q.References = this.ReferencesRegion.Text;
			// Guid.Empty is stored when no objective is selected.
			q.ObjectiveId = ObjectiveComboBox.SelectedItem != null ? ((Objective)ObjectiveComboBox.SelectedItem).ID : Guid.Empty;

			// Each item is followed by the separator string, then trailing '|' characters are
			// trimmed from the whole result.
			string exhibit = "";
			foreach (string file in ExhibitList.Items)
				exhibit += file + global::T.U(129);
			exhibit = exhibit.TrimEnd('|');
			q.Exhibit = exhibit;
        }

        private void OnAddExhibitClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.ExhibitPathTextBox.Text))
            {
                string path = this.ExhibitPathTextBox.Text;
                // A relative path is resolved against the exam file's folder, and the stored item
                // is made relative to that folder again.
                if (!Path.IsPathRooted(path))
                    path = Path.Combine(Path.GetDirectoryName(Exam.Current.Filename), path);
                if (File.Exists(path))
                {
                    // The extension is compared without case against four allowed values; any
                    // other file shows an error and is not added.
                    if (string.Compare(Path.GetExtension(path), global::T.U(130), true) != 0 &&
                        string.Compare(Path.GetExtension(path), global::T.U(131), true) != 0 &&
                        string.Compare(Path.GetExtension(path), global::T.U(132), true) != 0 &&
                        string.Compare(Path.GetExtension(path), global::T.U(133), true) != 0)
                    {
                        System.Windows.Forms.MessageBox.Show(global::T.U(134), global::T.U(7), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }

                    string relative = Paths.ExtractRelativePath(Path.GetDirectoryName(Exam.Current.Filename), path);
                    // A path that is already listed is selected rather than added twice; Items.Add
                    // returns the index of the new item.
                    int i = this.ExhibitList.Items.IndexOf(relative);
                    this.ExhibitList.SelectedIndex = i == -1 ? this.ExhibitList.Items.Add(relative) : i;
                    this.ExhibitPathTextBox.Text = "";

					ApplyButton.IsEnabled = true;
				}
                else
                    System.Windows.Forms.MessageBox.Show(global::T.U(135), global::T.U(7), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void OnDeleteExhbitClick(object sender, RoutedEventArgs e)
        {
			// With no selection the index is -1 and nothing is removed.
			if (ExhibitList.SelectedIndex > -1)
			{
				ExhibitList.Items.RemoveAt(ExhibitList.SelectedIndex);
				ApplyButton.IsEnabled = true;
			}
        }

        private void OnBrowseExhibitClick(object sender, RoutedEventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                // Start folder order: the folder of the last listed exhibit, else the last browsed
                // folder, else the exam file's folder.
                string f = this.LastFileDirectory;
                if (ExhibitList.Items.Count > 0)
                    f = Path.GetDirectoryName(Paths.ExpandRelativePath(null, Path.GetDirectoryName(Exam.Current.Filename), (string)this.ExhibitList.Items[this.ExhibitList.Items.Count - 1]));
                if (f == null)
                    f = Path.GetDirectoryName(Exam.Current.Filename);
                dlg.InitialDirectory = f;
                dlg.Title = global::T.U(136);
                dlg.Filter = global::T.U(137);
                dlg.Multiselect = false;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Stored relative to the exam file's folder, the same form that ExhibitList
                    // keeps.
                    this.ExhibitPathTextBox.Text = Paths.ExtractRelativePath(Path.GetDirectoryName(Exam.Current.Filename), dlg.FileName);
                    this.LastFileDirectory = Path.GetDirectoryName(dlg.FileName);
                }
            }
        }

        void OnExhibitListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RemoveExhibitButton.IsEnabled = this.ExhibitList.SelectedItem != null;

            // With no selection (index -1) and two or more items, the Move Down condition still
            // holds; OnMoveLastClick then ignores the click.
            this.MoveUpLink.Visibility = this.ExhibitList.Items.Count > 1 && this.ExhibitList.SelectedIndex > 0 ? Visibility.Visible : Visibility.Collapsed;
            this.MoveDownLink.Visibility = this.ExhibitList.Items.Count > 1 && this.ExhibitList.SelectedIndex < this.ExhibitList.Items.Count -1 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Moves the selected exhibit up one slot, e.g. index 2 to index 1, and keeps it selected.
        /// </summary>
        void OnMoveFirstClick(object sender, EventArgs e)
        {
            int index = this.ExhibitList.SelectedIndex;
            if (index > 0)
            {
                object o = this.ExhibitList.Items[index];
                this.ExhibitList.Items.RemoveAt(index);
                this.ExhibitList.Items.Insert(index - 1, o);
                this.ExhibitList.SelectedIndex = index - 1;
				ApplyButton.IsEnabled = true;
			}
        }

        /// <summary>
        /// Moves the selected exhibit down one slot, unless it is already last.
        /// </summary>
        void OnMoveLastClick(object sender, EventArgs e)
        {
            int index = this.ExhibitList.SelectedIndex;
            if (index > -1 && index < this.ExhibitList.Items.Count -1)
            {
                object o = this.ExhibitList.Items[index];
                this.ExhibitList.Items.RemoveAt(index);
                this.ExhibitList.Items.Insert(index + 1, o);
                this.ExhibitList.SelectedIndex = index + 1;
				ApplyButton.IsEnabled = true;
			}
        }
        #endregion

        private void OnEditBackClick(object sender, RoutedEventArgs e)
        {
			// Pending edits are offered for saving first; choosing Cancel keeps the current
			// question.
			if (!PromptForSave())
				return;
			if (this.CurrentIndex > 0)
            {
                // Walks back past references with no loaded question and stops at 0; if index 0 is
                // empty too, nothing loads.
                int i = this.CurrentIndex - 1;
                while (i > 0 && this.TargetGroup.Questions[i].Question == null)
                    i--;
                if (this.TargetGroup.Questions[i].Question != null)
                {
                    this.CurrentIndex = i;
                    LoadQuestion(this.TargetGroup, this.TargetGroup.Questions[i].Question);
                }
            }
        }

        private void OnEditNextClick(object sender, RoutedEventArgs e)
        {
			if (!PromptForSave())
                return;
			if (this.CurrentIndex > -1 && this.CurrentIndex < this.TargetGroup.Questions.Count - 1)
            {
                // Walks forward past empty references and stops at the last index: with 5 items,
                // CurrentIndex 1 and items 2–3 empty, i ends at 4.
                int i = this.CurrentIndex + 1;
                while (i < this.TargetGroup.Questions.Count - 1 && this.TargetGroup.Questions[i].Question == null)
                    i++;
                if (this.TargetGroup.Questions[i].Question != null)
                {
                    this.CurrentIndex = i;
                    LoadQuestion(this.TargetGroup, this.TargetGroup.Questions[i].Question);
                }
            }
        }

        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            // The result is ignored; a failed validation leaves Apply enabled.
            Commit();
        }

        private bool Commit()
        {
            QuestionBase old = this.Question;
            IQuestionEditor editor = (IQuestionEditor)((ScrollViewer)this.EditorHost.Child).Content;
            if (editor.Validate())
            {
                // GenerateQuestion returns a new object, so the old one's ID and Owner are copied
                // onto it before ReplaceQuestion.
                this.Question = editor.GenerateQuestion();

                foreach (ElementBase element in this.Question.Elements)
                {
                    if (element.Owner == null)
                        element.Owner = this.Question;
                }

                UpdateQuestionProperties(this.Question);

                // old is null only for a new question. After that path runs Question is set, so
                // the next Commit replaces the question instead of adding it again.
                if (old != null)
                {
					this.Question.ID = old.ID;
					this.Question.Owner = old.Owner;
                    Exam.Current.ReplaceQuestion(old, this.Question);
                }
                else
                {
                    Exam.Current.SaveQuestion(this.Question);
                    QuestionReference questionReference = new QuestionReference { QuestionId = this.Question.ID, Owner = this.TargetGroup };
                    Exam.Current.SaveQuestionReference(questionReference);
					this.TargetGroup.Questions.Add(questionReference);
					Exam.Current.SaveQuestionGroup(this.TargetGroup);
				}

                this.ApplyButton.IsEnabled = false;

                return true;
            }
            else
                return false;
        }

        void editor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change in the hosted editor counts as an unsaved edit.
            this.ApplyButton.IsEnabled = true;
        }

        private void OnObjectiveItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			this.ApplyButton.IsEnabled = true;
        }

        private void OnPreviewClick(object sender, EventArgs e)
        {
            // Builds an unsaved question from the current controls without calling Validate, so
            // the preview shows edits not yet applied.
            QuestionBase question = this.CreateQuestion();
            QuestionPreviewWnd dlg = new QuestionPreviewWnd(question);
            dlg.ShowDialog();
        }

		private void OnQuestionEditorClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is cancelled when the user picks Cancel or a Yes commit fails validation.
			e.Cancel = !this.PromptForSave();
		}

		private void Text_Edited(object sender, EventArgs e)
		{
			this.ApplyButton.IsEnabled = true;
		}

		bool PromptForSave()
		{
			// Prompts only when there are unsaved edits and Apply is shown, so a linked question
			// with Apply hidden never prompts. Yes lets the action go on only if Commit succeeds;
			// No drops the edits.
			if (this.ApplyButton.IsEnabled && this.ApplyButton.Visibility == Visibility.Visible)
			{
				switch (System.Windows.Forms.MessageBox.Show(global::T.U(138),
					global::T.U(7), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question))
				{
					case System.Windows.Forms.DialogResult.Cancel:
						return false;
					case System.Windows.Forms.DialogResult.Yes:
						return this.Commit();
					case System.Windows.Forms.DialogResult.No:
						break;
				}
			}
			return true;
		}

		void LoadObjectives()
		{
			// Only the children of each top-level objective are listed. Resetting the selection
			// first leaves none selected when Question is null or its ObjectiveId matches no
			// listed objective.
			ObjectiveComboBox.Items.Clear();
			ObjectiveComboBox.SelectedIndex = -1;

			foreach (Objective group in Exam.Current.Objectives.Items)
			{
				foreach (Objective o in group.Items)
				{
					int i = ObjectiveComboBox.Items.Add(o);
					if (Question != null && Question.ObjectiveId == o.ID)
						ObjectiveComboBox.SelectedIndex = i;
				}
			}
		}

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ApplyButton.IsEnabled = true;
        }
    }
}
