using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalviLin.Courses;
using DalviLin.Data;
using ObviRix.Home;
using DalviLin.Runtime;
using ObviRix.Reports;

namespace ObviRix.Home {
	/// <summary>
	/// Interaction logic for CoursePanel.xaml
	/// </summary>
	public partial class CoursePanel : UserControl {
		/// <summary>
		/// Static, so it is shared by every panel. A second Launch before the menu is hidden
		/// replaces the first course.
		/// </summary>
		private static Product SelectedCourse;
		private static EventHandler HideTaskMenuHandler;
		
		/// <summary>
		/// Initializes a new instance of the CoursePanel class.
		/// </summary>
		/// <param name="trial">The underlying course is a course trial.</param>
		public CoursePanel(bool trial) {
			InitializeComponent();
			TrialIcon.Visibility = trial ? Visibility.Visible : Visibility.Collapsed;
			TrialText.Visibility = TrialIcon.Visibility;
		}

		/// <summary>
		/// Runs once for the type, so there is only one subscription no matter how many panels
		/// exist. It is never removed.
		/// </summary>
		static CoursePanel() {
			if (CoursePanel.HideTaskMenuHandler == null)
				CoursePanel.HideTaskMenuHandler = new EventHandler(AccountHomeCtrl_HideTaskMenuCompleted);
			AccountHomeCtrl.HideTaskMenuCompleted += CoursePanel.HideTaskMenuHandler;
		}

		private void llReports_Click(object sender, EventArgs e)
		{
			Product prod = (Product)this.DataContext;
			// Reports open for the first activation matching this product. With none, the click
			// does nothing.
			foreach (ProductActivation activation in User.Current.Activations)
			{
				if (activation.CDId == prod.ID)
				{
					ObviRix.Reports.ReportBrowser.Display(User.Current, ReportType.SingleCourse, activation);
					return;
				}
			}

		}

		private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			((FrameworkElement)sender).CaptureMouse();
		}

		private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (((FrameworkElement)sender).IsMouseCaptured) {
				if (((FrameworkElement)sender).IsMouseOver) Launch();
				((FrameworkElement)sender).ReleaseMouseCapture();
			}
		}

		private void PanelBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			PanelBorder.CaptureMouse();
		}

		private void PanelBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (PanelBorder.IsMouseCaptured) {
				PanelBorder.ReleaseMouseCapture();
				if (PanelBorder.IsMouseOver) Launch();
			}
		}

		/// <summary>
		/// Either the upgrade window shows and nothing launches, or the course is shown later, when
		/// HideTaskMenuCompleted fires.
		/// </summary>
		private void Launch() {
			// Remember the product so it can be displayed once the task menu has been hidden.
			SelectedCourse = (Product)this.DataContext;
			// Check for minimum version required to launch
			if (!string.IsNullOrEmpty(SelectedCourse.MinClientVersion) && Allador.Util.DataStrings.ClientVersionUpdateNeeded(AlladorUpdates.LocalVersion, SelectedCourse.MinClientVersion) )
			{
				NeedNewVersionWnd UpgradeWindow = new NeedNewVersionWnd(SelectedCourse.MinClientVersion);
				UpgradeWindow.ShowDialog();
			}
			else // all is good, continue with launch
			{
				// Hide the task menu
				AccountHomeCtrl.HideTaskMenu();
				// Tell the client UI to display the course browser.
				ClientUI.SetContentControl(typeof(LoadingCourse));
			}
		}

		/// <summary>
		/// Clearing the field stops a later menu hide, not started by Launch, from showing the
		/// course again.
		/// </summary>
		private static void AccountHomeCtrl_HideTaskMenuCompleted(object sender, EventArgs e) {
			// Check the product global variable
			if (SelectedCourse != null)
				CourseBrowserCtl.DisplayCourse(SelectedCourse);
			// Release our product variable
			SelectedCourse = null;
		}
	}
}
