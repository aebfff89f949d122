namespace DalviLin.Controls.DateControls
{
    /// <summary>
    /// Provides a layout container for the items in MonthCalendar control.
    /// </summary>
    public class MonthCalendarContainer : System.Windows.Controls.ListBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MonthCalendarContainer"/> class.
        /// </summary>
        public MonthCalendarContainer()
            : base()
        {
        }

        /// <summary>
        /// Determines if specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to test.</param>
        /// <returns>True if the item is (or is eligible to be) its own container; otherwise, false.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are MonthCalendarItem instances are shown as they are, so no
            // extra wrapper is generated around them.
            return (item is MonthCalendarItem);
        }

        /// <summary>
        /// Creates or identifies the element used to display the given item.
        /// </summary>
        /// <returns>The element that is used to display the given item.</returns>
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            // Every other item gets a MonthCalendarItem container, which uses its own default
            // style key rather than the plain ListBoxItem style.
            return new MonthCalendarItem();
        }
    }
}
