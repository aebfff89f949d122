namespace Lorlaria.Data
{
    /// <summary>
    /// Marker lines of the question text files, the same for TextQuestionsImporter and the text
    /// export.
    /// </summary>
    public static class Strings
    {
        public const string ExplanationLine = "--EXPLANATION--";
        public const string ReferencesLine = "--REFERENCES--";
        public const string ExhibitLine = "--EXHIBIT--";
        public const string AnswerKeyLine = "--ANSWERS--";
        public const string EndAnswerKeyLine = "--2ND-IMAGE--";
        public const string ImageFilenameLine = "--IMAGE--";
    }
}
