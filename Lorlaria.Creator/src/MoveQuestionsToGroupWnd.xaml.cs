/*
 * A dialog that asks where to move a number of selected questions. It offers every group of the
 * current exam except the current one and returns the pick through MoveToGroup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalviLin.Controls;
using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for MoveQuestionsToGroupWnd.xaml
	/// </summary>
	public partial class MoveQuestionsToGroupWnd : Window
	{
		public MoveQuestionsToGroupWnd(int itemCount, QuestionGroup currentGroup)
		{
			this.InitializeComponent();

			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, TitleIcon);
			this.DataContext = currentGroup;

			// The plural s is added for any count other than one, so 1 reads "question" and 0 or 3
			// read "questions".
			this.PromptText.Text = String.Format("Select a destination group for the {0} selected question{1}", 
				itemCount, itemCount == 1 ? "" : "s");

			foreach (QuestionGroup qg in Exam.Current.QuestionGroups)
				if (!ReferenceEquals(qg, currentGroup))
					TargetGroupComboBox.Items.Add(qg);
			
			TargetGroupComboBox.SelectedIndex = 0;
		}

		public QuestionGroup MoveToGroup
		{
			get { return (QuestionGroup) TargetGroupComboBox.SelectedItem; }
		}

		private void okBut_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void cancelBut_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void questGroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// OK stays enabled only while a target group is selected.
			this.OkButton.IsEnabled = !(TargetGroupComboBox.SelectedItem == null);
		}
	}
}
