namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Represents a single day within a calendar.
    /// </summary>
    public class MonthCalendarItem : System.Windows.Controls.ListBoxItem
    {
        #region .ctors

        /// <summary>
        /// Initializes static members of the <see cref="MonthCalendarItem"/> class.
        /// </summary>
        static MonthCalendarItem()
        {
            // Makes the theme look up a style keyed by MonthCalendarItem instead of the
            // ListBoxItem style. The empty right-button override below skips ListBoxItem's own
            // handling of a right click on a day.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MonthCalendarItem),
                new System.Windows.FrameworkPropertyMetadata(typeof(MonthCalendarItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonthCalendarItem"/> class.
        /// </summary>
        public MonthCalendarItem()
            : base()
        {
        }

        #endregion .ctors

        /// <summary>
        /// An event indicating that the right mouse button was pressed (sent to this
        /// element even when it's Disabled).
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
