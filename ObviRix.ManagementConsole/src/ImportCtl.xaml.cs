/*
 * Sends a picture file to the server for the school, organization or company held as the data
 * context. A change of data context chooses which list, selector and type label are visible.
 * Import validates and encodes the file, queues a command carrying the target IDs, and disables
 * the button. The result callback reports the outcome on the UI thread and re-enables the button.
 * The school combo box is defaulted from its Tag, or otherwise its first item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using System.Windows.Forms;

namespace ObviRix.ManagementConsole
{
	// The labels these dialogs show are plain texts of Strings.
	using T = Strings;

	public partial class ImportCtl : System.Windows.Controls.UserControl, DalviLin.Runtime.IVisibilityTransition
	{
		public ImportCtl()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			m_schoolCtl.ItemContainerGenerator.StatusChanged += this.OnItemContainerStatusChanged;
		}

		#region IVisibilityTransition Members

		public void MakeVisible()
		{
			((Storyboard)this.Resources["sbDissolveIn"]).Begin(this);
		}

		public void MakeInvisible()
		{
			((Storyboard)this.Resources["sbDissolveOut"]).Begin(this);
		}

		#endregion

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// An organization or a school shows the school list, and a company shows the company
			// list. A null data context collapses both lists and leaves the other elements
			// unchanged.
			m_schoolList.Visibility = (this.DataContext is Organization || this.DataContext is School) ? Visibility.Visible : Visibility.Collapsed;
			m_companyList.Visibility = (this.DataContext is Company) ? Visibility.Visible : Visibility.Collapsed;

			if (this.DataContext != null)
			{
				// Organization is tested first, so only an organization shows the combo box for
				// choosing a school; a school or a company shows the text block instead.
				if (this.DataContext is Organization)
				{
					// Organization
					m_schoolCtl.Visibility = Visibility.Visible;
					m_schoolTB.Visibility = Visibility.Collapsed;
					m_objectType.Text = (this.DataContext as Organization).HigherEd ? T.COLLEGE : T.SCHOOL;
				}
				else
				{
					// School or Company
					if (this.DataContext is School)
					{
						m_objectType.Text = (this.DataContext as School).HigherEd ? T.COLLEGE : T.SCHOOL;
					}
					else
					{
						// Company
						m_objectType.Text = T.COMPANY;
					}
					m_schoolCtl.Visibility = Visibility.Collapsed;
					m_schoolTB.Visibility = Visibility.Visible;
				}
			}
		}

		private void OnClickBrowse(object sender, RoutedEventArgs e)
		{
			var openFileDlg = new OpenFileDialog();
			openFileDlg.Title = "Select an import message document";
			openFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			openFileDlg.Filter = "Picture files (*.png)|*.png|Picture files (*.jpg)|*.jpg";
			if (openFileDlg.ShowDialog() == DialogResult.OK) m_picturePath.Text = openFileDlg.FileName;
		}

		private void OnClickImport(object sender, RoutedEventArgs e)
		{
			// The checks run in order: empty path, then missing file, and each one refocuses the
			// path box. The file's bytes are read only after both pass.
			if (m_picturePath.Text.Trim().Length == 0)
			{
				System.Windows.Forms.MessageBox.Show("Please select a picture to import.", T.DALVILIN, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_picturePath.Focus();
				return;
			}
			else if (!File.Exists(m_picturePath.Text.Trim()))
			{
				System.Windows.Forms.MessageBox.Show("The selected picture does not exist.  Please select another picture to import.", T.DALVILIN, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_picturePath.Focus();
				return;
			}

			// The picture file's bytes are sent as a Base64 string parameter.
			string picture = Convert.ToBase64String(File.ReadAllBytes(m_picturePath.Text.Trim()));

			// Send a request to the server:
			var command = new Command();
			command.CommandType = (this.DataContext is Organization || this.DataContext is School) ? CommandType.C_ImportSchoolPicture : CommandType.C_ImportCompanyPicture;
			command.Priority = CommandPriority.HighPriority;
			if (this.DataContext is Organization)
			{
				command.SetParamByName("orgId", (this.DataContext as Organization).ID.ToString());
				// A School must be selected in the combo box before the import can be sent.
				var school = m_schoolCtl.SelectedItem as School;
				// This check comes after the file is read, so an organization with no school
				// selected reads the file but sends nothing and leaves the button enabled.
				if (school == null)
				{
					System.Windows.Forms.MessageBox.Show("Please select a school to import the picture into.", T.DALVILIN, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
				command.SetParamByName("schoolId", school.ID.ToString());
			}
			else if (this.DataContext is School)
				command.SetParamByName("schoolId", (this.DataContext as School).ID.ToString());
			else
				command.SetParamByName("companyId", (this.DataContext as Company).ID.ToString());
			command.SetParamByName("picture", picture);
			DataClientQueue.Add(command, this.OnCommandResult);

			// The button stays disabled until OnCommandResult runs, so a second click cannot queue
			// another command before the result arrives.
			m_importButton.IsEnabled = false;
		}

		private void OnCommandResult(Command command)
		{
			// The queue's callback is routed through the dispatcher so the message box and the
			// button are accessed on the UI thread.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
				{
					if (command.Status == CommandStatus.Success)
						System.Windows.Forms.MessageBox.Show(command.StatusDetail, T.DALVILIN, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					else if (command.Status == CommandStatus.ServerError)
					{
						string detail = command.StatusDetail ?? string.Empty;
						// A server error drops the first ten characters of a detail that has at
						// least ten; for example, a 25-character detail shows its last 15.
						// Statuses other than success and server error show no message but still
						// re-enable the button.
						System.Windows.Forms.MessageBox.Show(detail.Length >= 10 ? detail.Remove(0, 10) : detail, T.DALVILIN, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					m_importButton.IsEnabled = true;
				}));
		}

		private void OnSelectedEstablishmentChanged(object sender, EventArgs e)
		{
			this.SelectCurrentSchool();
		}

		private void OnItemContainerStatusChanged(object sender, EventArgs e)
		{
			if (m_schoolCtl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				// Tag holds the item to preselect, and it is applied only once the combo box's
				// containers have been generated.
				if (m_schoolCtl.Tag != null) m_schoolCtl.SelectedItem = m_schoolCtl.Tag;
			}
		}

		private void SelectCurrentSchool()
		{
			// See what school to default to:
			if (m_schoolCtl.SelectedItem == null && m_schoolCtl.Items.Count > 0) m_schoolCtl.SelectedItem = m_schoolCtl.Tag ?? m_schoolCtl.Items[0];	// set initial value if needed
		}
	}
}
