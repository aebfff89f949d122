using System;

namespace Lorlaria.Data
{
    /// <summary>
    /// The result of one exam run, sent from the exam player back to the program that launched it.
    /// Scores are percentages, or points under ScoreMethod.Points; null means none was set.
    /// </summary>
    [Serializable]
    public class ExamScore
    {
        private double? _requiredScore;
        private double? _actualScore;
        private TimeSpan _timeSpent;

        public double? RequiredScore
        {
            get { return _requiredScore; }
            set { _requiredScore = value; }
        }

        public double? ActualScore
        {
            get { return _actualScore; }
            set { _actualScore = value; }
        }

        public TimeSpan TimeSpent
        {
            get { return _timeSpent; }
            set { _timeSpent = value; }
        }
    }
}
