/*
 * Hosts the WPF editor for an exam's question groups and questions: a group list, a question list,
 * a preview of a single selected question, and links that add, edit, duplicate, delete, reorder,
 * regroup and change the usage or weight of questions. Refresh is the hub: it rebuilds the
 * question list either from the selected group or, when a search filter is set, from the exam's
 * filtered questions, then restores the selection. Most handlers mutate data through the Exam (the
 * DataContext or Exam.Current), save it, then call RefreshQuestionCounts and Refresh so counts and
 * the list reflect the change. The per-row radio buttons and weight box read their state on Loaded
 * and write it back on Checked or TextChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Lorlaria.Data;
using Lorlaria.Viewer;
using DalviLin.Controls;
using DalviLin.Data;


namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for QuestionsCtl.xaml
    /// </summary>
    public partial class QuestionsCtl : UserControl
    {

        /// <summary>
        /// Loads the clear-arrow image, anchors the usage popup and restores the remember-choice
        /// checkbox from the local settings store; if the setting is absent or not a boolean
        /// string, TryParse fails and the checkbox keeps its markup default.
        /// </summary>
        public QuestionsCtl()
        {
            this.InitializeComponent();

            WindowUtils.LoadImage(ClearImage, "Creator/images/arrow_leftright.gif");

            // The popup opened by lnkMove_Click appears next to ChangeUsageLink.
            UsagePopup.PlacementTarget = ChangeUsageLink;
            bool val;
            // chkSingleGroup_Checked writes this setting with bool.ToString(), so it holds "True"
            // or "False", which TryParse reads back.
            if (bool.TryParse(LocalDB.Current.GetSetting("questionsShowGroup"), out val))
                RememberChoiceBox.IsChecked = val;
        }


        /// <summary>
        /// Binds the group list to Exam.Current's groups rather than to the new DataContext value;
        /// when Exam.Current is null nothing changes and the previous list stays. Refresh then
        /// reads the DataContext itself.
        /// </summary>
        private void QuestionsCtl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Lorlaria.Data.Exam.Current != null)
            {
                GroupList.ItemsSource = Lorlaria.Data.Exam.Current.QuestionGroups;
                Refresh();
            }
        }

        /// <summary>
        /// The default group cannot be deleted, so the delete link is disabled for it and for no
        /// selection. Refresh rebuilds the question list for the newly selected group before its
        /// counts are refreshed.
        /// </summary>
        private void lstGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QuestionGroup group = (QuestionGroup)GroupList.SelectedItem;
            DeleteGroupLink.IsEnabled = (group != null && !group.IsDefault);

            Refresh();
            RefreshQuestionCounts();
        }

        /// <summary>
        /// Shows edit and duplicate only for exactly one selected question, and remove, move
        /// up/down and move-to-group for one or more. The remove label becomes "Remove question
        /// from exam" only when a single linked question is selected; any multi-selection reads
        /// "Delete question", matching the wording lnkDelete_Click uses.
        /// </summary>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (QuestionList.SelectedItems.Count > 0)
            {
                EditQuestionLink.Visibility = (QuestionList.SelectedItems.Count == 1) ? Visibility.Visible : Visibility.Collapsed;
                DuplicateQuestionLink.Visibility = (QuestionList.SelectedItems.Count == 1) ? Visibility.Visible : Visibility.Collapsed;
                RemoveQuestionLink.Visibility = Visibility.Visible;
                RemoveQuestionLink.Text = (QuestionList.SelectedItems.Count == 1) && ((QuestionReference)QuestionList.SelectedItems[0]).Question.IsLinked ? "Remove question from exam" : "Delete question";
                MoveQuestionUpLink.Visibility = Visibility.Visible;
                MoveQuestionDownLink.Visibility = Visibility.Visible;
                MoveToGroupLink.Visibility = Visibility.Visible;
            }
            else
            {
                EditQuestionLink.Visibility = Visibility.Collapsed;
                DuplicateQuestionLink.Visibility = Visibility.Collapsed;
                RemoveQuestionLink.Visibility = Visibility.Collapsed;
                RemoveQuestionLink.Text = "Delete question";
                MoveQuestionUpLink.Visibility = Visibility.Collapsed;
                MoveQuestionDownLink.Visibility = Visibility.Collapsed;
                MoveToGroupLink.Visibility = Visibility.Collapsed;
            }

            if (QuestionList.SelectedItem != null && QuestionList.SelectedItems.Count == 1)
            {
                // A new preview is built for each single selection, with the selected reference as
                // its DataContext, and rendered after it is attached to PreviewHost; any other
                // selection count clears the preview.
                Lorlaria.Viewer.QuestionPreview prev = new Lorlaria.Viewer.QuestionPreview() { DataContext = QuestionList.SelectedItem };
                PreviewHost.Child = prev;
                prev.Render();
            }
            else PreviewHost.Child = null;
        }

        /// <summary>
        /// Clicks that land on scrollbar or button chrome are ignored, so operating the list's
        /// scrollbar does not open the editor.
        /// </summary>
        private void OpenQuestionForEdit(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource is Microsoft.Windows.Themes.ScrollChrome || e.OriginalSource is Microsoft.Windows.Themes.ButtonChrome))
                return;
            EditSelectedQuestion();
        }

        /// <summary>
        /// Opens a modal editor for the first selected question within the selected group. Counts
        /// and the list are refreshed after the dialog closes whatever its result.
        /// </summary>
        private void EditSelectedQuestion()
        {
            if (QuestionList.SelectedItem != null)
            {
                QuestionBase question = ((QuestionReference)QuestionList.SelectedItem).Question;
                QuestionEditorWnd wnd = new QuestionEditorWnd((QuestionGroup)GroupList.SelectedItem, question);
                wnd.ShowDialog();
                RefreshQuestionCounts();
                Refresh();
            }
        }

        /// <summary>
        /// Stores the search text on the Exam; Refresh switches to the filtered view when it is
        /// non-empty and back to the group view when it is empty.
        /// </summary>
        private void searchCtl_SearchChanged(object sender, EventArgs e)
        {
            Exam exam = (Exam)this.DataContext;
            exam.Filter = SearchBox.SearchValue;
            Refresh();
        }

        /// <summary>
        /// Rebuilds QuestionList from the current group or filter while keeping the user's
        /// selection, falling back to the first item when nothing survives.
        /// </summary>
        private void Refresh()
        {

            // The selection must be copied first: UnloadGrid sets ItemsSource to null, which
            // empties the list and therefore its selection.
            List<object> selectedQuestions = new List<object>();
            foreach (QuestionReference question in QuestionList.SelectedItems)
                selectedQuestions.Add(question);

            // unload QuestionList items to free up memory
            UnloadGrid();
            // Collect, wait for finalizers, then collect again, so objects released by finalizers
            // in the first pass are also reclaimed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Exam exam = (Exam)this.DataContext;
            if (exam != null)
            {
                QuestionGroup group = (QuestionGroup)GroupList.SelectedItem;

                // New questions go to whichever group is selected; this is reassigned on every
                // refresh, including to null when no group is selected.
                exam.QuestionGroupForNewQuestions = group;
                // Empty filter: show the group list and only the selected group's references whose
                // Question is non-null. With no group the list is empty and NoGroupText replaces
                // the questions panel.
                if (string.IsNullOrEmpty(exam.Filter))
                {
                    ListBorder.Visibility = Visibility.Visible;
                    List<QuestionReference> questions = new List<QuestionReference>();
                    if (group != null)
                        foreach (QuestionReference reference in group.Questions)
                            if (reference.Question != null)
                                questions.Add(reference);

                    QuestionList.ItemsSource = questions;
                    NoGroupText.Visibility = (group == null) ? Visibility.Visible : Visibility.Collapsed;
                    QuestionsPanel.Visibility = (group != null) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    // Non-empty filter: the group list is hidden and the exam's FilteredQuestions
                    // are copied into an array as the list source.
                    ListBorder.Visibility = Visibility.Collapsed;
                    QuestionList.ItemsSource = exam.FilteredQuestions.ToArray();
                }
            }
            // Reselection goes through SelectedItems, so it does not depend on item containers
            // having been generated for the new source.
            foreach (object question in selectedQuestions)
            {
                // Only references that are still present in the new source are reselected;
                // Contains compares with Equals, so a reference that is no longer present is
                // silently dropped.
                if (QuestionList.Items.Contains(question))
                    QuestionList.SelectedItems.Add(question);
            }

            // fallback
            if (QuestionList.SelectedItems.Count == 0 && QuestionList.Items.Count > 0)
                QuestionList.SelectedItem = QuestionList.Items[0];
        }

        /// <summary>
        /// Recounts questions for the selected group only; does nothing when no group is selected.
        /// </summary>
        private void RefreshQuestionCounts()
        {
            if (GroupList.SelectedItem != null)
                ((QuestionGroup)GroupList.SelectedItem).RefreshQuestionCounts();
        }

        /// <summary>
        /// Imports into the selected group; the list and counts are refreshed only when the dialog
        /// returns true.
        /// </summary>
        private void lnkImport_Click(object sender, EventArgs e)
        {
            ImportQuestionsWnd wnd = new ImportQuestionsWnd((QuestionGroup)GroupList.SelectedItem);
            bool? result = wnd.ShowDialog();
            if (result.HasValue && result.Value)
            {
                RefreshQuestionCounts();
                Refresh();
            }
        }

        /// <summary>
        /// Loaded handlers for each row's radio buttons tick the one matching the reference's
        /// Usage; a null DataContext leaves it unchecked. Setting IsChecked to true raises Checked,
        /// but the Checked handlers skip saving because the usage already matches.
        /// </summary>
        private void PracticeRadio_Loaded(object sender, RoutedEventArgs e)
        {
            RadioButton radio = (RadioButton)sender;
            radio.IsChecked = radio.DataContext != null && ((QuestionReference)radio.DataContext).Usage == QuestionUsage.Practice;
        }

        private void ExamRadio_Loaded(object sender, RoutedEventArgs e)
        {
            RadioButton radio = (RadioButton)sender;
            radio.IsChecked = radio.DataContext != null && ((QuestionReference)radio.DataContext).Usage == QuestionUsage.Exam;
        }

        private void ExampleRadio_Loaded(object sender, RoutedEventArgs e)
        {
            RadioButton radio = (RadioButton)sender;
            radio.IsChecked = radio.DataContext != null && ((QuestionReference)radio.DataContext).Usage == QuestionUsage.Example;
        }

        private void WeightBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            // Shows the weight using the format string from T.U(144), or 1 when the box has no
            // reference.
            box.Text = string.Format(T.U(144), box.DataContext != null ? ((QuestionReference)box.DataContext).Weight : 1f);
        }

        /// <summary>
        /// Saves only on a real change of usage, so the Checked event raised by
        /// PracticeRadio_Loaded does not write to the exam. The DataContext must be an Exam here.
        /// </summary>
        private void PracticeRadio_Checked(object sender, RoutedEventArgs e)
        {
            QuestionReference reference = ((RadioButton)sender).DataContext as QuestionReference;
            if (reference != null && reference.Usage != QuestionUsage.Practice)
            {
                reference.Usage = QuestionUsage.Practice;
                ((Exam)this.DataContext).SaveQuestionReference(reference);
                RefreshQuestionCounts();
            }
        }

        private void ExamRadio_Checked(object sender, RoutedEventArgs e)
        {
            QuestionReference reference = ((RadioButton)sender).DataContext as QuestionReference;
            if (reference != null && reference.Usage != QuestionUsage.Exam)
            {
                reference.Usage = QuestionUsage.Exam;
                ((Exam)this.DataContext).SaveQuestionReference(reference);
                RefreshQuestionCounts();
            }
        }

        private void ExampleRadio_Checked(object sender, RoutedEventArgs e)
        {
            QuestionReference reference = ((RadioButton)sender).DataContext as QuestionReference;
            if (reference != null && reference.Usage != QuestionUsage.Example)
            {
                reference.Usage = QuestionUsage.Example;
                ((Exam)this.DataContext).SaveQuestionReference(reference);
                RefreshQuestionCounts();
            }
        }

        /// <summary>
        /// The text written by WeightBox_Loaded equals the formatted weight, so the comparison
        /// keeps that initial fill from saving. Text that float.TryParse rejects (current culture)
        /// is ignored and the stored weight stays unchanged.
        /// </summary>
        private void WeightBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            QuestionReference reference = box.DataContext as QuestionReference;
            if (reference != null && string.Format(T.U(144), reference.Weight) != box.Text)
            {
                float weight;
                if (float.TryParse(box.Text, out weight))
                {
                    reference.Weight = weight;
                    ((Exam)this.DataContext).SaveQuestionReference(reference);
                }
            }
        }

        /// <summary>
        /// Opens the editor without a question, within the selected group. Afterwards it selects
        /// and scrolls to the last item of the rebuilt list, even if the dialog was cancelled.
        /// </summary>
        private void lnkAdd_Click(object sender, EventArgs e)
        {
            QuestionEditorWnd wnd = new QuestionEditorWnd((QuestionGroup)GroupList.SelectedItem);
            wnd.ShowDialog();
            RefreshQuestionCounts();
            Refresh();
            if (QuestionList.Items.Count > 0)
            {
                QuestionList.SelectedItem = QuestionList.Items[QuestionList.Items.Count - 1];
                QuestionList.ScrollIntoView(QuestionList.Items[QuestionList.Items.Count - 1]);
            }
        }

        private void lnkEditQuestion_Click(object sender, EventArgs e)
        {
            EditSelectedQuestion();
        }

        /// <summary>
        /// Duplicates the selected reference and then selects the item right after the original's
        /// old position; for example, duplicating index 3 selects index 4.
        /// </summary>
        private void lnkDuplicate_Click(object sender, EventArgs e)
        {
            int selindex = QuestionList.SelectedIndex;
            Exam.Current.DuplicateLocalQuestion((QuestionReference)QuestionList.SelectedItem);
            RefreshQuestionCounts();
            Refresh();
            QuestionList.SelectedItem = QuestionList.Items[selindex + 1];
            QuestionList.ScrollIntoView(QuestionList.Items[selindex + 1]);
        }

        /// <summary>
        /// Asks for confirmation, using "remove" for one linked question and "delete" otherwise,
        /// plus an "s" for several. For each reference, the question itself is deleted only when
        /// the reference's File is null; the reference is always deleted.
        /// </summary>
        private void lnkDelete_Click(object sender, EventArgs e)
        {
            if (QuestionList.SelectedItems.Count > 0)
            {
                string leave = (QuestionList.SelectedItems.Count == 1) && ((QuestionReference)QuestionList.SelectedItem).Question.IsLinked ? "remove" : "delete";
                bool yes = System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to {0} the selected question{1}?", leave, (QuestionList.SelectedItems.Count == 1) ? "" : "s"), "Confirmation",
                     System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes;

                if (yes)
                {
                    Exam exam = (Exam)DataContext;
                    foreach (QuestionReference reference in QuestionList.SelectedItems)
                    {
                        if (reference.File == null)
                            exam.DeleteQuestion(reference.Question);
                        exam.DeleteQuestionReference(reference);
                    }

                    RefreshQuestionCounts();
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Moves the selection up as one contiguous block starting one above its first item. The
        /// target starts at the smallest selected index minus one, clamped at 0, and grows by one
        /// per item in ascending order. For selected 2 and 5, item 2 is reordered to 1 and item 5
        /// to 2. For 0 and 3, the target is 0, so item 0 stays and item 3 is reordered to 1.
        /// </summary>
        private void lnkQuestionUp_Click(object sender, EventArgs e)
        {
            int newIndex = int.MaxValue;
            SortedList<int, QuestionReference> list = new SortedList<int, QuestionReference>();
            foreach (QuestionReference question in QuestionList.SelectedItems)
            {
                int index = QuestionList.Items.IndexOf(question);
                if (index < newIndex) newIndex = index;
                list[index] = question;
            }
            newIndex--;
            if (newIndex < 0) newIndex = 0;
            // Items whose index is not above the target are already in place and are not
            // reordered, but the target still advances past them.
            for (int i = 0; i < list.Count; i++)
            {
                int index = list.Keys[i];
                QuestionReference question = list[index];
                if (index > newIndex)
                    Exam.Current.ReorderQuestion(question, newIndex);
                newIndex++;
            }
            // Scrolls to the topmost moved item; the selection is restored by Refresh.
            Refresh();
            if (list.Count > 0)
                QuestionList.ScrollIntoView(list.Values[0]);
        }

        /// <summary>
        /// Mirror of moving up: the target starts at the largest selected index plus one, clamped
        /// at the last index, and shrinks by one per item walking from the bottom. With 10 items
        /// and 3 and 6 selected, item 6 is reordered to 7 and item 3 to 6; selecting the last item
        /// leaves it where it is.
        /// </summary>
        private void lnkQuestionDown_Click(object sender, EventArgs e)
        {
            int newIndex = 0;
            SortedList<int, QuestionReference> list = new SortedList<int, QuestionReference>();
            foreach (QuestionReference question in QuestionList.SelectedItems)
            {
                int index = QuestionList.Items.IndexOf(question);
                if (index > newIndex) newIndex = index;
                list[index] = question;
            }
            newIndex++;
            if (newIndex > QuestionList.Items.Count - 1) newIndex = QuestionList.Items.Count - 1;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                int index = list.Keys[i];
                QuestionReference question = list[index];
                if (index < newIndex)
                    Exam.Current.ReorderQuestion(question, newIndex);
                newIndex--;
            }
            Refresh();
            // Scrolls to the bottommost moved item.
            if (list.Count > 0)
                QuestionList.ScrollIntoView(list.Values[list.Count - 1]);
        }

        /// <summary>
        /// After the target is chosen in the dialog, each reference is taken out of its owning
        /// group, or out of the current group when its Owner is not a QuestionGroup. It is then
        /// added to the target and re-owned, and the reference is saved.
        /// </summary>
        private void lnkMoveQuestions_Click(object sender, EventArgs e)
        {
            if (GroupList.SelectedItem != null && QuestionList.SelectedItems.Count > 0)
            {
                QuestionGroup fromGroup = (QuestionGroup)GroupList.SelectedItem;
                MoveQuestionsToGroupWnd wnd = new MoveQuestionsToGroupWnd(QuestionList.SelectedItems.Count, fromGroup);
                bool? result = wnd.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    foreach (QuestionReference reference in QuestionList.SelectedItems)
                    {
                        QuestionGroup sourceGroup = (reference.Owner as QuestionGroup) ?? fromGroup;
                        sourceGroup.Questions.Remove(reference);
                        // Source groups other than the current one are saved immediately; the
                        // current and target groups are saved once after the loop.
                        if (sourceGroup != fromGroup)
                            Exam.Current.SaveQuestionGroup(sourceGroup);
                        wnd.MoveToGroup.Questions.Add(reference);
                        reference.Owner = wnd.MoveToGroup;
                        Exam.Current.SaveQuestionReference(reference);
                    }
                    Exam.Current.SaveQuestionGroup(fromGroup);
                    Exam.Current.SaveQuestionGroup(wnd.MoveToGroup);
                    // Selecting the target group shows where the questions went and rebuilds the
                    // question list through lstGroups_SelectionChanged.
                    GroupList.SelectedItem = wnd.MoveToGroup;
                }
            }
        }

        /// <summary>
        /// Selects and scrolls to the last group, which is read from GroupList after
        /// AddQuestionGroup.
        /// </summary>
        private void lnkAddGroup_Click(object sender, EventArgs e)
        {
            Exam.Current.AddQuestionGroup();
            GroupList.SelectedItem = GroupList.Items[GroupList.Items.Count - 1];
            GroupList.ScrollIntoView(GroupList.Items[GroupList.Items.Count - 1]);
        }

        /// <summary>
        /// Empty groups are deleted without asking, with no group to move questions to. Otherwise
        /// the dialog decides both whether to delete and which group receives the questions.
        /// </summary>
        private void lnkDeleteGroup_Click(object sender, EventArgs e)
        {
            QuestionGroup group = (QuestionGroup)GroupList.SelectedItem;
            if (group != null)
            {
                bool delete = true;
                QuestionGroup newGroup = null;
                if (group.Questions.Count > 0)
                {
                    DeleteQuestionGroupWnd wnd = new DeleteQuestionGroupWnd(group);
                    bool? result = wnd.ShowDialog();
                    delete = result.HasValue && result.Value;
                    newGroup = wnd.MoveToGroup;
                }
                if (delete)
                {
                    Exam.Current.DeleteQuestionGroup(group, newGroup);
                }
            }
        }

        /// <summary>
        /// Swaps the selected group with the one above it (not for the first group) and then
        /// re-selects it, so the selection follows the moved group.
        /// </summary>
        private void lnkMoveGroupUp_Click(object sender, EventArgs e)
        {
            if (GroupList.SelectedIndex > -1 && GroupList.SelectedIndex > 0)
            {
                QuestionGroup group = (QuestionGroup)GroupList.Items[GroupList.SelectedIndex];
                Exam.Current.ReorderQuestionGroups(group, (QuestionGroup)GroupList.Items[GroupList.SelectedIndex - 1]);
                GroupList.SelectedItem = group;
            }
        }

        /// <summary>
        /// Same as moving up, with the group below; disabled for the last group.
        /// </summary>
        private void lnkMoveGroupDown_Click(object sender, EventArgs e)
        {
            if (GroupList.SelectedIndex > -1 && GroupList.SelectedIndex < GroupList.Items.Count - 1)
            {
                QuestionGroup group = (QuestionGroup)GroupList.Items[GroupList.SelectedIndex];
                Exam.Current.ReorderQuestionGroups(group, (QuestionGroup)GroupList.Items[GroupList.SelectedIndex + 1]);
                GroupList.SelectedItem = group;
            }
        }

        private void lnkMove_Click(object sender, EventArgs e)
        {
            UsagePopup.IsOpen = true;
        }

        /// <summary>
        /// Applies the option picked in the usage popup to every selected reference and saves each
        /// one. If none of the three radios is checked, the popup just closes.
        /// </summary>
        private void rbtMoveTo_Checked(object sender, RoutedEventArgs e)
        {
            QuestionUsage? usage;
            if (FirstUsageRadio.IsChecked.HasValue && FirstUsageRadio.IsChecked.Value)
                usage = QuestionUsage.Practice;
            else if (SecondUsageRadio.IsChecked.HasValue && SecondUsageRadio.IsChecked.Value)
                usage = QuestionUsage.Exam;
            else if (ThirdUsageRadio.IsChecked.HasValue && ThirdUsageRadio.IsChecked.Value)
                usage = QuestionUsage.Example;
            else
            {
                UsagePopup.IsOpen = false;
                return;
            }

            foreach (QuestionReference reference in QuestionList.SelectedItems)
            {
                reference.Usage = usage.Value;
                Exam.Current.SaveQuestionReference(reference);
            }
            // Unchecking all three lets the same option raise Checked again the next time the
            // popup opens; Refresh reloads the row radios with the new usage.
            FirstUsageRadio.IsChecked = false;
            SecondUsageRadio.IsChecked = false;
            ThirdUsageRadio.IsChecked = false;
            UsagePopup.IsOpen = false;
            Refresh();
        }

        /// <summary>
        /// Releases both lists. GroupList stays empty until QuestionsCtl_DataContextChanged binds
        /// it again.
        /// </summary>
        public void Clear()
        {
            UnloadList();
            UnloadGrid();
        }

        /// <summary>
        /// Detaches content and data from each generated group container before dropping the
        /// source. Items without a realized container return null and are skipped.
        /// </summary>
        private void UnloadList()
        {
            foreach (QuestionGroup group in GroupList.Items)
            {
                ListBoxItem lbItem = (ListBoxItem)GroupList.ItemContainerGenerator.ContainerFromItem(group);
                if (lbItem != null)
                {
                    lbItem.Content = null;
                    lbItem.DataContext = null;
                }
            }
            GroupList.ItemsSource = null;
        }

        /// <summary>
        /// Does the same for the question list. It runs before each rebuild in Refresh and from
        /// Clear.
        /// </summary>
        private void UnloadGrid()
        {
            foreach (QuestionReference reference in QuestionList.Items)
            {
                ListBoxItem lbItem = (ListBoxItem)QuestionList.ItemContainerGenerator.ContainerFromItem(reference);
                if (lbItem != null)
                {
                    lbItem.Content = null;
                    lbItem.DataContext = null;
                }
            }
            QuestionList.ItemsSource = null;
        }


        /// <summary>
        /// Unchecks the remember-choice checkbox.
        /// </summary>
        private void ClearImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RememberChoiceBox.IsChecked = false;
        }

        private void lnkInfo_Click(object sender, EventArgs e)
        {
            QUsageReportWnd wnd = new QUsageReportWnd();
            wnd.ShowDialog();
        }

        private void chkSingleGroup_Checked(object sender, RoutedEventArgs e)
        {
            // Stores the checkbox state for the constructor to restore; an indeterminate state is
            // stored as "False".
            LocalDB.Current.SetSetting("questionsShowGroup", (RememberChoiceBox.IsChecked.HasValue && RememberChoiceBox.IsChecked.Value).ToString());
        }

    }
}
