/*
 * Exposes an optional date range, chosen with two pickers and an enable check box, and raises
 * ValueChanged when that range changes. The IsUpdating flag silences ValueChanged while the code
 * itself writes picker values. PendingRefresh holds back notifications for picks made while a
 * picker's drop-down is open until the drop-down closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DalviLin.Data;
using ObviRix.Reports;


namespace ObviRix
{
	/// <summary>
	/// Interaction logic for DateRangeFilter.xaml
	/// </summary>
	public partial class DateRangeFilter : UserControl, IFilter
	{
		bool IsUpdating = false;
		/// <summary>
		/// Set when a picker changes while its drop-down is open. It is cleared on each opening, so
		/// only changes made during the current drop-down session trigger a notification on close.
		/// </summary>
		bool PendingRefresh = false;

		public DateRangeFilter()
		{
			InitializeComponent();
		}

		#region IFilter Members

		public void Initialize(IFilter previousFilter)
		{

		}

		public event EventHandler ValueChanged;

		public object Value
		{
			get
			{
				DateRange dateRange;
				if (this.EnableCheckBox.IsChecked.Value)
				{
					// The pickers are written back with the dates the DateRange holds, under
					// IsUpdating, so that reading Value never raises ValueChanged itself.
					dateRange = new DateRange(this.StartPicker.Value, this.EndPicker.Value);
					try
					{
						IsUpdating = true;
						this.StartPicker.Value = dateRange.StartDate;
						this.EndPicker.Value = dateRange.EndDate;
					}
					finally
					{
						IsUpdating = false;
					}

					return dateRange;
				}

				return DateRange.Empty;
			}
		}

		#endregion

		private void enableDateRangeCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				IsUpdating = true;

				this.StartPicker.IsEnabled = true;
				this.EndPicker.IsEnabled = true;

				DateTime date = DateTime.Now.Date;

				// Only empty pickers get defaults: the first and last day of the current month,
				// e.g. day 1 and day 30 in a 30-day month.
				if (!this.StartPicker.Value.HasValue)
					this.StartPicker.Value = new System.DateTime(date.Year, date.Month, 1);

				if (!this.EndPicker.Value.HasValue)
					this.EndPicker.Value = new System.DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
			}
			finally
			{
				IsUpdating = false;
			}

			// Raised once, after both pickers are set, instead of once per picker assignment.
			InvokeValueChanged();
		}

		private void enableDateRangeCheckBox_UnChecked(object sender, RoutedEventArgs e)
		{
			try
			{
				IsUpdating = true;
				this.StartPicker.IsEnabled = false;
				this.EndPicker.IsEnabled = false;

				// Clearing the pickers means re-enabling later starts again from the current-month
				// defaults.
				this.StartPicker.Value = null;
				this.EndPicker.Value = null;
			}
			finally
			{
				IsUpdating = false;
			}

			InvokeValueChanged();
		}

		private void DatePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
		{
			if (((DalviLin.Controls.DateControls.DatePicker)sender).IsDropDownOpen)
				PendingRefresh = true;
			else
				InvokeValueChanged();
		}

		private void InvokeValueChanged()
		{
			if (!IsUpdating && this.ValueChanged != null)
				this.ValueChanged(this, new EventArgs());
		}

		private void DatePicker_DropDownOpened(object sender, RoutedEventArgs e)
		{
			PendingRefresh = false;
		}

		private void DatePicker_DropDownClosed(object sender, RoutedEventArgs e)
		{
			if (PendingRefresh)
				InvokeValueChanged();
		}
	}
}
