/*
 * Edits a multiple-choice question made of a question text region, a panel of answer editors and a
 * conclusion region, and converts it to and from a MultiChoiceQuestion whose Elements list is laid
 * out as question text, then the answers in order, then the conclusion. Setting AnswerCount or
 * AllowMultipleAnswers rebuilds the answer panel. The rebuild uses checkbox editors when multiple
 * answers are allowed and radio editors otherwise, and keeps each old editor's text and check
 * state by position. Every property setter raises PropertyChanged with a display label rather than
 * a property name. The options control is created on demand with a reference to this editor, and
 * its answer-count text box is refreshed when an answer is deleted.
 */
using Microsoft.Win32;
using Lorlaria.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for MultipleChoiceEditCtl.xaml
    /// </summary>
    public partial class MultipleChoiceEditCtl : UserControl, IQuestionEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until GetOptionsControl is first called, so Element_Delete checks it before
        /// touching the text box.
        /// </summary>
        internal MultipleChoiceOptionsCtl OptionsControl;
        /// <summary>
        /// Backing value for AnswerCount; the setter keeps it between 2 and 50.
        /// </summary>
        int OptionTotal = 4;
        bool MultipleAnswersEnabled;
        bool RandomizeEnabled = true;
        bool LimitEnabled = true;
        bool PartialAllowed;
        /// <summary>
        /// Backing delegate for the PropertyChanged event, updated by the event's add and remove
        /// accessors and invoked by FirePropertyChanged.
        /// </summary>
        internal PropertyChangedEventHandler PropertyChangedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleChoiceEditCtl"/> class.
        /// </summary>
        public MultipleChoiceEditCtl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the options control.
        /// </summary>
        /// <returns></returns>
        public UIElement GetOptionsControl()
        {
            // Created once and cached, so later calls return the same instance bound to this
            // editor.
            if (OptionsControl == null) OptionsControl = new MultipleChoiceOptionsCtl(this);
            return OptionsControl;
        }

        /// <summary>
        /// Loads the question.
        /// </summary>
        /// <param name="question">The question.</param>
        public void LoadQuestion(QuestionBase question)
        {
            if (question is MultiChoiceQuestion)
            {
                MultiChoiceQuestion messageQuestion = (MultiChoiceQuestion)question;
                // Each of these setters raises PropertyChanged, and this one and AnswerCount also
                // rebuild the answer panel, so the panel has the right editor type and count
                // before the answers are loaded.
                AllowMultipleAnswers = messageQuestion.MultiAnswer;
                RandomizeAnswers = messageQuestion.RandomizeAnswers;
                LimitAnswers = messageQuestion.LimitAnswers;
                AllowPartial = messageQuestion.AllowPartial;
                // Leaves out the question text and the conclusion; for example, 6 elements give 4
                // answers. The setter clamps the value, so 3 elements would still produce 2
                // editors.
                AnswerCount = messageQuestion.Elements.Count - 2;
                QuestionTextRegion.LoadElement(messageQuestion.Elements[0]);
                // Element i goes to panel child i - 1, covering every element between the first
                // and the last.
                for (int i = 1; i < messageQuestion.Elements.Count - 1; i++)
                    ((IQuestionElementEditor)ElementsPanel.Children[i - 1]).LoadElement(messageQuestion.Elements[i]);
                ConclusionRegion.LoadElement(messageQuestion.Elements[messageQuestion.Elements.Count - 1]);
            }
        }

        /// <summary>
        /// Generates the question.
        /// </summary>
        /// <returns></returns>
        public QuestionBase GenerateQuestion()
        {
            // The four option flags are copied straight from the current property values.
            MultiChoiceQuestion question = new MultiChoiceQuestion() { MultiAnswer = AllowMultipleAnswers, RandomizeAnswers = RandomizeAnswers, LimitAnswers = LimitAnswers, AllowPartial = AllowPartial };
            ElementBase element = QuestionTextRegion.GenerateElement();
            question.Elements.Add(element);
            // Answers are appended in panel order between the question text and the conclusion,
            // which is the same layout LoadQuestion reads back.
            foreach (IQuestionElementEditor editor in ElementsPanel.Children)
            {
                element = editor.GenerateElement();
                question.Elements.Add(element);
            }
            element = ConclusionRegion.GenerateElement();
            question.Elements.Add(element);
            return question;
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            // Runs two passes: the first rejects any answer with empty text, and the second
            // requires at least one answer marked correct.
            bool ok = true;
            // is there an empty answer?
            foreach (object child in ElementsPanel.Children)
            {
                IQuestionElementEditor editor = (IQuestionElementEditor)child;
                if (editor is RadioTextRegionCtl)
                {
                    // Stops at the first empty answer, since a single one is enough to fail.
                    if (Data.Exam.IsEmptyFlowDocument(((RadioTextRegionCtl)editor).Text))
                    {
                        ok = false;
                        break;
                    }
                }
                else if (editor is CheckboxTextRegionCtl)
                {
                    if (Data.Exam.IsEmptyFlowDocument(((CheckboxTextRegionCtl)editor).Text))
                    {
                        ok = false;
                        break;
                    }
                }
            }

            if (!ok)
            {
                // Shows a warning using the shared Dialog.Caption and returns false before the
                // correct-answer check runs.
                System.Windows.Forms.MessageBox.Show("Please name each answer or delete unnecessary answer.", Dialog.Caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            // is at least one answer selected?
            foreach (object child in ElementsPanel.Children)
            {
                IQuestionElementEditor editor = (IQuestionElementEditor)child;
                // A child that is neither editor type counts as unchecked.
                bool checkBoxState = false;
                if (editor is RadioTextRegionCtl)
                    checkBoxState = ((RadioTextRegionCtl)editor).Checked;
                else if (editor is CheckboxTextRegionCtl)
                    checkBoxState = ((CheckboxTextRegionCtl)editor).Checked;
                // Succeeds as soon as any answer is checked.
                if (checkBoxState) return true;
            }
            // The wording depends on the mode, because only multiple-answer mode allows more than
            // one correct choice.
            if (AllowMultipleAnswers)
                System.Windows.Forms.MessageBox.Show("You must select at least one correct answer.", Dialog.Caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            else
                System.Windows.Forms.MessageBox.Show("You must select a correct answer.", Dialog.Caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether [allow exhibit].
        /// </summary>
        /// <value><c>true</c> if [allow exhibit]; otherwise, <c>false</c>.</value>
        public bool AllowExhibit
        {
            get
            {
                // Always true for this question type.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the answer count.
        /// </summary>
        /// <value>The answer count.</value>
        public int AnswerCount
        {
            get
            {
                return OptionTotal;
            }
            set
            {
                OptionTotal = value;
                // The value is clamped; for example, 1 becomes 2 and 75 becomes 50. The panel is
                // then rebuilt to the clamped count.
                if (OptionTotal < 2)
                    OptionTotal = 2;
                if (OptionTotal > 50)
                    OptionTotal = 50;
                CheckAnswerControls();
                FirePropertyChanged("Number of answers");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow multiple answers].
        /// </summary>
        /// <value><c>true</c> if [allow multiple answers]; otherwise, <c>false</c>.</value>
        public bool AllowMultipleAnswers
        {
            get
            {
                return MultipleAnswersEnabled;
            }
            set
            {
                // The panel is rebuilt even when the value is unchanged, which swaps every editor
                // between checkbox and radio form as needed.
                MultipleAnswersEnabled = value;
                CheckAnswerControls();
                FirePropertyChanged("Allow multiple answers");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [randomize answers].
        /// </summary>
        /// <value><c>true</c> if [randomize answers]; otherwise, <c>false</c>.</value>
        public bool RandomizeAnswers
        {
            get
            {
                return RandomizeEnabled;
            }
            set
            {
                RandomizeEnabled = value;
                // This setter, like LimitAnswers and AllowPartial, only stores the value and
                // notifies, without changing the panel.
                FirePropertyChanged("Randomize order of answers");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [limit answers].
        /// </summary>
        /// <value><c>true</c> if [limit answers]; otherwise, <c>false</c>.</value>
        public bool LimitAnswers
        {
            get
            {
                return LimitEnabled;
            }
            set
            {
                LimitEnabled = value;
                FirePropertyChanged("Limit to number of answers");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow partial].
        /// </summary>
        /// <value><c>true</c> if [allow partial]; otherwise, <c>false</c>.</value>
        public bool AllowPartial
        {
            get
            {
                return PartialAllowed;
            }
            set
            {
                PartialAllowed = value;
                FirePropertyChanged("Allow partial");
            }
        }

        /// <summary>
        /// Takes a snapshot of the current editors, clears the panel, and creates AnswerCount new
        /// editors titled "Answer 1", "Answer 2" and so on. Each new editor takes the check state
        /// and text of the old editor at the same index. When the count shrinks, old editors past
        /// the end are dropped; when it grows, the extra editors start empty.
        /// </summary>
        void CheckAnswerControls()
        {
            List<UIElement> answers = new List<UIElement>();
            foreach (UIElement element in ElementsPanel.Children)
               answers.Add(element);
            ElementsPanel.Children.Clear();
            for (int i = 0; i < AnswerCount; i++)
            {
                // These stay null for positions that had no earlier editor.
                bool? choice = null;
                string text = null;
                if (i < answers.Count)
                {
                    // Any child that is not a checkbox editor is treated as a radio editor.
                    if (answers[i] is CheckboxTextRegionCtl)
                    {
                        choice = ((CheckboxTextRegionCtl)answers[i]).Checked;
                        text = ((CheckboxTextRegionCtl)answers[i]).Text;
                    }
                    else
                    {
                        choice = ((RadioTextRegionCtl)answers[i]).Checked;
                        text = ((RadioTextRegionCtl)answers[i]).Text;
                    }
                }
                if (AllowMultipleAnswers)
                {
                    CheckboxTextRegionCtl checkBox = new CheckboxTextRegionCtl() { Title = "Answer " + (i + 1) };
                    UIElement element = checkBox;
                    // State is copied only when the old editor returned text, so a null Text
                    // leaves the new editor at its defaults.
                    if (choice != null && text != null)
                    {
                        ((CheckboxTextRegionCtl)element).Checked = choice.Value;
                        ((CheckboxTextRegionCtl)element).Text = text;
                    }
                    ((CheckboxTextRegionCtl)element).Edited += new EventHandler(Element_Edited);
                    ((CheckboxTextRegionCtl)element).Delete += new EventHandler(Element_Delete);
                    ElementsPanel.Children.Add(element);
                }
                else
                {
                    // All radio editors get the same group name.
                    RadioTextRegionCtl radioButton = new RadioTextRegionCtl() { Title = "Answer " + (i + 1), GroupName = "Correct answer" };
                    UIElement element = radioButton;
                    if (choice != null && text != null)
                    {
                        ((RadioTextRegionCtl)element).Checked = choice.Value;
                        ((RadioTextRegionCtl)element).Text = text;
                    }
                    ((RadioTextRegionCtl)element).Edited += new EventHandler(Element_Edited);
                    ((RadioTextRegionCtl)element).Delete += new EventHandler(Element_Delete);
                    ElementsPanel.Children.Add(element);
                }
            }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        void FirePropertyChanged(string name)
        {
            if (PropertyChangedHandler != null)
                PropertyChangedHandler(this, new PropertyChangedEventArgs(name));
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Reads the current delegate, combines the new handler with it, and stores the result only
        /// if the field still holds the value that was read. If another thread changed it in
        /// between, the loop retries with the newer value, so concurrent subscriptions are not
        /// lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = PropertyChangedHandler;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref PropertyChangedHandler, newHandler, previous);
                } while (handler != previous);
            }
            // Uses the same compare-and-retry loop as add, with Delegate.Remove instead of
            // Delegate.Combine.
            remove
            {
                PropertyChangedEventHandler handler = PropertyChangedHandler;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref PropertyChangedHandler, newHandler, previous);
                } while (handler != previous);
            }
        }

        #endregion

        void Element_Edited(object sender, EventArgs e)
        {
            // Any answer edit is reported under one generic "edit" name.
            FirePropertyChanged("edit");
        }

        void Element_Delete(object sender, EventArgs e)
        {
            // After the sender is removed, lowering AnswerCount rebuilds the panel from what
            // remains, so later answers move up and are renumbered. For example, deleting Answer 2
            // of 4 yields three editors built from the old answers 1, 3 and 4. At 2 answers the
            // clamp keeps the count at 2, so the rebuild adds an empty editor back.
            ElementsPanel.Children.Remove((UIElement)sender);
            this.AnswerCount--;
            // Keeps the options control's answer-count box in step with the new count if that
            // control has been created.
            if (OptionsControl != null)
                OptionsControl.numAnswersTextBox.Text = this.AnswerCount.ToString();
        }
    }
}
