namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Represents a single day within a calendar.
    /// </summary>
    public class MonthCalendarDayHeader : System.Windows.Controls.Control
    {
        #region .ctors

        /// <summary>
        /// Initializes static members of the <see cref="MonthCalendarDayHeader"/> class.
        /// </summary>
        static MonthCalendarDayHeader()
        {
            // Points the default style lookup at this type, so a theme style keyed by
            // MonthCalendarDayHeader supplies the template instead of one found under a base
            // type's key.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MonthCalendarDayHeader),
                new System.Windows.FrameworkPropertyMetadata(typeof(MonthCalendarDayHeader)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonthCalendarDayHeader"/> class.
        /// </summary>
        public MonthCalendarDayHeader()
            : base()
        {
        }

        #endregion .ctors
    }
}
