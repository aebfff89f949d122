namespace Lorlaria.Data
{
    /// <summary>
    /// AsNeeded is 0, so it is the default for an unset field.
    /// </summary>
    public enum QuestionUsage
    {
        AsNeeded,
        Always,
        Never,
    }
}
