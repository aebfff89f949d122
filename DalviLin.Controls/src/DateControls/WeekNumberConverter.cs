namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Converts FirstDayOfWeek and current date to a number of week in the year.
    /// </summary>
    public sealed class WeekNumberConverter : System.Windows.Data.IMultiValueConverter
    {
        #region .ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="WeekNumberConverter"/> class.
        /// </summary>
        public WeekNumberConverter()
            : base()
        {
        }

        #endregion .ctors

        #region IMultiValueConverter Members

        /// <summary>
        /// Converts a bound assigned to items of the values array to the value passed by the target dependency property.
        /// </summary>
        /// <param name="values">The array of values.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(
            object[] values,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // values[0] is the first day of the week and values[1] a date in the shown month.
            // Wrong types, such as an unset binding, give -1; only a null array or a wrong length
            // throws.
            if (values == null)
            {
                throw new System.ArgumentNullException("values");
            }
            else if (values.Length != 2)
            {
                throw new System.ArgumentException("Length of the values must be 2!");
            }
            else if (values[0] is System.DayOfWeek && values[1] is System.DateTime)
            {
                System.DayOfWeek firstDayOfWeek = (System.DayOfWeek)values[0];
                System.DateTime date = (System.DateTime)values[1];

                // Number of row is contained in the ConverterParameter
                int row = int.Parse((string)parameter, System.Globalization.CultureInfo.InvariantCulture);

                // The parameter must be an invariant integer string holding the row, or the parse
                // above throws. Passing the month's own bounds as both currentMonth and
                // displayDate makes the panel span the whole 42-cell grid, leading days of the
                // previous month included.
                System.DateTime firstDate = new System.DateTime(date.Year, date.Month, 1);
                // Ends at 23:59:59 on the month's last day; only its year and month are read.
                System.DateTime lastDate = firstDate.AddMonths(1).AddSeconds(-1);

                // The week rule comes from the binding culture, so the same date can get another
                // number in another culture.
                int number = CalendarHelper.GetWeekNumberInMonth(
                    date.Year,
                    date.Month,
                    firstDayOfWeek,
                    culture.DateTimeFormat.CalendarWeekRule,
                    row,
                    firstDate,
                    lastDate);

                if (number != -1)
                {
                    return number;
                }
            }

            // -1 means this row has no week number.
            return -1;
        }

        /// <summary>
        /// Not Implemented.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The array of types to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        public object[] ConvertBack(
            object value,
            System.Type[] targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion IMultiValueConverter Members
    }
}
