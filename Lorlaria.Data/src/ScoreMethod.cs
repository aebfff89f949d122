namespace Lorlaria.Data
{
    /// <summary>
    /// Percentage is 0, so it is the default for an unset field. Points adds the questions' raw
    /// scores (the viewer's WeightedSum); SeparatedObjectives scores by percentage and reports
    /// each objective (the creator's "score by exercise").
    /// </summary>
    public enum ScoreMethod
    {
        Percentage,
        Points,
        SeparatedObjectives,
        WeightedSum = Points,
        EXERCISE = SeparatedObjectives,
        QUESTION = Percentage
    }
}
