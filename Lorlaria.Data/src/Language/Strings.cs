namespace Lorlaria.Data.Language
{
    /// <summary>
    /// The fill-in-the-blank export's headings, from the same marker set as Lorlaria.Data.Strings.
    /// </summary>
    public static class Strings
    {
        public const string AnswerTitle = "ANSWER METHOD: FILL IN THE BLANK";
        public const string Answer = Data.Strings.AnswerKeyLine;
        public const string Or = " OR ";
        public const string Explaination = "--EXPLAINATION--";
        public const string ImageFilenameTitle = Data.Strings.ImageFilenameLine;
    }
}
