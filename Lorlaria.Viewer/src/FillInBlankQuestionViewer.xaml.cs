using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Lorlaria.Data;

namespace Lorlaria.Viewer
{
	/// <summary>
	/// Shows a fill-in-the-blank question: its texts, and for each blank its text and a box to type
	/// the answer in, or a list of the answers to choose from.
	/// </summary>
	public partial class FillInBlankQuestionViewer : UserControl, IQuestionViewer
	{
		internal bool RandomizeOrder;
		internal bool AnswersRevealed;
		bool IsReadOnly;

		public FillInBlankQuestionViewer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This is read only when the boxes are built, so a change applies at the next rebuild.
		/// </summary>
		public bool AllowRandomized
		{
			get { return RandomizeOrder; }
			set { RandomizeOrder = value; }
		}

		public bool ShowCorrectAnswer
		{
			get { return AnswersRevealed; }
			set
			{
				// Rebuilding replaces every box, so answers typed so far are dropped from the
				// view.
				AnswersRevealed = value;
				UpdateUI();
			}
		}

		public bool ReadOnly
		{
			get { return IsReadOnly; }
			set
			{
				// Only the existing boxes are switched; nothing is rebuilt.
				IsReadOnly = value;
				ApplyReadOnly();
			}
		}

		/// <summary>
		/// The answers can't be changed while read-only or while the correct answers are shown.
		/// </summary>
		void ApplyReadOnly()
		{
			foreach (Control box in AnswerBoxes)
			{
				// A read-only TextBox still lets its text be selected; the other boxes are
				// disabled instead.
				if (box is TextBox)
					((TextBox)box).IsReadOnly = IsReadOnly || AnswersRevealed;
				else
					box.IsEnabled = !(IsReadOnly || AnswersRevealed);
			}
		}

		IEnumerable<Control> AnswerBoxes
		{
			// The Tag tells answer boxes apart from the text viewers. They come in element order,
			// which CurrentAnswer relies on.
			get { return AnswerPanel.Children.OfType<Control>().Where(c => c.Tag is FillBlankElement); }
		}

		private void AnswerPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			AnswerPanel.Children.Clear();
			FillInBlankQuestion question = AnswerPanel.DataContext as FillInBlankQuestion;
			if (question == null)
				return;

			foreach (ElementBase element in question.Elements)
			{
				TextElement text = element as TextElement;
				if (text == null)
					continue;
				if (!Exam.IsEmptyFlowDocument(text.Text))
					AnswerPanel.Children.Add(new TextRegionViewer { DataContext = text, Margin = new Thickness(0, 4, 0, 0) });

				FillBlankElement blank = element as FillBlankElement;
				if (blank == null)
					continue;
				Control box;
				if (blank.UseDropDown)
				{
					// The list holds the answer and its alternatives, shuffled where allowed.
					List<string> choices = (blank.AlternateAnswers ?? new string[0]).ToList();
					// The answer is put first when the alternatives lack it, so it is always one
					// of the choices.
					if (!choices.Contains(blank.Answer))
						choices.Insert(0, blank.Answer);
					if (AllowRandomized)
						choices = Randomizer.GenerateRandomIndexes(choices.Count).Select(i => choices[i]).ToList();
					// Nothing is preselected unless the answers are revealed.
					box = new ComboBox { ItemsSource = choices, SelectedItem = AnswersRevealed ? blank.Answer : null };
				}
				else
					box = new TextBox { MaxLength = question.MaxAnswerLength, Text = AnswersRevealed ? blank.Answer : "" };
				box.Tag = blank;
				box.MinWidth = 150;
				box.HorizontalAlignment = HorizontalAlignment.Left;
				box.Margin = new Thickness(0, 4, 0, 0);
				AnswerPanel.Children.Add(box);
			}
			// New boxes start editable, so the read-only state is applied after each rebuild.
			ApplyReadOnly();
		}

		#region CurrentAnswer

		/// <summary>
		/// The blanks' answers in element order, split by '¯'; null while every blank is empty.
		/// </summary>
		public string CurrentAnswer
		{
			get
			{
				List<string> answers = AnswerBoxes.Select(b => b is TextBox ? ((TextBox)b).Text : (string)((ComboBox)b).SelectedItem ?? "").ToList();
				// A question left blank stays null, which counts as unanswered.
				if (answers.All(string.IsNullOrEmpty))
					return null;
				// Example: answers "a", "" and "c" give "a¯¯c".
				return string.Join("¯", answers.ToArray());
			}
			set
			{
				// While revealed, the boxes hold the correct answers, which a stored answer must
				// not overwrite.
				if (AnswersRevealed)
					return;
				string[] answers = (value ?? "").Split('¯');
				int i = 0;
				foreach (Control box in AnswerBoxes)
				{
					// Missing parts clear their box and extra parts are ignored. Null clears every
					// box.
					string answer = i < answers.Length ? answers[i] : "";
					if (box is TextBox)
						((TextBox)box).Text = answer;
					else
						((ComboBox)box).SelectedItem = answer;
					i++;
				}
			}
		}

		#endregion CurrentAnswer

		public void UpdateViewerLayout(double ctlWidth)
		{
			foreach (TextRegionViewer text in AnswerPanel.Children.OfType<TextRegionViewer>())
				text.UpdateImageLayout(ctlWidth);
		}

		public bool IsWaitingForImages
		{
			get { return AnswerPanel.Children.OfType<TextRegionViewer>().Any(t => t.IsWaitingForImages); }
		}

		public void ShowComparison(bool isCorrect)
		{
			ComparisonBorder.BorderThickness = new Thickness(1);
			// Green marks a correct answer and red an incorrect one.
			ComparisonBorder.BorderBrush = isCorrect ? new SolidColorBrush(Color.FromRgb(0x3D, 0x9A, 0x36)) : new SolidColorBrush(Color.FromRgb(0xE8, 0x00, 0x00));
		}
	}
}
