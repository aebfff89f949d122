/*
 * Lets the user publish a patch zip for products chosen in a hosted control: it uploads the zip
 * over FTP, then sends a PublishPatch command. btnPublish_Click checks the input, copies it into
 * fields and marks the window busy. It then runs Publish_start on a worker thread. Publish_file
 * brings the result back to the UI thread and calls Publish_command once the upload has finished.
 * Publish_completed ends the dialog. UploadId is written on the worker thread and read only after
 * EndInvoke, so the upload is done by the time the command uses it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using DalviLin.Controls;
using System.ComponentModel;
using System.Threading;
using DalviLin.Data;
using DalviLin.WCF;
using PortalService = DalviLin.WCF.PortalService;
using FTPLib;
using Allador.Util;
using System.Collections;

namespace ObviRix.Setup
{
	public partial class PublishPatchWnd : Window
	{
		/// <summary>
		/// Generated for each publish attempt; it names the uploaded file and is sent as
		/// UserInstanceId, which links the command to that upload.
		/// </summary>
		Guid UploadId;
		/// <summary>
		/// Set false when publishing starts and true again only on success or failure;
		/// ThisWindow_Closing refuses to close while it is false.
		/// </summary>
		bool IsIdle = true;
		string PatchFilePath, PatchVersion, PatchNotes;
		/// <summary>
		/// Used as a set of outline file names, so products sharing one outline file add just one
		/// key.
		/// </summary>
		Hashtable SelectedOutlines;

		public PublishPatchWnd()
		{
			this.InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 26, false, null, null, LogoImage);

			// The product list is reached by reflection, so renaming CreateCtl or
			// IsProductSelected, or changing their static signatures, fails only at run time.
			Type t = Type.GetType("ObviRix.ManagementConsole.ProductCollectionCtl, ObviRix.ManagementConsole");
			System.Reflection.MethodInfo mi_CreateDefault = t.GetMethod("CreateCtl", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
			ProductFilter = t.GetMethod("IsProductSelected", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
			// CreateCtl gets a single null argument, and the control it returns is later passed
			// back to IsProductSelected.
			PanelHost.Child = (UIElement)mi_CreateDefault.Invoke(null, new object[] { null });
		}

		void ThisWindow_Closing(object sender, CancelEventArgs e)
		{
			 e.Cancel = !IsIdle;
		}

		void btnSelectFile_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Zip files (*.zip)|*.zip";
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				PatchFileTextBox.Text = dlg.FileName;
		}

		System.Reflection.MethodInfo ProductFilter;
		void btnPublish_Click(object sender, RoutedEventArgs e)
		{
			// Checks run in this order: products, zip path, file existence, version; the first
			// failure shows a message and returns before anything is uploaded.
			SelectedOutlines = new Hashtable();
			foreach (Product p in Product.Products)
				if( (bool)ProductFilter.Invoke(null, new object[] { PanelHost.Child, p}) )
					SelectedOutlines[p.OutlineFile] = true;

			if (SelectedOutlines.Count == 0)
			{
				System.Windows.Forms.MessageBox.Show("Der Pfad muss auf einem der Produkte liegen.", "Allador Client", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

			if (PatchFileTextBox.Text.Trim().Length == 0)
			{
				System.Windows.Forms.MessageBox.Show("Sie müssen eine Zip Datei auswählen.", "Allador Client", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				PatchFileTextBox.Focus();
				return;
			}

			if (!System.IO.File.Exists(PatchFileTextBox.Text.Trim()))
			{
				System.Windows.Forms.MessageBox.Show("Die Zip Datei wurde nicht gefunden.", "Allador Client", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				PatchFileTextBox.Focus();
				return;
			}

			if (VersionTextBox.Text.Trim().Length == 0)
			{
				System.Windows.Forms.MessageBox.Show("Bitte geben Sie einen Versionsnamen an.", "Allador Client", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				VersionTextBox.Focus();
				return;
			}

			// The trimmed values are kept in fields because the worker thread reads PatchFilePath
			// and cannot touch the text boxes.
			PatchFilePath = PatchFileTextBox.Text.Trim();
			PatchVersion = VersionTextBox.Text.Trim();
			PatchNotes = NotesTextBox.Text.Trim();

			// start
			IsIdle = false;
			FormBorder.IsEnabled = false;
			StatusTextBlock.Visibility = Visibility.Visible;
			UploadProgressBar.Visibility = Visibility.Visible;

			ThreadStart _publish = new ThreadStart(Publish_start);
			// Publish_start runs on a thread-pool thread, and Publish_file is called on that
			// thread when it ends.
			_publish.BeginInvoke(new AsyncCallback(Publish_file), _publish);
		}

		void Publish_file(IAsyncResult iar)
		{
			if (iar.IsCompleted)
			{
				if (iar.AsyncState != null)
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
					{
						ThreadStart fn = (ThreadStart)iar.AsyncState;
						try
						{
							// EndInvoke rethrows any exception from the upload, so an FTP failure
							// lands in the catch and no command is sent.
							fn.EndInvoke(iar);
							Publish_command();
						}
						catch (Exception ex)
						{
							System.Windows.Forms.MessageBox.Show("Patch nicht publiziert : " + (ex.InnerException ?? ex), "Allador Client", MessageBoxButtons.OK, MessageBoxIcon.Error);
							IsIdle = true;
							this.DialogResult = false;
						}
					});
			}
		}


		void Publish_command()
		{
			PortalService.Command cmd = new PortalService.Command();
			cmd.CommandType = PortalService.CommandType.PublishPatch;
			cmd.SetParamByName("UserInstanceId", UploadId.ToString());
			cmd.SetParamByName("Crc", CRC32.GetCRC(PatchFilePath).ToString());
			cmd.SetParamByName("Version", PatchVersion);
			cmd.SetParamByName("Tag", PatchNotes);
			string outlineFilesStr = "";
			// Each outline name is followed by ';', so "a" and "b" give "a;b;".
			foreach (string of in SelectedOutlines.Keys)
				outlineFilesStr += of + ";";
			outlineFilesStr = outlineFilesStr.TrimEnd(new char[] { ',' });
			cmd.SetParamByName("FileName", outlineFilesStr);
			// The queue calls Publish_completed when the command finishes, which is why that
			// method posts its work to the dispatcher.
			DataClientQueue.Add(cmd, new CommandHandler(Publish_completed));
		}

		void Publish_completed(PortalService.Command cmd)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
			{
				// Only Completed and Failed close the dialog; any other status leaves the window
				// busy and open.
				if (cmd.Status == PortalService.CommandStatus.Completed)
				{
					Publish_progress(100);

					System.Windows.Forms.MessageBox.Show("Patch publiziert", "Allador Client", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					IsIdle = true;
					this.DialogResult = true;
				}
				else if (cmd.Status == PortalService.CommandStatus.Failed)
				{
					System.Windows.Forms.MessageBox.Show("Patch nicht publiziert : " + cmd.StatusDetail);
					IsIdle = true;
					this.DialogResult = false;
				}
			});
		}

		// Publish

		void Publish_start()
		{
			UploadId = Guid.NewGuid();
			// Which FTP host gets the upload depends only on whether a debugger is attached.
			if (System.Diagnostics.Debugger.IsAttached)
			{
				Publish_ftp(UploadId, "192.168.236.33");
				// Progress shows 66 once the upload ends and 100 once the command completes; there
				// are no other steps.
				Publish_progress(66);
			}
			else
			{
				Publish_ftp(UploadId, "195.201.149.169");
				Publish_progress(66);
			}
		}

		void Publish_progress(double value)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
			{
				UploadProgressBar.Value = value;
			});
		}

		void Publish_ftp(Guid prefix, string hostname)
		{
			FTP ftp = new FTP(hostname, UpdatePortalClient.FtpUserName, UpdatePortalClient.FtpPassword);
			ftp.ChangeDir("incoming_patch");
			ftp.OpenUpload(PatchFilePath, prefix + ".zip");
			while (ftp.DoUpload() > 0) ;
		}
	}
}
