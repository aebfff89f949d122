using System;
using System.Windows;
using DalviLin.Controls;
using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Asks what becomes of the questions of a group being deleted: they go with it, or move to
	/// another group.
	/// </summary>
	public partial class DeleteQuestionGroupWnd : Window
	{
		public DeleteQuestionGroupWnd(QuestionGroup group)
		{
			this.InitializeComponent();

			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, TitleIcon);
			this.PromptText.Text = String.Format("The group \"{0}\" holds {1} question{2}.", group.Name, group.Questions.Count, group.Questions.Count == 1 ? "" : "s");

			// The questions can only move to another group.
			foreach (QuestionGroup qg in Exam.Current.QuestionGroups)
				if (!ReferenceEquals(qg, group))
					TargetGroupComboBox.Items.Add(qg);
			TargetGroupComboBox.SelectedIndex = 0;
			MoveQuestionsRadio.IsEnabled = TargetGroupComboBox.Items.Count > 0;
		}

		/// <summary>
		/// The group the questions move to, or null when they are deleted with their group.
		/// </summary>
		public QuestionGroup MoveToGroup
		{
			get { return MoveQuestionsRadio.IsChecked == true ? (QuestionGroup)TargetGroupComboBox.SelectedItem : null; }
		}

		private void okBut_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void cancelBut_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
