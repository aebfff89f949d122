namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Represents a number of the week in the year.
    /// </summary>
    public class MonthCalendarWeekNumber : System.Windows.Controls.Control
    {
        #region .ctors

        /// <summary>
        /// Initializes static members of the <see cref="MonthCalendarWeekNumber"/> class.
        /// </summary>
        static MonthCalendarWeekNumber()
        {
            // Points the default style lookup at this type, so a theme style keyed by
            // MonthCalendarWeekNumber supplies the template instead of a base type's.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MonthCalendarWeekNumber),
                new System.Windows.FrameworkPropertyMetadata(typeof(MonthCalendarWeekNumber)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonthCalendarWeekNumber"/> class.
        /// </summary>
        public MonthCalendarWeekNumber()
            : base()
        {
        }

        #endregion .ctors
    }
}
