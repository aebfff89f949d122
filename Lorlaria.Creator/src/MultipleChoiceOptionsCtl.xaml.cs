using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaria.Creator
{
	/// <summary>
	/// The options of a multiple-choice question beside its editor: the number of answers, more
	/// than one right answer, their order, limiting and partial credit.
	/// </summary>
	public partial class MultipleChoiceOptionsCtl : UserControl
	{
		/// <summary>
		/// False while the controls are filled from the editor, so the change handlers do not write
		/// the editor's own values back into it.
		/// </summary>
		bool IsReady;
		readonly MultipleChoiceEditCtl Editor;

		public MultipleChoiceOptionsCtl(MultipleChoiceEditCtl editCtl)
		{
			InitializeComponent();
			Editor = editCtl;
			Editor.PropertyChanged += (sender, e) => UpdateFromEditor();
			UpdateFromEditor();
		}

		void UpdateFromEditor()
		{
			IsReady = false;
			numAnswersTextBox.Text = Editor.AnswerCount.ToString();
			AllowMultipleAnswersCheckBox.IsChecked = Editor.AllowMultipleAnswers;
			RandomizeAnswersCheckBox.IsChecked = Editor.RandomizeAnswers;
			LimitAnswersCheckBox.IsChecked = Editor.LimitAnswers;
			AllowPartialCheckBox.IsChecked = Editor.AllowPartial;
			IsReady = true;
		}

		void AnswerCountDownImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The editor holds the count between 2 and 50.
			Editor.AnswerCount--;
		}

		void AnswerCountUpImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Editor.AnswerCount++;
		}

		void numAnswersTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// A typed count that is no number shows the editor's count again.
			int count;
			if (int.TryParse(numAnswersTextBox.Text, out count) && count != Editor.AnswerCount)
				Editor.AnswerCount = count;
			else
				numAnswersTextBox.Text = Editor.AnswerCount.ToString();
		}

		void CheckBox_Changed(object sender, RoutedEventArgs e)
		{
			if (!IsReady)
				return;
			if (sender == AllowMultipleAnswersCheckBox)
				Editor.AllowMultipleAnswers = AllowMultipleAnswersCheckBox.IsChecked == true;
			else if (sender == RandomizeAnswersCheckBox)
				Editor.RandomizeAnswers = RandomizeAnswersCheckBox.IsChecked == true;
			else if (sender == LimitAnswersCheckBox)
				Editor.LimitAnswers = LimitAnswersCheckBox.IsChecked == true;
			else
				Editor.AllowPartial = AllowPartialCheckBox.IsChecked == true;
		}
	}
}
