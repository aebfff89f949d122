using System;
using System.Collections.Generic;
using System.Globalization;
using DalviLin.Controls.DateControls;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// The date logic under MonthCalendar and DatePicker; the controls themselves are WPF.
	/// </summary>
	public class ControlsTests
	{
		[Fact]
		public void MonthGridSpansSixWeeksFromTheWeekStart()
		{
			// March 2024 starts on a Friday: with Monday first, the grid runs from 26 February for
			// 42 days. April 2024 starts on a Monday, so its grid starts with a full week of March.
			DateTime march = new DateTime(2024, 3, 1);
			Assert.Equal(new DateTime(2024, 2, 26), CalendarHelper.GetWeekStartDate(march, DayOfWeek.Monday));
			Assert.Equal(new DateTime(2024, 4, 7), CalendarHelper.GetGridEndDate(march, march, DayOfWeek.Monday));
			Assert.Equal(new DateTime(2024, 3, 25), CalendarHelper.GetWeekStartDate(new DateTime(2024, 4, 1), DayOfWeek.Monday));
		}

		[Fact]
		public void WeekNumbersFollowTheRowsOfTheGrid()
		{
			// January 2021 as the week number converter asks for it: its first row ends on Sunday
			// 3 January, still in week 53 of 2020.
			var weeks = new List<int>();
			for (int row = 0; row < 6; row++)
				weeks.Add(CalendarHelper.GetWeekNumberInMonth(2021, 1, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek, row,
					new DateTime(2021, 1, 1), new DateTime(2021, 1, 31, 23, 59, 59)));
			Assert.Equal(new[] { 53, 1, 2, 3, 4, 5 }, weeks);
		}

		[Fact]
		public void DatesAreKeptBetweenMinAndMax()
		{
			DateTime min = new DateTime(2024, 1, 10), max = new DateTime(2024, 1, 20);
			Assert.True(DateMath.IsDateInRange(new DateTime(2024, 1, 20, 23, 0, 0), min, max));
			Assert.Equal(min, DateMath.Clamp(new DateTime(2024, 1, 9), min, max));
			Assert.Equal(max, DateMath.Clamp(new DateTime(2024, 2, 1), min, max));
			// A grid that would run past the last DateTime ends there.
			Assert.Equal(DateTime.MaxValue, CalendarHelper.GetGridEndDate(new DateTime(9999, 12, 1), new DateTime(9999, 12, 1), DayOfWeek.Monday));
		}

		[Fact]
		public void TodayMarkFollowsTheDate()
		{
			CalendarDate day = new CalendarDate(DateTime.Today.AddHours(20));
			var changed = new List<string>();
			day.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
			Assert.True(day.IsToday);
			day.Date = DateTime.Today.AddDays(-1);
			Assert.False(day.IsToday);
			Assert.Contains("IsToday", changed);
		}
	}
}
