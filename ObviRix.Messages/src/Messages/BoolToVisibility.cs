/*
 * Converts a bool to Visible or Hidden for WPF bindings and back, where only Visible maps to true.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ObviRix.Messages
{
	public class BoolToVisibility : IValueConverter
	{
		public BoolToVisibility()
		{ }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// False gives Hidden rather than Collapsed, so the element keeps its layout space; a
			// null or non-bool value throws on the unboxing cast.
			return ((bool)value) ? Visibility.Visible : Visibility.Hidden;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			switch ((Visibility)value)
			{
				case Visibility.Visible:
					{
						return true;
					}
				case Visibility.Hidden:
					{
						return false;
					}
				case Visibility.Collapsed:
					{
						return false;
					}
				default:
					{
						return false;
					}
			}
		}
	}
}
