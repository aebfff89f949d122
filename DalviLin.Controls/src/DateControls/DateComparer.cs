namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Compares dates by calendar day, ignoring the time of day.
    /// </summary>
    internal static class DateComparer
    {
        /// <summary>
        /// Less than zero when first is an earlier day than second, zero on the same day.
        /// </summary>
        internal static int Compare(System.DateTime first, System.DateTime second)
        {
            return first.Date.CompareTo(second.Date);
        }
    }
}
