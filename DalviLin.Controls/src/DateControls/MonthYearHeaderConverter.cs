namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Converts a date to a year and month pattern format string.
    /// </summary>
    public sealed class MonthYearHeaderConverter : System.Windows.Data.IValueConverter
    {
        #region .ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="MonthYearHeaderConverter"/> class.
        /// </summary>
        public MonthYearHeaderConverter()
            : base()
        {
        }

        #endregion .ctors

        #region IValueConverter Members

        /// <summary>
        /// Converts a Date to DateTime.ToString("Y").
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding source property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Anything that is not a DateTime, null included, yields an empty string rather than
            // null, so the header shows blank.
            if (value is System.DateTime)
            {
                if (culture == null)
                {
                    // A binding normally passes a culture; this fallback covers direct calls with
                    // null.
                    culture = System.Globalization.CultureInfo.CurrentCulture;
                }

                if (culture.DateTimeFormat != null)
                {
                    // Only year and month appear; with en-US the pattern is "MMMM yyyy", so 15
                    // March 2024 gives "March 2024". Passing the format info keeps month names in
                    // the same culture as the pattern.
                    return ((System.DateTime)value).ToString(culture.DateTimeFormat.YearMonthPattern, culture.DateTimeFormat);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Nothing is converted back; use this converter in one-way bindings.
            return null;
        }

        #endregion IValueConverter Members
    }
}
