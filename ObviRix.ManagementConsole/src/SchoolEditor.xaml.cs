/*
 * Dialog that either creates a school under an organization or edits an existing school through a
 * shared school panel. The create/apply button disables both buttons and starts the panel's apply,
 * and close attempts are cancelled while it runs. sec_ApplyCompleted clears that flag before
 * setting DialogResult so the window can close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for SchoolEditor.xaml
	/// </summary>

	public partial class SchoolEditor : System.Windows.Window
	{
		public SchoolEditor(string dialogTitle, Organization organization)
		{
			InitializeComponent();

			label.Content = ( dialogTitle );
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, imageClose);

			schoolPanel.Organization = organization;
			schoolPanel.NewObjectType = typeof(School);

			button1.Content = Properties.Resources.BTN_ADD;
		}

		/// <summary>
		/// The edit form leaves NewObjectType unset and binds the panel directly to the given
		/// school.
		/// </summary>
		public SchoolEditor(School school)
		{
			InitializeComponent();

			label.Content = ( school.HigherEd ? Properties.Resources.EDIT_COLLEGE : Properties.Resources.EDIT_SCHOOL );
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, imageClose);

			schoolPanel.DataContext = school;
		}

		public School School
		{
			get { return (School)schoolPanel.DataContext; }
		}

		private void CreateSchool_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			closeWindow = true;

			button1.IsEnabled = false;
			button2.IsEnabled = false;
			schoolPanel.DoApply();
		}

		private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			DialogResult = false;	// CloseButton press means cancel
		}

		private void sec_ApplyCompleted(object sender, EventArgs e)
		{
			// This flag must be cleared first, or the Closing handler would cancel the close that
			// setting DialogResult triggers.
			closeWindow = false;
			DialogResult = true;
		}

		bool closeWindow = false;
		private void ProductEditorWindow_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = closeWindow;	// Keep window open while the apply is in progress
		}
	}
}
