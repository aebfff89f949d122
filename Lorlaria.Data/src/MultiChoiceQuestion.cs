using System;
using System.Reflection;
using System.Collections.Generic;

namespace Lorlaria.Data {
  /// <summary>
  /// Scores and exports a question whose answers are TextChoiceElements; Selected on a choice marks
  /// it as a correct answer.
  /// </summary>
  public class MultiChoiceQuestion : QuestionBase {

    public object GetFieldValue (FieldInfo fi) {
      return fi.GetValue (this);
    }

    public void SetFieldValue (FieldInfo fi, object value) {
      fi.SetValue (this, value);
    }

    bool _multiAnswer;

    public bool MultiAnswer {
      get { return _multiAnswer; }
      set { _multiAnswer = value; }
    }

    bool _randomizeAnswers = true;

    public bool RandomizeAnswers {
      get { return _randomizeAnswers; }
      set { _randomizeAnswers = value; }
    }

    bool _limitAnswers;

    public bool LimitAnswers {
      get { return _limitAnswers; }
      set { _limitAnswers = value; }
    }

    bool _allowPartial;

    public bool AllowPartial {
      get { return _allowPartial; }
      set { _allowPartial = value; }
    }

    IEnumerable<ElementBase> _randomized;

    public IEnumerable<ElementBase> RandomizedElements {
      get {
        // Built once and then reused, so every later read returns the same shuffled order. With
        // randomizing off or in debug mode, the stored order is returned.
        if (RandomizeAnswers && !Exam.Current.DebugMode) {
          if (_randomized == null) {
            // Find # of non-answer elements at top of tab order
            int nonAnswerCount = -1, answerCount = 0;
            // nonAnswerCount ends as the index of the first choice. This assumes all choices form
            // one contiguous run. Example: [T,T,C,C,C,T] gives 2 leading, 3 shuffled and 1
            // trailing element.
            foreach (ElementBase eb in Elements) {
              if (answerCount == 0)
                ++nonAnswerCount;
              if (eb is TextChoiceElement)
                ++answerCount;
            }
            // Generate randomized indexes for the answers
            List<int> answerIndexes = Randomizer.GenerateRandomIndexes (answerCount);
            // Create a randomized list of elements
            List<ElementBase> randomExam = new List<ElementBase> ();
            // Start with non-answers
            for (int i = 0; i < nonAnswerCount; ++i)
              randomExam.Add (Elements[i]);
            // Now add randomized answers
            foreach (int answerIndex in answerIndexes) {
              randomExam.Add (Elements[nonAnswerCount + answerIndex]);
            }
            // Now add non-answer elements at bottom of tab order
            for (int i = nonAnswerCount + answerCount; i < Elements.Count; ++i)
              randomExam.Add (Elements[i]);
            // Store the list
            _randomized = randomExam;
          }
          return _randomized;
        } else
          return Elements;
      }
    }

    /// <summary>
    /// Walks Elements in stored order, not shuffled order, so each answer part must match the
    /// stored position of its choice.
    /// </summary>
    public override double CalculateScore (string answer) {
      // If no user selection was made, the score is 0
      if (String.IsNullOrEmpty (answer))
        return 0.0;

      double numCorrect = 0.0;
      double numTotal = MultiAnswer ? 0 : 1;

      // One part per choice, and "True" means the user ticked it, as the choice viewers write it.
      // Choices beyond the last part still count toward the total but never score.
      string[] selected = answer.Split ('¯');
      int counter = 0;

      foreach (ElementBase eb in Elements) {
        if (eb is TextChoiceElement) {
          if (counter < selected.Length) {
            if (MultiAnswer) {
              // Multi-answer counts every choice whose tick matches the key. Example: 4 choices, 2
              // matching gives 2/4 = 0.5 with partial credit, 2 in points mode and 0 otherwise.
              if ((eb as TextChoiceElement).Selected == (selected[counter] == "True"))
                ++numCorrect;
            } else {
              // Single answer scores 1 on the first ticked choice that is correct. numTotal stays
              // 1.
              if ((eb as TextChoiceElement).Selected && selected[counter] == "True") {
                numCorrect = 1;
                break;
              }
            }
          }
          if (MultiAnswer)
            ++numTotal;
          ++counter;
        }
      }

      // Make sure we don't result in silly less than zero answers
      if (numCorrect < 0)
        numCorrect = 0;

      // Make sure we don't divided by zero
      if (numTotal == 0.0)
        return 0.0;

      // If points are used instead of percentages...
      if (Exam.Current.ScoreMethod == ScoreMethod.Points && AllowPartial)
        return numCorrect;

      return AllowPartial ? numCorrect / numTotal : numCorrect == numTotal ? 1.0 : 0.0;
    }

    /// <summary>
    /// Output order is the answer method, the element texts, the image filenames, then the
    /// explanation, references and exhibit from the base class.
    /// </summary>
    public override void ExportAsText (System.IO.StreamWriter sw)
    {
      // Create a string that tells how this question works
      bool needAnswerKey = false;
      sw.WriteLine (string.Format ("ANSWER METHOD: {0}{1}", MultiAnswer ? "MULTIPLE" : "SINGLE", ((MultiAnswer && (!MultiAnswer || !LimitAnswers)) ? " (ANY NUMBER MAY BE SELECTED)" : "")));

      // Export text elements
      foreach (ElementBase eb in Elements) {
        if (eb is TextChoiceElement) {
          if (!needAnswerKey)
            sw.WriteLine (Strings.AnswerKeyLine);
          sw.WriteLine (((eb as TextChoiceElement).Selected ? "CORRECT ANSWER: " : "") + ExportFlowAsText ((eb as TextChoiceElement).Text));
          needAnswerKey = true;
        } else if (eb is TextElement) {
          // Empty text blocks are skipped entirely and do not close the answer key.
          if (Exam.IsEmptyFlowDocument (((TextElement) eb).Text))
            continue;
          if (needAnswerKey)
            sw.WriteLine (Strings.EndAnswerKeyLine);
          sw.WriteLine (ExportFlowAsText (((TextElement) eb).Text));
        }
      }

      // Export image filenames
      foreach (ElementBase eb in Elements) {
        if (eb is TextElement) {
          TextElement te = (TextElement) eb;
          if (!String.IsNullOrEmpty (te.ImageFilename)) {
            sw.WriteLine (Strings.ImageFilenameLine);
            sw.WriteLine (te.ImageFilename);
          }
        }
      }

      // Export QuestionBase elements
      base.ExportAsText (sw);
    }

  }

}
