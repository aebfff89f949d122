/*
 * Defines a group of question references, each used always or as needed, with optional minimum and
 * maximum limits on how many questions the group supplies. It also defines QuestionInstance, which
 * holds the answer, score and timing for one question in a test. The Name and limit setters run
 * between BeginUpdate and EndUpdate. Those calls track whether anything really changed, and when
 * the outermost update ends they save the group through Exam.Current, provided it is one of the
 * exam's groups. FixQuestionLimits keeps the limits within the reference counts, and
 * BuildQuestionInstances turns references into instances, either in random order or in stored
 * order.
 */
using System;
using System.Collections.Generic;

using System.Reflection;
using XSimDb;

namespace Lorlaria.Data {
  public class QuestionGroup : NotifyPersistent {

    /// <summary>
    /// A new group gets a fresh ID and a GroupIndex of -1.
    /// </summary>
    public QuestionGroup () {
      ID = Guid.NewGuid ();
      GroupIndex = -1;
    }

    public object GetFieldValue (FieldInfo fi) {
      return fi.GetValue (this);
    }

    public void SetFieldValue (FieldInfo fi, object value) {
      fi.SetValue (this, value);
    }

    Guid _id;

    public Guid ID {
      get { return _id; }
      private set { _id = value; }
    }

    int _groupIndex;

    public int GroupIndex {
      get { return _groupIndex; }
      set { _groupIndex = value; }
    }

    string _name;

    public string Name {
      get {
        return _name;
      }
      set {
        BeginUpdate ();
        try {
          // Only a real change of name marks the group for saving, but PropertyChanged is raised
          // either way.
          if (_name != value)
            _updated = true;
          _name = value;
          DoPropertyChanged ("Name");
        } finally {
          EndUpdate ();
        }
      }
    }

    int? _minQuestions;

    public int? MinQuestions {
      get {
        return _minQuestions;
      }
      set {
        BeginUpdate ();
        try {
          int? oldValue = _minQuestions;
          _minQuestions = value;
          FixQuestionLimits ();
          // FixQuestionLimits may already have clamped the new value, so this compares the clamped
          // result. A change counts for saving only while limiting is on.
          if (_limitQuestions && _minQuestions != oldValue)
            _updated = true;
          DoPropertyChanged ("MinQuestions");
          DoPropertyChanged ("Limits");
        } finally {
          EndUpdate ();
        }
      }
    }

    int? _maxQuestions;

    public int? MaxQuestions {
      get {
        return _maxQuestions;
      }
      set {
        BeginUpdate ();
        try {
          int? oldValue = _maxQuestions;
          _maxQuestions = value;
          FixQuestionLimits ();
          if (_limitQuestions && _maxQuestions != oldValue)
            _updated = true;
          DoPropertyChanged ("MaxQuestions");
          DoPropertyChanged ("Limits");
        } finally {
          EndUpdate ();
        }
      }
    }

    bool _limitQuestions;

    public bool LimitQuestions {
      get {
        return _limitQuestions;
      }
      set {
        BeginUpdate ();
        try {
          if (_limitQuestions != value)
            _updated = true;
          _limitQuestions = value;
          // Turning limits on fills any missing bound with the widest range, -1 and
          // Int32.MaxValue, and FixQuestionLimits then narrows it to the actual counts. Turning
          // limits off clears both bounds.
          if (_limitQuestions) {
            // These assignments go through the property setters, which nest inside this update, so
            // the group is saved at most once, at the end.
            if (!MinQuestions.HasValue)
              MinQuestions = -1;
            if (!MaxQuestions.HasValue)
              MaxQuestions = Int32.MaxValue;
            FixQuestionLimits ();
          } else {
            MinQuestions = null;
            MaxQuestions = null;
          }
          DoPropertyChanged ("MinQuestions");
          DoPropertyChanged ("MaxQuestions");
          DoPropertyChanged ("Limits");
        } finally {
          EndUpdate ();
        }
      }
    }

    /// <summary>
    /// Keeps the minimum at or above the Always count, the maximum at or below the Always plus
    /// AsNeeded count, and the minimum no larger than the maximum. Example: 2 Always and 3 AsNeeded
    /// references turn a minimum of -1 into 2 and a maximum of Int32.MaxValue into 5.
    /// </summary>
    void FixQuestionLimits () {
      // Count up the total number of questions
      int totalQuestions = 0, usedQuestions = 0;
      foreach (QuestionReference qr in _questions) {
        switch (qr.Usage) {
          case QuestionUsage.AsNeeded:
            ++usedQuestions;
            break;
          case QuestionUsage.Always:
            ++totalQuestions;
            ++usedQuestions;
            break;
        }
      }

      if (_minQuestions.HasValue && _minQuestions.Value < totalQuestions) {
        if (_limitQuestions && _minQuestions != totalQuestions)
          _updated = true;
        _minQuestions = totalQuestions;
      }
      if (_maxQuestions.HasValue && _maxQuestions.Value > usedQuestions) {
        if (_limitQuestions && _maxQuestions != usedQuestions)
          _updated = true;
        _maxQuestions = usedQuestions;
      }
      // The lifted comparison is false when either bound is null, so a null bound is left alone.
      if (_minQuestions > _maxQuestions) {
        if (_limitQuestions && _minQuestions != _maxQuestions)
          _updated = true;
        _minQuestions = _maxQuestions;
      }
    }

    public override string ToString () {
      return this.Name;
    }

    /// <summary>
    /// An empty Guid ID marks the default group. Clearing the flag gives the group a new ID and an
    /// empty name.
    /// </summary>
    public bool IsDefault {
      get {
        return this.ID == Guid.Empty;
      }
      set {
        if (value) {
          this.ID = Guid.Empty;
          this.Name = " Default";
        } else {
          this.ID = Guid.NewGuid ();
          this.Name = "";
          DoPropertyChanged ("IsDefault");
        }
      }
    }

    bool _needQuestionCleanup;

    ReferenceCollection<QuestionReference> _questions = new ReferenceCollection<QuestionReference> ();

    public ReferenceCollection<QuestionReference> Questions {
      get {
        // References whose Question is null are removed once, on the first read after
        // DoPostLoadInitialization sets the flag.
        if (_needQuestionCleanup) {
          _needQuestionCleanup = false;
          int pos = 0;
          while (pos < _questions.Count) {
            if (_questions[pos].Question == null)
              _questions.RemoveAt (pos);
            else
              ++pos;
          }
        }
        return _questions;
      }
    }

    public override void DoPostLoadInitialization (XSimDb.SimDb database) {
      base.DoPostLoadInitialization (database);
      _needQuestionCleanup = true;
    }

    /// <summary>
    /// Counts Always references that have a question; references with a null Question are skipped.
    /// </summary>
    public int AlwaysUsedQuestionCount {
      get {
        int count = 0;
        foreach (QuestionReference qr in Questions) {
          if (qr.Question == null)
            continue;
          if (qr.Usage == QuestionUsage.Always)
            ++count;
        }
        return count;
      }
    }

    public int AsNeededQuestionCount {
      get {
        int count = 0;
        foreach (QuestionReference qr in Questions) {
          if (qr.Question == null)
            continue;
          if (qr.Usage == QuestionUsage.AsNeeded)
            ++count;
        }
        // Make sure we cleanup limit usage if no questions of this type
        if (count == 0 && LimitQuestions)
          LimitQuestions = false;
        return count;
      }
    }

    /// <summary>
    /// Every Always reference is counted. The AsNeeded share is the maximum minus the Always count,
    /// raised to at least the minimum minus the Always count, and capped by the AsNeeded count.
    /// Example: 2 Always, 5 AsNeeded, minimum 3 and maximum 4 give mn 1 and mx 2, so the result is
    /// 2 + 2 = 4.
    /// </summary>
    public int ActualQuestionCount {
      get {
        int count = AlwaysUsedQuestionCount;
        if (LimitQuestions) {
          int mn = MinQuestions.HasValue ? MinQuestions.Value - AlwaysUsedQuestionCount : 0;
          if (mn < 0)
            mn = 0;
          int mx = MaxQuestions.HasValue ? MaxQuestions.Value - AlwaysUsedQuestionCount : Int32.MaxValue;
          if (mx < mn)
            mx = mn;
          if (mx > 0)
            count += mx <= AsNeededQuestionCount ? mx : AsNeededQuestionCount;
        } else
          count += AsNeededQuestionCount;
        return count;
      }
    }

    /// <summary>
    /// Raises change notices for "Counts" and "ActualCount" so that bound views re-read the counts.
    /// </summary>
    public void RefreshQuestionCounts () {
      DoPropertyChanged ("Counts");
      DoPropertyChanged ("ActualCount");
    }

    int _updateCount;

    bool _updated;

    /// <summary>
    /// Nested calls share one counter, and _updated is reset only when the outermost update begins.
    /// </summary>
    void BeginUpdate () {
      if (_updateCount == 0)
        _updated = false;
      ++_updateCount;
    }

    void EndUpdate () {
      --_updateCount;
      // Saves only when the outermost update ends after a real change and the current exam's
      // QuestionGroups contains this group.
      if (_updateCount == 0 && _updated) {
        if (Exam.Current != null && Exam.Current.QuestionGroups.Contains (this))
          Exam.Current.SaveQuestionGroup (this);
      }
    }

    /// <summary>
    /// chooses questions
    /// </summary>
    public void BuildQuestionInstances (List<QuestionInstance> instances, bool randomize, int numQuestions) {
      // Appends to instances. With randomize, every Always reference is added first and then
      // AsNeeded references in random order. Without it, references keep their stored order.
      // Example: numQuestions 5 with 2 Always references leaves 3 AsNeeded slots.
      int numQuestionsLeft;
      if (randomize) {
        // Add all "always" questions
        foreach (QuestionReference qr in Questions) {
          if (qr.Question == null)
            continue;
          if (qr.Usage == QuestionUsage.Always)
            instances.Add (new QuestionInstance (qr.Question, qr.File, qr.Weight));
        }
        // Add randomized "as many as needed" questions
        numQuestionsLeft = numQuestions - AlwaysUsedQuestionCount;
        // When numQuestions is at or below the Always count, no AsNeeded question is added, but
        // every Always one still is.
        if (numQuestionsLeft > 0) {
          // Create the list of potential questions
          List<QuestionReference> asNeededQuestions = new List<QuestionReference> ();
          foreach (QuestionReference qr in Questions) {
            if (qr.Question == null)
              continue;
            if (qr.Usage == QuestionUsage.AsNeeded)
              asNeededQuestions.Add (qr);
          }
          // Now, create random indexes
          List<int> randomIndexes = Randomizer.GenerateRandomIndexes (asNeededQuestions.Count);
          // Add questions until we're done
          foreach (int randomIndex in randomIndexes) {
            if (numQuestionsLeft > 0) {
              instances.Add (new QuestionInstance (asNeededQuestions[randomIndex].Question, asNeededQuestions[randomIndex].File, asNeededQuestions[randomIndex].Weight));
              --numQuestionsLeft;
            } else
              break;
          }
        }
      } else {
        numQuestionsLeft = numQuestions - AlwaysUsedQuestionCount;
        foreach (QuestionReference qr in Questions) {
          if (qr.Question == null)
            continue;
          // && binds tighter than ||, so Always references are added without condition and
          // AsNeeded ones only while slots remain.
          if (qr.Usage == QuestionUsage.Always || qr.Usage == QuestionUsage.AsNeeded && numQuestionsLeft > 0) {
            instances.Add (new QuestionInstance (qr.Question, qr.File, qr.Weight));
            if (qr.Usage == QuestionUsage.AsNeeded)
              --numQuestionsLeft;
          }
        }
      }
    }

  }

  /// <summary>
  /// One question as used in a test, with the user's answer, score, display timing and review
  /// flags.
  /// </summary>
  public class QuestionInstance {

    QuestionBase _question;

    public QuestionInstance (QuestionBase question, FileReference file, float weight) {
      Question = question;
      File = file;
      Weight = weight;
    }

    public QuestionBase Question {
      get { return _question; }
      private set { _question = value; }
    }

    string _userAnswer;

    public string UserAnswer {
      get {
        return _userAnswer;
      }
      set {
        // Changing the answer clears Posted even when Final stops the new answer from being
        // stored.
        if (_userAnswer != value)
          Posted = false;
        if (!Final)
          _userAnswer = value;
      }
    }

    double? _score;

    public double? Score {
      get {
        return _score;
      }
      set {
        // Any assignment clears Posted, even when the score is unchanged.
        if (Nullable.Compare<double> (_score, value) != 0)
          _score = value;
        Posted = false;
      }
    }

    /// <summary>
    /// Does nothing once Final is set. Otherwise it adds the time since QuestionDisplayStart to
    /// QuestionDisplayTime and clears the start, so the same span is not added twice. It then
    /// scores the answer through the question, or sets the score to null when there is no answer.
    /// </summary>
    public void CalculateScore () {
      if (!Final) {
        // Update the display time
        if (QuestionDisplayStart != null) {
          if (QuestionDisplayTime == null)
            QuestionDisplayTime = DateTime.Now.Subtract (QuestionDisplayStart.Value);
          else
            QuestionDisplayTime = QuestionDisplayTime.Value.Add (DateTime.Now.Subtract (QuestionDisplayStart.Value));
          QuestionDisplayStart = null;
        }
        // Calculate the score
        if (this.UserAnswer != null)
          this.Score = Question.CalculateScore (this.UserAnswer);
        else
          this.Score = null;
      }
    }

    public void ClearNonFinalScore () {
      if (!Final)
        this.Score = null;
    }

    public bool Review;
    public bool Final;
    public bool ViewCorrect;
    public FileReference File;
    /// <summary>
    /// Fixed by the constructor for the life of the instance.
    /// </summary>
    public readonly float Weight;

    public DateTime? QuestionDisplayStart;

    public TimeSpan? QuestionDisplayTime;

    bool _posted;

    public bool Posted {
      get {
        return _posted;
      }
      set {
        _posted = value;
        // Setting Posted to true resets the display timing; setting it to false leaves the timing
        // alone.
        if (value) {
          this.QuestionDisplayStart = null;
          this.QuestionDisplayTime = null;
        }
      }
    }

  }

}
