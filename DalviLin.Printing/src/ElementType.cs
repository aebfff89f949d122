namespace DalviLin.Printing
{
    /// <summary>
    /// Specify possible types of .NET Print framework elements, a.k.a. page content, page break, column break.
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// Content of .NET Print Framework page. Content is specified by Content object and its descendants.
        /// </summary>
        Content,

        /// <summary>
        /// Page break, to break pages.
        /// </summary>
        PageBreak,

        /// <summary>
        /// Column break, to break columns.
        /// </summary>
        ColumnBreak,

        /// <summary>
        /// Box of elements, a.k.a. nested <see cref="BoxContainer"/>.
        /// </summary>
        BoxContainer
    }
}
