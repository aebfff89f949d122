/*
 * Edits a fill-in-the-blank question element: an embedded text region holds the question text, and
 * the answer is either typed into a textbox or picked from a combo box listing the alternate
 * answers. Switching between the two modes moves the typed answer into or out of the alternate
 * list, and the isUpdating flag silences the combo's selection handler while its items are being
 * replaced. Edits from the text region, textbox, combo, checkbox and answers dialog are all
 * forwarded as the Edited event. GenerateElement and LoadElement convert between the control's
 * state and a FillBlankElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Lorlaria.Data;
using DalviLin.Data;
using Allador.Util;

namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for FillBlankTextRegionCtl.xaml
    /// </summary>
    public partial class FillBlankTextRegionCtl : UserControl, IQuestionElementEditor
    {
        /// <summary>
        /// Stays null until AlternateAnswers is first assigned; the getter hides that by returning
        /// an empty array.
        /// </summary>
        private string[] alternateAnswers;
        /// <summary>
        /// True while the combo's items or selection are changed in code, so
        /// cmbAnswers_SelectionChanged neither rewrites Answer nor raises Edited.
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// Initializes a new instance of the <see cref="FillBlankTextRegionCtl"/> class.
        /// </summary>
        public FillBlankTextRegionCtl()
        {
            this.InitializeComponent();
        }

        #region Public Properties
        /// <summary>
        /// Gets or sets the title displayed above the text region
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return textRegion.Title; }
            set { textRegion.Title = value; }
        }

        /// <summary>
        /// Gets or sets the answer in the "primary" textbox
        /// </summary>
        /// <value>The answer.</value>
        public string Answer
        {
            // Reads whichever control is visible; in drop-down mode an empty selection yields ""
            // rather than null.
            get { return (UseDropDown ? (answerComboBox.SelectedItem ?? "") : (answerTextBox.Text)).ToString(); }
            set 
            {
                // Both controls are written so the answer survives a later mode switch; the combo
                // can only select a value that is among its items.
                answerTextBox.Text = value;
                answerComboBox.SelectedItem = value;
            }
        }   

        /// <summary>
        /// Gets or sets the alternate answers
        /// </summary>
        /// <value>The alternate answers.</value>
        public string[] AlternateAnswers
        {
            get { return alternateAnswers ?? new string[0]; }
            set
            {
                // Null and empty entries are dropped, so ["a", "", null, "b"] is stored as ["a",
                // "b"].
                List<string> l = new List<string>();
                if (value != null)
                    foreach (string s in value)
                        if (!String.IsNullOrEmpty(s))
                            l.Add(s);

                alternateAnswers = l.ToArray();
                
                // Captured before the items are replaced, because clearing ItemsSource drops the
                // selection that Answer reads in drop-down mode.
                string answer = Answer;

                // reset item source
                answerComboBox.ItemsSource = null;
                // Clearing first makes the combo rebuild its item list from the new array.
                answerComboBox.ItemsSource = alternateAnswers;

                // find and select the primary answer
                answerComboBox.SelectedItem = answer;
            }
        }

        /// <summary>
        /// Gets or sets the maximum length of the answer.
        /// </summary>
        /// <value>The length of the max answer.</value>
        public int MaxAnswerLength
        {
            // Only limits typing in the textbox; combo entries are not checked against it.
            get { return answerTextBox.MaxLength; }
            set { answerTextBox.MaxLength = value; }
        }

        /// <summary>
        /// Gets or sets whether to use the drop down
        /// </summary>
        /// <value><c>true</c> if [use drop down]; otherwise, <c>false</c>.</value>
        public bool UseDropDown
        {
            get
            {
                return answerComboBox.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                // Guards against being called before the named controls exist.
                if (answerComboBox == null || answerTextBox == null)
                    return;

                isUpdating = true;

                try
                {
                    if (value == true)
                    {
                        // Read before the visibility change, while Answer still reads the textbox.
                        string answer = Answer;
                        answerComboBox.Visibility = System.Windows.Visibility.Visible;
                        answerTextBox.Visibility = System.Windows.Visibility.Collapsed;

                        // change to using alternate answers by 
                        // adding the primary answer to the alternate answers list
                        List<string> l = new List<string>(AlternateAnswers);
                        // Example: textbox "cat" with alternates ["dog"] gives ["cat", "dog"] with
                        // "cat" selected; an empty answer leaves the list unchanged.
                        if (!String.IsNullOrEmpty(answer))
                        {
                            if (!l.Contains(answer))
                                l.Insert(0, answer);

                            AlternateAnswers = l.ToArray();
                        }

                        // reset item source
                        answerComboBox.ItemsSource = null;
                        answerComboBox.ItemsSource = AlternateAnswers;

                        // find and select the primary answer
                        answerComboBox.SelectedItem = !String.IsNullOrEmpty(answer) ? answer : null;

                        actionButton.Content = T.U(72);
                    }
                    else
                    {
                        // remove the primary answer from the alternate answers
                        if (!String.IsNullOrEmpty(Answer))
                        {
                            // Answer is still read from the combo here, since it is collapsed only
                            // afterwards; the selected answer leaves the list and lives on in the
                            // textbox, which the selection handler kept in step.
                            List<string> l = new List<string>(AlternateAnswers);
                            if (l.Contains(Answer))
                                l.Remove(Answer);
                            AlternateAnswers = l.ToArray();
                        }

                        // set the textbox as the primary
                        answerComboBox.Visibility = System.Windows.Visibility.Collapsed;
                        answerTextBox.Visibility = System.Windows.Visibility.Visible;

                        actionButton.Content = T.U(73);
                    }

                    // Keeps the checkbox in step when the mode is set in code rather than from the
                    // checkbox.
                    useDropDownCheckBox.IsChecked = value;
                }
                finally
                {
                    // Cleared in finally so a failure mid-switch cannot leave the selection
                    // handler silenced.
                    isUpdating = false;
                }
            }
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Generates an element
        /// </summary>
        /// <returns></returns>
        public ElementBase GenerateElement()
        {
            FillBlankElement e = new FillBlankElement();
            e.Answer = Answer;
            e.AlternateAnswers = AlternateAnswers;
            // The question text comes from the embedded region's own element, which must be a
            // TextElement for this cast.
            e.Text = ((TextElement)textRegion.GenerateElement()).Text;
            e.UseDropDown = UseDropDown;
            return e;
        }

        /// <summary>
        /// Loads the element.
        /// </summary>
        /// <param name="element">The element.</param>
        public void LoadElement(ElementBase element)
        {
            // Loaded before Answer so the combo already holds the items the answer has to select.
            AlternateAnswers = (element as FillBlankElement).AlternateAnswers;
            // The whole element is handed to the text region, which takes the question text from
            // it.
            textRegion.LoadElement(element);

            // The mode is set through the checkbox rather than the UseDropDown property.
            useDropDownCheckBox.IsChecked = (element as FillBlankElement).UseDropDown;
            Answer = (element as FillBlankElement).Answer;
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return textRegion.Text; }
            set { textRegion.Text = value; }
        }
        #endregion

        #region EventHanders

        private void cmbAnswers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdating)
                return;

            // A cleared selection does not wipe the stored answer; a real pick is copied to the
            // textbox through the Answer setter.
            if (answerComboBox.SelectedItem != null)
                Answer = answerComboBox.SelectedItem.ToString();

            if (Edited != null)
                Edited(this, new EventArgs());
        }

        private void btnImportAnswers_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the current alternates and is told which mode the control is
            // in.
            FillBlankAnswersWnd dlg = new FillBlankAnswersWnd();
            dlg.Answers = AlternateAnswers;
            dlg.ForDropDown = UseDropDown;

            if (dlg.ShowDialog() == true)
            {
                // Replacing the items would otherwise fire the selection handler with a transient
                // empty selection.
                isUpdating = true;

                try
                {
                    AlternateAnswers = dlg.Answers;
                    answerComboBox.ItemsSource = AlternateAnswers;
                    // Keeps the previous answer selected when it is still in the new list.
                    answerComboBox.SelectedItem = Answer;
                }
                finally
                {
                    isUpdating = false;
                }

                // Edited is raised only when the dialog is accepted.
                if (Edited != null)
                    Edited(this, new EventArgs());
            }
        }

        private void cbDisplayAsCombo_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // An unchecked or indeterminate checkbox both mean textbox mode.
            this.UseDropDown =
                useDropDownCheckBox.IsChecked == true;

            if (Edited != null)
                Edited(this, new EventArgs());
        }

        /// <summary>
        /// Forwards edits made in the embedded text region as this control's own Edited event.
        /// </summary>
        private void tRegion_Edited(object sender, EventArgs e)
        {
            if (Edited != null)
                Edited(this, new EventArgs());
        }

        #region IQuestionElementEditor Members
        /// <summary>
        /// Raised for every change in this editor, including each keystroke in the answer textbox.
        /// </summary>
        public event EventHandler Edited;

        public event EventHandler Delete;

        /// <summary>
        /// Delete is raised only when something has subscribed to it; the control does not remove
        /// itself.
        /// </summary>
        private void btnDelete_Click(object sender, MouseButtonEventArgs e)
        {
            if (Delete != null)
                Delete(this, new EventArgs());
        }

        /// <summary>
        /// Also fires when the Answer setter writes the textbox, so loading an element can raise
        /// Edited.
        /// </summary>
        private void tbPrimaryAnswer_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Edited != null)
                Edited(this, new EventArgs());
        }
        #endregion

        #endregion
    }
}
