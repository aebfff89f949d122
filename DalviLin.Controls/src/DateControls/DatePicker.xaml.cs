namespace DalviLin.Controls.DateControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    ///     Represents a date box with a drop-down <see cref="MonthCalendar" />; the date can also be
    ///     typed. No date is a null <see cref="Value" />.
    /// </summary>
    public partial class DatePicker : UserControl
    {
        #region Static Fields

        /// <summary>
        ///     Identifies the <see cref="ValueChanged" /> routed event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<DateTime?>), typeof(DatePicker));

        /// <summary>
        ///     Identifies the <see cref="DropDownOpened" /> routed event.
        /// </summary>
        public static readonly RoutedEvent DropDownOpenedEvent =
            EventManager.RegisterRoutedEvent("DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DatePicker));

        /// <summary>
        ///     Identifies the <see cref="DropDownClosed" /> routed event.
        /// </summary>
        public static readonly RoutedEvent DropDownClosedEvent =
            EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DatePicker));

        /// <summary>
        ///     Identifies the <see cref="Value" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(DatePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceDate));

        /// <summary>
        ///     Identifies the <see cref="MinDate" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinDateProperty =
            DependencyProperty.Register("MinDate", typeof(DateTime), typeof(DatePicker),
                new FrameworkPropertyMetadata(CalendarHelper.EarliestDate, OnRangeChanged));

        /// <summary>
        ///     Identifies the <see cref="MaxDate" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxDateProperty =
            DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(DatePicker),
                new FrameworkPropertyMetadata(CalendarHelper.LatestDate, OnRangeChanged));

        /// <summary>
        ///     Identifies the <see cref="IsDropDownOpen" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DatePicker),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

        #endregion Static Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DatePicker"/> class.
        /// </summary>
        public DatePicker()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        ///     Gets or sets the date, kept between MinDate and MaxDate; null when there is none.
        /// </summary>
        public DateTime? Value
        {
            get { return (DateTime?)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the earliest date.
        /// </summary>
        public DateTime MinDate
        {
            get { return (DateTime)this.GetValue(MinDateProperty); }
            set { this.SetValue(MinDateProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the latest date.
        /// </summary>
        public DateTime MaxDate
        {
            get { return (DateTime)this.GetValue(MaxDateProperty); }
            set { this.SetValue(MaxDateProperty, value); }
        }

        /// <summary>
        ///     Gets or sets whether the calendar is dropped down.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (bool)this.GetValue(IsDropDownOpenProperty); }
            set { this.SetValue(IsDropDownOpenProperty, value); }
        }

        #endregion Properties

        #region Events

        /// <summary>
        ///     Occurs when the date changes, also while the calendar is open.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<DateTime?> ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        ///     Occurs when the calendar drops down.
        /// </summary>
        public event RoutedEventHandler DropDownOpened
        {
            add { this.AddHandler(DropDownOpenedEvent, value); }
            remove { this.RemoveHandler(DropDownOpenedEvent, value); }
        }

        /// <summary>
        ///     Occurs when the calendar closes.
        /// </summary>
        public event RoutedEventHandler DropDownClosed
        {
            add { this.AddHandler(DropDownClosedEvent, value); }
            remove { this.RemoveHandler(DropDownClosedEvent, value); }
        }

        #endregion Events

        #region Methods

        private static object CoerceDate(DependencyObject obj, object value)
        {
            DatePicker instance = (DatePicker)obj;
            if (value == null)
            {
                return null;
            }

            return DateMath.Clamp(((DateTime)value).Date, instance.MinDate, instance.MaxDate);
        }

        private static void OnRangeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            ((DatePicker)obj).CoerceValue(ValueProperty);
        }

        /// <summary>
        /// Shows the date, raises ValueChanged while the calendar is still open, then closes it:
        /// picking a day ends the drop-down.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            DatePicker instance = (DatePicker)obj;
            instance.ShowValue();
            instance.RaiseEvent(new RoutedPropertyChangedEventArgs<DateTime?>((DateTime?)ev.OldValue, (DateTime?)ev.NewValue, ValueChangedEvent));
            instance.IsDropDownOpen = false;
        }

        private static void OnIsDropDownOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            DatePicker instance = (DatePicker)obj;
            instance.RaiseEvent(new RoutedEventArgs((bool)ev.NewValue ? DropDownOpenedEvent : DropDownClosedEvent, instance));
        }

        private void ShowValue()
        {
            this.DateText.Text = this.Value.HasValue ? this.Value.Value.ToShortDateString() : string.Empty;
        }

        /// <summary>
        /// Reads the typed text: empty text clears the date, text that is no date shows the date
        /// again.
        /// </summary>
        private void ReadTypedValue()
        {
            DateTime typed;
            if (this.DateText.Text.Trim().Length == 0)
            {
                this.Value = null;
            }
            else if (DateTime.TryParse(this.DateText.Text, out typed))
            {
                this.Value = typed;
            }

            this.ShowValue();
        }

        private void DateText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.ReadTypedValue();
            }
        }

        private void DateText_LostFocus(object sender, RoutedEventArgs e)
        {
            this.ReadTypedValue();
        }

        /// <summary>
        /// Focus given to the picker goes on to its text box.
        /// </summary>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                this.DateText.Focus();
            }
        }

        #endregion Methods
    }
}
