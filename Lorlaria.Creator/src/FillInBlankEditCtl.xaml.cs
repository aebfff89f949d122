/*
 * Edits a fill-in-the-blank question laid out as a leading region, one FillBlankTextRegionCtl per
 * blank, and a trailing region. LoadQuestion spreads the question's elements over these regions,
 * and GenerateQuestion collects them back in the same order. Validate requires a right answer in
 * each blank. The blank count, partial credit and maximum answer length are properties that raise
 * PropertyChanged with underscore names such as "Answer_Count". A lazily created options control
 * is given this editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Lorlaria.Data;

namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for FillInBlankEditCtl.xaml
    /// </summary>
    public partial class FillInBlankEditCtl : UserControl, IQuestionEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first GetOptionsControl call and reused afterwards. Element_Delete
        /// refreshes its count box only once it exists.
        /// </summary>
        FillInBlankOptionsCtl optionsControl;
        bool allowPartialValue = false;
        int answerCountValue = 1, maxAnswerLengthValue = 255;

        public FillInBlankEditCtl()
        {
            InitializeComponent();
        }

        public UIElement GetOptionsControl()
        {
            if (optionsControl == null) optionsControl = new FillInBlankOptionsCtl(this);
            return optionsControl;
        }

        public void LoadQuestion(QuestionBase question)
        {
            if (question is FillInBlankQuestion)
            {
                var ques = (FillInBlankQuestion)question;

                AllowPartial = ques.AllowPartial;
                // Setting the field rather than the property skips the per-blank update and the
                // notification. The blanks built by the AnswerCount call on the next line still
                // pick up this value, because UpdateAnswerPanel reads MaxAnswerLength.
                maxAnswerLengthValue = ques.MaxAnswerLength;
                // The elements are the leading region, the blanks and the trailing region, so 5
                // elements give 3 blanks. This setter rebuilds the panel before the loop below
                // loads into it. Two elements clamp to 1 blank, which stays empty.
                AnswerCount = ques.Elements.Count - 2;

                leadingRegion.LoadElement(ques.Elements[0]);
                // Element i goes to panel child i - 1, because element 0 belongs to the leading
                // region.
                for (int i = 1; i < ques.Elements.Count - 1; i++)
                    ((IQuestionElementEditor)(blankRegionsPanel.Children[i - 1])).LoadElement(ques.Elements[i]);
                trailingRegion.LoadElement(ques.Elements[ques.Elements.Count - 1]);
            }
        }

        public QuestionBase GenerateQuestion()
        {
            var dbQues = new FillInBlankQuestion() { MaxAnswerLength = MaxAnswerLength, AllowPartial = AllowPartial };
            dbQues.Elements.Add(leadingRegion.GenerateElement());
            foreach (var ctl in blankRegionsPanel.Children) dbQues.Elements.Add(((IQuestionElementEditor)ctl).GenerateElement());
            dbQues.Elements.Add(trailingRegion.GenerateElement());
            return dbQues;
        }

        public bool Validate()
        {
            // Only FillBlankTextRegionCtl children are checked, and the first blank with a null or
            // empty answer stops validation.
            foreach(var ctl in blankRegionsPanel.Children)
                if(ctl is FillBlankTextRegionCtl)
                    if (string.IsNullOrEmpty(((FillBlankTextRegionCtl)ctl).Answer))
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format("Please specify the right answer for blank {0}.", AnswerCount > 1 ? "" : ""),
                            "Not Ready", System.Windows.Forms.MessageBoxButtons.OK,
                             System.Windows.Forms.MessageBoxIcon.Exclamation);
                        return false;
                    }

            return true;
        }

        #region Control Event Handlers
        private void Element_Edited(object sender, EventArgs e)
        {
            // An edit in any blank raises PropertyChanged with the name "Answer_Changed", which is
            // not a property of this class.
            OnPropertyChanged("Answer_Changed");
        }

        private void Element_Delete(object sender, EventArgs e)
        {
            // The sender is the blank that raised Delete. It is removed before AnswerCount is
            // lowered so that UpdateAnswerPanel rebuilds from the remaining blanks and renumbers
            // them. Deleting blank 2 of 3 leaves the old blanks 1 and 3 titled "Blank 1:" and
            // "Blank 2:". Deleting the only blank clamps to 1 and produces a fresh empty blank.
            blankRegionsPanel.Children.Remove((UIElement)sender);
            AnswerCount--;
            if (optionsControl != null) optionsControl.AnswerCountText.Text = AnswerCount.ToString();
        }
        #endregion

        public bool AllowPartial
        {
            get { return allowPartialValue; }
            set
            {
                allowPartialValue = value;
                OnPropertyChanged("Allow_Partial");
            }
        }

        public bool AllowExhibit
        {
            // Always true for this editor.
            get { return true; }
        }

        public int AnswerCount
        {
            get { return answerCountValue; }
            set
            {
                answerCountValue = value;
                // Values are clamped to 1 through 50, so 0 becomes 1 and 75 becomes 50. The panel
                // is rebuilt even when the value did not change.
                if (answerCountValue < 1) answerCountValue = 1;
                if (answerCountValue > 50) answerCountValue = 50;
                
                UpdateAnswerPanel();

                OnPropertyChanged("Answer_Count");
            }
        }

        public int MaxAnswerLength
        {
            get { return maxAnswerLengthValue; }
            set
            {
                maxAnswerLengthValue = value;
                // Pushes the new limit into the existing blanks. Blanks created later read it in
                // UpdateAnswerPanel.
                foreach (UIElement ctl in blankRegionsPanel.Children) ((FillBlankTextRegionCtl)ctl).MaxAnswerLength = value;

                OnPropertyChanged("Max_Answer_Length");
            }
        }

        /// <summary>
        /// Replaces every blank with a new control, copying answer, text, alternate answers and the
        /// drop-down flag from the old blank at the same position. Going from 3 to 5 keeps the
        /// first 3 and adds 2 empty blanks, while going from 5 to 2 keeps the first 2 and drops the
        /// rest.
        /// </summary>
        private void UpdateAnswerPanel()
        {
            var ctls = new List<UIElement>();
            foreach (UIElement child in blankRegionsPanel.Children) ctls.Add(child);
            blankRegionsPanel.Children.Clear();
            for (int i = 0; i < answerCountValue; i++)
            {
                string rightAnswer=null, branchName=null;
                string[] alternateAnswers=null;
                bool useDd = false;
                if (i < ctls.Count && ctls[i] is FillBlankTextRegionCtl)
                {
                    rightAnswer = ((FillBlankTextRegionCtl)ctls[i]).Answer;
                    branchName = ((FillBlankTextRegionCtl)ctls[i]).Text;
                    alternateAnswers = ((FillBlankTextRegionCtl)ctls[i]).AlternateAnswers;
                    useDd = ((FillBlankTextRegionCtl)ctls[i]).UseDropDown;
                }
                UIElement child = new FillBlankTextRegionCtl()
                {
                    Title = string.Format("Blank {0}:", i + 1),
                    Answer = rightAnswer,
                    Text = branchName,
                    MaxAnswerLength = MaxAnswerLength,
                    AlternateAnswers = alternateAnswers,
                    UseDropDown = useDd
                };
                ((FillBlankTextRegionCtl)child).Edited += new EventHandler(Element_Edited);
                ((FillBlankTextRegionCtl)child).Delete += new EventHandler(Element_Delete);
                blankRegionsPanel.Children.Add(child);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            // Nothing is raised when no listener is attached.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
