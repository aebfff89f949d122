namespace DalviLin.Printing
{
    /// <summary>
    /// Specifies where from content of RichText content will be taken.
    /// </summary>
    public enum RichTextSource
    {
        /// <summary>
        /// Content is taken from a resource.
        /// </summary>
        Resource,

        /// <summary>
        /// Content is taken directly from the Source property in runtime.
        /// </summary>
        Text
    }
}
