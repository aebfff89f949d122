namespace Lorlaria.Data
{
    /// <summary>
    /// Values follow declaration order: Study is 0 and Assessment is 1. The creator names them
    /// REGULAR and PRACTICE; the launcher runs assessments (PROCTORED) on the secure desktop.
    /// </summary>
    public enum ExamType
    {
        Study,
        Assessment,
        REGULAR = Assessment,
        PRACTICE = Study,
        PROCTORED = Assessment
    }
}
