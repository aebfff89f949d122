/*
 * Represents one day cell of a calendar: its date, display flags and an attached payload. Each
 * change raises PropertyChanged so bound views refresh. Setters are internal, so only this
 * assembly changes a day. IsToday and IsWeekend are computed from the date, and the Date setter
 * announces them only when their computed result actually changes. CopyFrom lets a reused instance
 * take on another day's date and flags.
 */
using System;
using System.ComponentModel;

namespace DalviLin.Controls.DateControls
{
    public sealed class CalendarDate : INotifyPropertyChanged
    {
        public CalendarDate(DateTime date)
        {
            this.DateValue = date;
        }

        /// <summary>
        /// Add and remove use a compare-exchange loop. Each reads the current delegate and builds
        /// the combined or reduced one, then swaps it in only if the field still holds what was
        /// read. Otherwise it retries with the newer value, so concurrent subscribers are not lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
			add
			{
				PropertyChangedEventHandler propertyChangedEventHandler = this.ChangeHandlers;
				PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.ChangeHandlers, value2, propertyChangedEventHandler2);
                }
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
			remove
			{
				PropertyChangedEventHandler propertyChangedEventHandler = this.ChangeHandlers;
				PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.ChangeHandlers, value2, propertyChangedEventHandler2);
                }
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
		}

        public DateTime Date
        {
			get
			{
                return this.DateValue;
			}
			internal set
			{
                // Assigning the same date returns without raising any notification.
                if (!(this.DateValue == value))
                {
                    // The old date is kept so the derived properties can be compared before and
                    // after. Moving Friday to Saturday flips IsWeekend from false to true and
                    // raises "IsWeekend"; moving Saturday to Sunday raises nothing for it.
                    DateTime date = this.DateValue;
					this.DateValue = value;
					this.OnPropertyChanged("Date");
                    // "IsToday" is raised when the CheckIsSameMonth result flips, since that result
                    // is what IsToday returns.
                    if (!(this.CheckIsSameMonth(date) == this.CheckIsSameMonth(this.DateValue)))
                    {
						this.OnPropertyChanged("IsToday");
                    }
                    if (!(this.IsDayOfWeekOnWeekend(date) == this.IsDayOfWeekOnWeekend(this.DateValue)))
                    {
						this.OnPropertyChanged("IsWeekend");
					}
                }
			}
		}

        public bool IsOtherMonth
        {
			get
			{
				return this.OtherMonthFlag;
			}
			internal set
			{
                if (!(this.OtherMonthFlag == value))
                {
					this.OtherMonthFlag = value;
					this.OnPropertyChanged("IsOtherMonth");
				}
			}
		}

        public bool IsSelectable
        {
			get
			{
				return this.SelectableFlag;
			}
			internal set
			{
                if (!(this.SelectableFlag == value))
                {
					this.SelectableFlag = value;
					this.OnPropertyChanged("IsSelectable");
				}
			}
		}

        public bool IsToday
        {
			get
			{
                // This is evaluated on each read against DateTime.Now, so it raises no event of
                // its own when the clock moves on.
                return this.CheckIsSameMonth(this.DateValue);
			}
		}

        public bool IsWeekend
        {
			get
			{
                return this.IsDayOfWeekOnWeekend(this.DateValue);
			}
		}

        public object Data
        {
			get
			{
				return this.Payload;
			}
			internal set
			{
                // This raises "Data" on every assignment, even when the same object is assigned
                // again.
                this.Payload = value;
				this.OnPropertyChanged("Data");
			}
		}

        public override string ToString()
        {
            return this.DateValue.ToShortDateString();
        }

		/// <summary>
		/// This goes through the setters, so only properties whose values differ raise
		/// notifications. Data is not copied, and template must not be null.
		/// </summary>
		internal void CopyFrom(CalendarDate template)
		{
			this.Date = template.Date;
			this.IsOtherMonth = template.IsOtherMonth;
			this.IsSelectable = template.IsSelectable;
		}

		private void OnPropertyChanged(string propertyName)
		{
            // With no subscribers, no event args are created.
            if (!(this.ChangeHandlers == null))
                this.ChangeHandlers(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool IsDayOfWeekOnWeekend(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        private bool CheckIsSameMonth(DateTime date)
        {
            return DateComparer.Compare(date, DateTime.Now) == 0;
        }

        internal PropertyChangedEventHandler ChangeHandlers;
        internal DateTime DateValue;
        internal bool OtherMonthFlag;
        /// <summary>
        /// New days start selectable and not in another month.
        /// </summary>
        internal bool SelectableFlag = true;
        internal object Payload;
    }
}
