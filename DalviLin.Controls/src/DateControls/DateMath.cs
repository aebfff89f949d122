namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Provides a set of method to help time calculation.
    /// </summary>
    internal static class DateMath
    {
        /// <summary>
        /// Calculate the difference in the months.
        /// </summary>
        /// <param name="firstDate">Last date.</param>
        /// <param name="secondDate">First date.</param>
        /// <returns>The months numbers between two dates.</returns>
        internal static int CountMonthsBetween(System.DateTime firstDate, System.DateTime secondDate)
        {
            // Same result as GetMonthDifference.
            return GetMonthDifference(firstDate, secondDate);
        }

        /// <summary>
        /// Calculate the difference in the days.
        /// </summary>
        /// <param name="firstDate">Last date.</param>
        /// <param name="secondDate">First date.</param>
        /// <returns>The days between two dates.</returns>
        internal static int GetDayDifference(System.DateTime firstDate, System.DateTime secondDate)
        {
            // Time of day is dropped first, so 2 March 23:00 against 1 March 01:00 gives 1 rather
            // than 0.
            System.DateTime newFirstDT = new System.DateTime(firstDate.Year, firstDate.Month, firstDate.Day);
            System.DateTime newSecondDT = new System.DateTime(secondDate.Year, secondDate.Month, secondDate.Day);
            return (newFirstDT - newSecondDT).Days;
        }

        /// <summary>
        /// Calculate the difference in the months.
        /// </summary>
        /// <param name="firstDate">Last date.</param>
        /// <param name="secondDate">First date.</param>
        /// <returns>The months numbers between two dates.</returns>
        internal static int GetMonthDifference(System.DateTime firstDate, System.DateTime secondDate)
        {
            // Counts calendar months and ignores days: 1 February against 31 January gives 1.
            // Positive when firstDate is the later date.
            return ((firstDate.Year - secondDate.Year) * 12) + firstDate.Month - secondDate.Month;
        }

        /// <summary>
        /// Determine the relation of a date to another.
        /// </summary>
        /// <param name="dt">DateTime to test.</param>
        /// <param name="start">Start DateTime.</param>
        /// <param name="end">End DateTime.</param>
        /// <returns>True if the date is bigger or equal to start and smaller or equal to end.</returns>
        internal static bool IsDateInRange(
            System.DateTime dt,
            System.DateTime start,
            System.DateTime end)
        {
            // Inclusive at both ends and compared by calendar day; a start later than end makes
            // every date fail.
            return GetDayDifference(dt, start) >= 0 && GetDayDifference(dt, end) <= 0;
        }

        /// <summary>
        /// Keeps a date within a range: a date before start gives start, one after end gives end.
        /// </summary>
        /// <param name="dt">DateTime to keep in range.</param>
        /// <param name="start">Start DateTime.</param>
        /// <param name="end">End DateTime.</param>
        /// <returns>The date itself when it lies in the range, else the nearer end.</returns>
        internal static System.DateTime Clamp(
            System.DateTime dt,
            System.DateTime start,
            System.DateTime end)
        {
            if (IsDateInRange(dt, start, end))
            {
                return dt;
            }

            return GetDayDifference(dt, start) < 0 ? start : end;
        }
    }
}
