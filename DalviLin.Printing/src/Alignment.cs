namespace DalviLin.Printing
{
    /// <summary>
    /// Specify how content will be aligned in its cell.
    /// </summary>
    public enum  Alignment
    {
        /// <summary>
        /// Content will be aligned to left edge of the column.
        /// </summary>
        Left,

        /// <summary>
        /// Content will be aligned on the column's center.
        /// </summary>
        Center,

        /// <summary>
        /// Content will be aligned to right edge of the column.
        /// </summary>
        Right
    }
}
