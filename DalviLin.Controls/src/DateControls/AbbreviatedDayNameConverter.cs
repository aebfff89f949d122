/*
 * Converts a DayOfWeek value into that day's abbreviated name for WPF bindings, using the current
 * culture when none is supplied; any other value becomes an empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalviLin.Controls.DateControls
{
	public sealed class AbbreviatedDayNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			object result;
			if (value is DayOfWeek)
			{
				if (culture == null)
				{
					culture = CultureInfo.CurrentCulture;
				}
				if (culture.DateTimeFormat != null)
				{
					// DayOfWeek numbers Sunday as 0, so Monday (1) picks the second entry, for
					// example "Mon" under en-US.
					result = culture.DateTimeFormat.AbbreviatedDayNames[(int)value];
					return result;
				}
			}
            result = string.Empty;
			return result;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
            return null;
		}
	}
}
