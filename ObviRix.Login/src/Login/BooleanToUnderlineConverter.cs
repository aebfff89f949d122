/*
 * Turns a boolean binding value into the underline text decoration when true or null when false,
 * and turns it back by comparing the value with that decoration.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace ObviRix.Login
{
	public class BooleanToUnderlineConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((bool)value) return TextDecorations.Underline;
			else return null;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (value == TextDecorations.Underline);
		}
	}
}
