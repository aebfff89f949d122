/*
 * Modal date picker in which OK and Cancel set DialogResult and Value reads or presets the
 * calendar's selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalviLin.Controls;
using DalviLin.Data;


namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for SelectDateWnd.xaml
	/// </summary>

	public partial class SelectDateWnd : System.Windows.Window
	{
		public SelectDateWnd()
		{
			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, imageClose);
		}

		private void Cancelbtn_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void OKbtn_Click(object sender, RoutedEventArgs e)
		{
            this.DialogResult = true;
		}

        public DateTime Value
        {
            get
            {
                // With nothing selected this falls back to today, and the time part is dropped
                // either way, so a preset of 14:30 on some day reads back as midnight of that day.
                return calendar1.SelectedDate.HasValue ? calendar1.SelectedDate.Value.Date : DateTime.Now.Date;
            }
            set
            {
                calendar1.SelectedDate = value;
            }
        }

		private void Window_Activated(object sender, EventArgs e)
		{
            calendar1.Focus();
		}
	}
}
