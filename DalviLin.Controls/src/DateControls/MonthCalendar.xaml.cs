// The default styles of the calendar parts are in Themes/Generic.xaml of this assembly.
[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]

namespace DalviLin.Controls.DateControls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    ///     Shows one month as a grid of six weeks with week numbers, in which one date between
    ///     <see cref="MinDate" /> and <see cref="MaxDate" /> can be selected.
    /// </summary>
    public partial class MonthCalendar : UserControl
    {
        #region Static Fields

        /// <summary>
        ///     Identifies the <see cref="SelectedDate" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(MonthCalendar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged, CoerceSelectedDate));

        /// <summary>
        ///     Identifies the <see cref="MinDate" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinDateProperty =
            DependencyProperty.Register("MinDate", typeof(DateTime), typeof(MonthCalendar),
                new FrameworkPropertyMetadata(CalendarHelper.EarliestDate, OnRangeChanged));

        /// <summary>
        ///     Identifies the <see cref="MaxDate" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxDateProperty =
            DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(MonthCalendar),
                new FrameworkPropertyMetadata(CalendarHelper.LatestDate, OnRangeChanged));

        /// <summary>
        ///     Identifies the <see cref="VisibleMonth" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibleMonthProperty =
            DependencyProperty.Register("VisibleMonth", typeof(DateTime), typeof(MonthCalendar),
                new FrameworkPropertyMetadata(DateTime.MinValue, OnVisibleMonthChanged, CoerceVisibleMonth));

        /// <summary>
        ///     Identifies the <see cref="FirstDayOfWeek" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty FirstDayOfWeekProperty =
            DependencyProperty.Register("FirstDayOfWeek", typeof(DayOfWeek), typeof(MonthCalendar),
                new FrameworkPropertyMetadata(CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek, OnVisibleMonthChanged));

        #endregion Static Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MonthCalendar"/> class, showing the current
        /// month.
        /// </summary>
        public MonthCalendar()
        {
            this.InitializeComponent();
            for (int i = 0; i < 42; i++)
            {
                this.Days.Add(new CalendarDate(DateTime.Today));
            }

            this.DaysList.ItemsSource = this.Days;
            this.VisibleMonth = DateTime.Today;
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// The 42 cells of the grid; they are reused and only their values change with the month.
        /// </summary>
        private readonly ObservableCollection<CalendarDate> Days = new ObservableCollection<CalendarDate>();

        /// <summary>
        /// Set while the list selection follows SelectedDate, so that it is not written back.
        /// </summary>
        private bool SyncingSelection;

        #endregion Fields

        #region Properties

        /// <summary>
        ///     Gets or sets the selected date; null selects none. It is kept between MinDate and
        ///     MaxDate.
        /// </summary>
        public DateTime? SelectedDate
        {
            get { return (DateTime?)this.GetValue(SelectedDateProperty); }
            set { this.SetValue(SelectedDateProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the earliest date that can be selected.
        /// </summary>
        public DateTime MinDate
        {
            get { return (DateTime)this.GetValue(MinDateProperty); }
            set { this.SetValue(MinDateProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the latest date that can be selected.
        /// </summary>
        public DateTime MaxDate
        {
            get { return (DateTime)this.GetValue(MaxDateProperty); }
            set { this.SetValue(MaxDateProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the shown month, as its first day.
        /// </summary>
        public DateTime VisibleMonth
        {
            get { return (DateTime)this.GetValue(VisibleMonthProperty); }
            set { this.SetValue(VisibleMonthProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the day each week row starts with.
        /// </summary>
        public DayOfWeek FirstDayOfWeek
        {
            get { return (DayOfWeek)this.GetValue(FirstDayOfWeekProperty); }
            set { this.SetValue(FirstDayOfWeekProperty, value); }
        }

        #endregion Properties

        #region Methods

        private static object CoerceSelectedDate(DependencyObject obj, object value)
        {
            MonthCalendar instance = (MonthCalendar)obj;
            if (value == null)
            {
                return null;
            }

            return DateMath.Clamp(((DateTime)value).Date, instance.MinDate, instance.MaxDate);
        }

        private static object CoerceVisibleMonth(DependencyObject obj, object value)
        {
            DateTime month = DateMath.Clamp((DateTime)value, CalendarHelper.EarliestDate, CalendarHelper.LatestDate);
            return new DateTime(month.Year, month.Month, 1);
        }

        /// <summary>
        /// A new selection brings its month into view.
        /// </summary>
        private static void OnSelectedDateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            MonthCalendar instance = (MonthCalendar)obj;
            if (instance.SelectedDate.HasValue)
            {
                instance.VisibleMonth = instance.SelectedDate.Value;
            }

            instance.SyncSelection();
        }

        private static void OnRangeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            MonthCalendar instance = (MonthCalendar)obj;
            instance.CoerceValue(SelectedDateProperty);
            instance.BuildDays();
        }

        private static void OnVisibleMonthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            ((MonthCalendar)obj).BuildDays();
        }

        /// <summary>
        /// Fills the grid from the first day of the week that holds the month's first day (a full
        /// week earlier when the month starts on that day), and the day headers in the same order.
        /// </summary>
        private void BuildDays()
        {
            DateTime date = CalendarHelper.GetWeekStartDate(this.VisibleMonth, this.FirstDayOfWeek);
            foreach (CalendarDate day in this.Days)
            {
                day.Date = date;
                day.IsOtherMonth = date.Month != this.VisibleMonth.Month;
                day.IsSelectable = DateMath.IsDateInRange(date, this.MinDate, this.MaxDate);
                date = date.AddDays(1);
            }

            DayOfWeek[] dayNames = new DayOfWeek[7];
            for (int i = 0; i < 7; i++)
            {
                dayNames[i] = (DayOfWeek)(((int)this.FirstDayOfWeek + i) % 7);
            }

            this.DayHeaders.ItemsSource = dayNames;
            this.SyncSelection();
        }

        /// <summary>
        /// Selects the cell of SelectedDate in the month shown, or none.
        /// </summary>
        private void SyncSelection()
        {
            CalendarDate selected = null;
            foreach (CalendarDate day in this.Days)
            {
                if (this.SelectedDate.HasValue && !day.IsOtherMonth && DateComparer.Compare(day.Date, this.SelectedDate.Value) == 0)
                {
                    selected = day;
                }
            }

            this.SyncingSelection = true;
            this.DaysList.SelectedItem = selected;
            this.SyncingSelection = false;
        }

        private void DaysList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalendarDate day = this.DaysList.SelectedItem as CalendarDate;
            if (!this.SyncingSelection && day != null && day.IsSelectable)
            {
                this.SelectedDate = day.Date;
            }
        }

        private void PreviousMonth_Click(object sender, RoutedEventArgs e)
        {
            this.VisibleMonth = this.VisibleMonth.AddMonths(-1);
        }

        private void NextMonth_Click(object sender, RoutedEventArgs e)
        {
            this.VisibleMonth = this.VisibleMonth.AddMonths(1);
        }

        #endregion Methods
    }
}
