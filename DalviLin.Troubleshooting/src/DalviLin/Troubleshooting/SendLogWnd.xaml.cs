using System;
using System.IO;
using System.Windows;

namespace DalviLin.Troubleshooting
{
	/// <summary>
	/// Shown when a log is completed: the log can be saved elsewhere before the helper deletes it.
	/// </summary>
	public partial class SendLogWnd : Window
	{
		public SendLogWnd()
		{
			InitializeComponent();
			logPath.Text = App.Current.LogFilename;
			btnSave.IsEnabled = File.Exists(App.Current.LogFilename);
		}

		void btnSave_Click(object sender, RoutedEventArgs e)
		{
			using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
			{
				sfd.FileName = Path.GetFileName(App.Current.LogFilename);
				if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					File.Copy(App.Current.LogFilename, sfd.FileName, true);
					DialogResult = true;
				}
			}
		}
	}
}
