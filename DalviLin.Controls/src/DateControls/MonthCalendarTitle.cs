namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Represents a title within a calendar.
    /// </summary>
    public class MonthCalendarTitle : System.Windows.Controls.Control
    {
        #region .ctors

        /// <summary>
        /// Initializes static members of the <see cref="MonthCalendarTitle"/> class.
        /// </summary>
        static MonthCalendarTitle()
        {
            // Points the default style lookup at this type, so a theme style keyed by
            // MonthCalendarTitle supplies the template instead of a base type's.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MonthCalendarTitle),
                new System.Windows.FrameworkPropertyMetadata(typeof(MonthCalendarTitle)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonthCalendarTitle"/> class.
        /// </summary>
        public MonthCalendarTitle()
            : base()
        {
        }

        #endregion .ctors
    }
}
