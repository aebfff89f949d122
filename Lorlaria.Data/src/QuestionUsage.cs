namespace Lorlaria.Data
{
    /// <summary>
    /// AsNeeded is 0, so it is the default for an unset field. The creator shows the three as
    /// Practice, Exam and Example.
    /// </summary>
    public enum QuestionUsage
    {
        AsNeeded,
        Always,
        Never,
        Practice = AsNeeded,
        Exam = Always,
        Example = Never,
    }
}
