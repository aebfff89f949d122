/*
 * Holds an immutable summary of one resource's scoring history: the required score, the attempt
 * counts, and the minimum, maximum and average scores. It adds pass logic on top of the name and
 * invalidation flag from ScoreInfoBase.
 */
namespace DalviLin.Viewers
{
    public class ResourceScoreInfo : ScoreInfoBase
    {
        readonly float requiredScore;
        readonly int attempts;
        readonly int attemptsPassed;

        readonly float minScore;
        readonly float maxScore;
        readonly float averageScore;

        public ResourceScoreInfo(string resourceName, float requiredScore, int attempts, int attemptsPassed, float minScore, float maxScore, float averageScore)
            : base(resourceName)
        {
            this.requiredScore = requiredScore;
            this.attempts = attempts;
            this.attemptsPassed = attemptsPassed;

            this.minScore = minScore;
            this.maxScore = maxScore;
            this.averageScore = averageScore;
        }

        public float RequiredScore
        {
            get { return requiredScore; }
        }

        public int Attempts
        {
            get { return attempts; }
        }

        public int AttemptsPassed
        {
            get { return attemptsPassed; }
        }

        public float MinScore
        {
            get { return minScore; }
        }

        public float MaxScore
        {
            get { return maxScore; }
        }

        public float AverageScore
        {
            get { return averageScore; }
        }

        /// <summary>
        /// This counts as passed when the best score reaches the required one. For example,
        /// required 0.7 with max 0.65 is false. It never returns null.
        /// </summary>
        public override bool? Passed
        {
            get { return (maxScore >= requiredScore); }
        }
    }
}
