namespace Lorlaria.Data
{
    /// <summary>
    /// Values follow declaration order: Study is 0 and Assessment is 1.
    /// </summary>
    public enum ExamType
    {
        Study,
        Assessment
    }
}
