namespace DalviLin.Controls
{
    /// <summary>
    /// Converts objects to format strings.
    /// </summary>
    public sealed class FormattingConverter : System.Windows.Data.IValueConverter
    {
        #region .ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingConverter"/> class.
        /// </summary>
        public FormattingConverter()
            : base()
        {
        }

        #endregion .ctors

        #region IValueConverter Members

        /// <summary>
        /// Converts a object to a value that can be formatted by the given parameter using string.Format(string,object).
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding source property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A value.</returns>
        public object Convert(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The parameter is a composite format with {0} for the value: "{0:N2}" turns 3.14159
            // into "3.14". Text without a placeholder comes back unchanged, malformed braces throw
            // FormatException, and a null value formats as empty. Formatting follows the current
            // thread culture.
            if (parameter != null)
                return string.Format(parameter.ToString(), value);
            else
                return string.Format("{0}", value);
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to. </param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>This method always throws.</returns>
        public object ConvertBack(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new System.NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
