namespace Lorlaria.Data
{
    /// <summary>
    /// Percentage is 0, so it is the default for an unset field.
    /// </summary>
    public enum ScoreMethod
    {
        Percentage,
        Points
    }
}
