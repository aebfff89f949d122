/*
 * A check-box filter whose checked state is restored from, and saved to, a per-user value keyed by
 * "Filter_BoolFilter_" plus its title. Each check or uncheck raises ValueChanged and then stores
 * the new state.
 */
using System;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using DalviLin.Data;
using ObviRix.Reports;

namespace ObviRix
{
	/// <summary>
	/// Interaction logic for BoolFilter.xaml
	/// </summary>
	public partial class BoolFilter : System.Windows.Controls.UserControl, IFilter
	{
		public BoolFilter(string filterTitle)
		{
			this.InitializeComponent();

			this.FilterCheckBox.Content = filterTitle;

			// The stored value arrives through a callback. A null or empty string leaves the box
			// in its XAML default; anything else is parsed with Convert.ToBoolean. The key is
			// built from the title, so changing the title switches to a different stored value.
			User.Current.GetUserValueCommand("Filter_BoolFilter_" + this.FilterCheckBox.Content, new Action<string>(delegate(string userValue)
			{
				if (!String.IsNullOrEmpty(userValue))
					this.FilterCheckBox.IsChecked = Convert.ToBoolean(userValue);
			}));
		}

		#region IFilter Members

		public void Initialize(IFilter previousFilter)
		{

		}

		public string FilterTitle
		{
			get { return (string)FilterCheckBox.Content; }
		}

		public event EventHandler ValueChanged;

		public object Value
		{
			// A null (indeterminate) IsChecked reads as false.
			get { return this.FilterCheckBox.IsChecked == true; }
		}

		#endregion

		private void checkBox_CheckedOrUnchecked(object sender, RoutedEventArgs e)
		{
			if (this.ValueChanged != null)
				this.ValueChanged(this, new EventArgs());

			User.Current.SetUserValueCommand("Filter_BoolFilter_" + this.FilterCheckBox.Content, this.FilterCheckBox.IsChecked.ToString());
		}
	}
}
