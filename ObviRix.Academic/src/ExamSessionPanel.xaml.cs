using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.Academic
{
	/// <summary>
	/// A scheduled session in ScheduleExamWnd: its student and local start and end, selectable
	/// like StudentPanel.
	/// </summary>
	public partial class ExamSessionPanel : UserControl, ISelectPanel
	{
		public ExamSessionPanel(ExamSession session, params Allador.Util.Action[] actions)
		{
			InitializeComponent();
			DataContext = session;
			// Both times are stored in UTC and shown in local time in the culture's short date and
			// time ("g"), joined by " - ".
			timeText.Text = String.Format("{0:g} - {1:g}", session.ScheduledStartDateUtc.ToLocalTime(), session.ScheduledEndDateUtc.ToLocalTime());
		}

		void selectionBox_Checked(Object sender, RoutedEventArgs e)
		{
			SelectedChanged?.Invoke(this, EventArgs.Empty);
		}

		public Boolean Selected
		{
			// An indeterminate (null) checkbox reads as not selected.
			get { return selectionBox.IsChecked == true; }
			set { selectionBox.IsChecked = value; }
		}
		public event EventHandler SelectedChanged;
		public AllowSelectionHandler AllowSelectionHandler { get; set; }
	}
}
