/*
 * Computes the dates and week numbers for a month grid of 42 cells, six rows of seven days.
 * GetDaysSinceWeekStart supplies the offset that both GetWeekStartDate and GetGridEndDate use.
 * GetWeekNumberInMonth combines those two dates to find a date in a given row and asks the shared
 * DefaultCalendar for its week of the year.
 */
namespace DalviLin.Controls.DateControls
{
    using System;
    using System.Globalization;

    internal static class CalendarHelper
    {
        internal static readonly DateTime EarliestValue;
        internal static readonly DateTime LatestValue;
        /// <summary>
        /// Static and shared by every caller; GetWeekNumberInMonth reads it on each call.
        /// </summary>
        internal static Calendar DefaultCalendar;

        static CalendarHelper()
        {
            EarliestValue = new DateTime(1753, 1, 1);
            LatestValue = new DateTime(9998, 12, 31);

            DefaultCalendar = new GregorianCalendar();
        }

        internal static DateTime EarliestDate
        {
            get
            {
                return EarliestValue;
            }
        }

        internal static DateTime LatestDate
        {
            get
            {
                return LatestValue;
            }
        }

        /// <summary>
        /// The grid starts diff days before the 1st of displayDate's month and holds 42 days, so it
        /// ends at the 1st plus 41 minus diff. For example, if the 1st is a Wednesday and the week
        /// starts on Monday, diff is 2 and the end is the 1st plus 39 days. If AddDays overflows,
        /// the result becomes DateTime.MaxValue.
        /// </summary>
        internal static DateTime GetGridEndDate(DateTime currentMonth, DateTime displayDate, DayOfWeek firstDayOfWeek)
        {
            DateTime value;
            try
            {
                DateTime lastDay = new DateTime(displayDate.Year, displayDate.Month, 1);

                int diff = GetDaysSinceWeekStart(currentMonth, lastDay, firstDayOfWeek);

                // 7 (one week) * 6 (maximum number of 'rows' needed)
                value = lastDay.AddDays(42 - diff - 1);
            }
            catch (ArgumentOutOfRangeException)
            {
                value = DateTime.MaxValue;
            }

            return value;
        }

        /// <summary>
        /// Both arguments are displayDate, so a date that already falls on firstDayOfWeek steps
        /// back a full 7 days instead of 0. If that step would pass DateTime.MinValue, the result
        /// is DateTime.MinValue.
        /// </summary>
        internal static DateTime GetWeekStartDate(DateTime displayDate, DayOfWeek firstDayOfWeek)
        {
            DateTime value;
            try
            {
                value = displayDate.AddDays(-GetDaysSinceWeekStart(displayDate, displayDate, firstDayOfWeek));
            }
            catch (ArgumentOutOfRangeException)
            {
                value = DateTime.MinValue;
            }

            return value;
        }

        /// <summary>
        /// Returns 0 to 6, the number of days that currentMonth lies after firstDayOfWeek; for
        /// example, a Wednesday with a Monday start gives (3 - 1 + 7) % 7 = 2. It returns 7 in one
        /// case: both dates fall in the same month and currentMonth is itself the first day of the
        /// week. That case leaves a full leading week in the grid.
        /// </summary>
        internal static int GetDaysSinceWeekStart(DateTime dateTime, DateTime currentMonth, DayOfWeek firstDayOfWeek)
        {
            int value;
            if (currentMonth.Year == dateTime.Year && currentMonth.Month == dateTime.Month && currentMonth.DayOfWeek == firstDayOfWeek)
            {
                value = 7;
            }
            else
            {
                value = ((int)currentMonth.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
            }

            return value;
        }

        /// <summary>
        /// The panel spans from the grid start to the grid end when the month matches both
        /// currentMonth and displayDate; otherwise it is cut to the month's own 1st or last day.
        /// The method returns -1 when the row's date falls past the panel or the date arithmetic
        /// overflows.
        /// </summary>
        internal static int GetWeekNumberInMonth(int yearNumber, int monthNumber, DayOfWeek firstDayOfWeek, CalendarWeekRule rule, int row, DateTime currentMonth, DateTime displayDate)
        {
            DateTime firstDateInCalendar = new DateTime(currentMonth.Year, currentMonth.Month, 1);
            DateTime lastDateInCalendar = new DateTime(yearNumber, monthNumber, DateTime.DaysInMonth(yearNumber, monthNumber));
            DateTime firstDateInMonth = GetWeekStartDate(firstDateInCalendar, firstDayOfWeek);
            DateTime lastDateInMonth = GetGridEndDate(firstDateInCalendar, lastDateInCalendar, firstDayOfWeek);

            DateTime firstDateInPanel;
            if (monthNumber == currentMonth.Month && yearNumber == currentMonth.Year)
            {
                firstDateInPanel = firstDateInMonth;
            }
            else
            {
                firstDateInPanel = new DateTime(yearNumber, monthNumber, 1);
            }

            DateTime lastDateInPanel;
            if (monthNumber == displayDate.Month && yearNumber == displayDate.Year)
            {
                lastDateInPanel = lastDateInMonth;
            }
            else
            {
                lastDateInPanel = new DateTime(yearNumber, monthNumber, DateTime.DaysInMonth(yearNumber, monthNumber));
            }

            DateTime date;
            int diff = ((int)firstDateInPanel.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
            try
            {
                // Row 0 picks the last day of the first week, 6 - diff days on; each later row
                // picks that row's first day. With diff 0, row 0 gives the panel start plus 6 and
                // row 5 gives the panel start plus 35.
                if (row == 0)
                {
                    date = firstDateInPanel.AddDays(6 - diff);
                }
                else
                {
                    date = firstDateInPanel.AddDays((row * 7) - diff);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return -1;
            }

            if (date > lastDateInPanel)
            {
                return -1;
            }

            return DefaultCalendar.GetWeekOfYear(date, rule, firstDayOfWeek);
        }
    }
}
