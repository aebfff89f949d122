/*
 * Shows a dialog saying a newer application version is needed to view a course. If an update is
 * already downloading, it asks the user to wait, hides the download link and relabels the button
 * Close. Otherwise it names the required version and offers a download link that closes the dialog
 * with true.
 */
using System;
using System.Windows;
using DalviLin.Data;

namespace ObviRix
{
	/// <summary>
	/// Interaction logic for NeedNewVersionWnd.xaml
	/// </summary>
	public partial class NeedNewVersionWnd : Window
	{
		public NeedNewVersionWnd(string versionStr)
		{
			InitializeComponent();
			DalviLin.Controls.WindowUtils.FixBorderlessWindow(this);

			// In this branch versionStr is ignored.
			if (AlladorUpdates.DownloadingUpdate)
			{
				MessageText.Text = "LabSim is download an update that is required for proper viewing of this course.\r\n\r\nPlease wait for the update to download and install before launching this course.";
				CloseButton.Content = "Close";
				DownloadLink.Visibility = Visibility.Hidden;
			}
			else
				MessageText.Text = string.Format("A new version of LabSim (version {0}) is required to view this course.\r\n\r\nPlease download and install the new version using the link below.", versionStr);
		}

		private void bCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void llDownload_Click(object sender, EventArgs e)
		{
			// The shell opens the address with its registered handler, then the dialog closes.
			System.Diagnostics.Process.Start("http://downloads.example/support/download/LabSimOnlineSetup.exe");
			DialogResult = true;
		}
	}
}
