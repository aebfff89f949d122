/*
 * A WPF control that lists report definitions and, for the selected one, asks the server to run it
 * by queuing a RunReport command. It then polls every five seconds until the status is Ready. A
 * ready report is downloaded as a zip, unless a cached copy is current, and extracted next to the
 * zip. The extracted XML is loaded into a DataSet and shown in a virtual-mode WinForms grid, where
 * a group row can be opened to show its filtered detail rows. FinishReportProgress must set
 * _lastReportXml and _dataSet before FillGrid runs, and SetupWebLinks must run after FillGrid
 * because FillGrid clears the link list that SetupWebLinks fills. Events from downloads are
 * ignored unless their sender is the current _webRetriever.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Threading;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Xml;

using GlobalCommon;
using ICSharpCode.SharpZipLib.Zip;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using ObviRix.Reports;
using DalviLin.WCF.PortalService;

using CommandType=DalviLin.WCF.PortalService.CommandType;
using MessageBox=System.Windows.Forms.MessageBox;
using ReportXml=Allador.Util.ReportXml;
using Timer=System.Threading.Timer;

namespace ObviRix.Drarovik
{
	public partial class CustomReportsCtl:System.Windows.Controls.UserControl,IVisibilityTransition
	{
		/// <summary>
		/// Parsed from the command's "c" parameter by Enum.Parse, which accepts a member name or
		/// its number; the order fixes the numbers at 0 to 3.
		/// </summary>
		private enum ReportStatus
		{
			Unknown=0,
			InQueue,
			Building,
			Ready,
		}

		/// <summary>
		/// Hosted in the WPF element myDataGridView; in virtual mode it holds no data and asks
		/// CellValueNeeded for each cell, which reads _dataSource.
		/// </summary>
		private readonly DataGridView _dgv;
		/// <summary>
		/// Runs on a thread-pool thread; MakeVisible restarts it at once and MakeInvisible stops
		/// it.
		/// </summary>
		private readonly Timer _refreshTimer;
		/// <summary>
		/// Grid column indexes drawn and handled as links; cleared by FillGrid and filled again by
		/// SetupWebLinks.
		/// </summary>
		private readonly List<int> _webLinkColumns=new List<int>();

		/// <summary>
		/// True while the grid shows the detail table; selection changes, edits, reloads and the
		/// back link reset it.
		/// </summary>
		private bool _isDrillDownLevel;
		/// <summary>
		/// Value from the first column of the clicked group row, formatted into the detail table's
		/// row filter.
		/// </summary>
		private object _selectedGroupId;
		/// <summary>
		/// ID to select when the list is rebuilt, so a newly created or copied report is selected
		/// once it appears.
		/// </summary>
		private Guid _lastSelectedReportId=Guid.Empty;
		/// <summary>
		/// Null when no download is running; nulling or replacing it makes later events from an
		/// older download fail the sender check.
		/// </summary>
		private WebRetriever _webRetriever;
		private ReportXml _lastReportXml;
		private DataSet _dataSet;
		private DataView _dataSource;
		/// <summary>
		/// Built on first use from Product.Products and never refreshed afterwards.
		/// </summary>
		private Hashtable _products;

		public CustomReportsCtl()
		{
			InitializeComponent();

			_dvReportsList.Visibility=Visibility.Collapsed;
			_gProgress.Visibility=Visibility.Collapsed;


			#region '-- Init data grid

			DataGridView grid=new DataGridView();
				grid.Font=new Font(FontFamily.Source,9);
				// The grid stores no values: FillGrid sets RowCount and each cell's text is
				// produced on demand.
				grid.VirtualMode=true;
				grid.ReadOnly=true;
				grid.AllowUserToOrderColumns=true;
				grid.AutoGenerateColumns=false;
				grid.AllowUserToAddRows=false;
				grid.AllowUserToDeleteRows=false;
			_dgv=grid;

			_dgv.CellValueNeeded+=dataGridView_CellValueNeeded;
			_dgv.CellPainting+=dataGridView_CellPainting;
			_dgv.CellClick+=dataGridView_CellClick;
			myDataGridView.Child=_dgv;

			#endregion

			// First tick after five seconds, then every five seconds.
			_refreshTimer=new Timer(TimerCallback,null,TimeSpan.FromSeconds(5),TimeSpan.FromSeconds(5));
		}


		private void dataGridView_CellClick(object sender,DataGridViewCellEventArgs e)
		{
			// Header click toggles sorting: if Sort is exactly the column name it becomes "Name
			// DESC", otherwise plain "Name". For example, clicks on Amount give "Amount", then
			// "Amount DESC", then "Amount" again.
			if(e.RowIndex==-1 && e.ColumnIndex>-1)
			{
				// Sorting
				_dataSource.Sort=_dataSource.Sort==_dataSource.Table.Columns[e.ColumnIndex].ColumnName?_dataSource.Table.Columns[e.ColumnIndex].ColumnName+" DESC":_dataSource.Table.Columns[e.ColumnIndex].ColumnName;

				// The virtual grid has no way to see that the view was reordered, so it must
				// repaint to ask for the values again.
				_dgv.Refresh();
			}
			else if(e.RowIndex>-1 && e.ColumnIndex==0 && DrillDownEnabled)
			{
				// Drill-down
				_selectedGroupId=_dataSource[e.RowIndex][0];
				// The detail table is filtered by _selectedGroupId; SetupWebLinks must follow
				// FillGrid because FillGrid empties the link list.
				_isDrillDownLevel=true;

				FillGrid();
				SetupWebLinks();
			}
			else if(_webLinkColumns.Contains(e.ColumnIndex))
				// Handle Hyperlink click
				LoadUrl(_dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString());
		}

		private static void LoadUrl(string url)
		{
			if(url.StartsWith("http://",true,null) || url.StartsWith("https://",true,null))
			{
				// It's a link to an online report
				url=url.Replace("&amp;","&");

				// Only the text after the first '&' is shown in the prompt.
				if(url.Contains("&"))
				{
					// Warn about parameters for now
					if(MessageBox.Show("By clicking OK, the URL of this report and its associated parameters as shown below will be loaded into your web browser.\n\n"+url.Substring(url.IndexOf("&")+1)+"\n\nIf you want to show just the URL, press Cancel.","Launch Online Report",MessageBoxButtons.OKCancel,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button2)==DialogResult.OK)
					{
						// Do nothing, we just wanted to show a message
					}
					else
						return;
				}
				else if(!url.StartsWith("https://",true,null))
				{
					if(MessageBox.Show("The URL of this report has the format \"http://www.example.com\", where \"www.example.com\" is the value shown below.  The Web site of the company or organization that creates this report can be accessed by typing this URL in your browser.\n\n"+url+"\n\nIf you want to visit that Web site, click OK.","Launch Online Report",MessageBoxButtons.OKCancel,MessageBoxIcon.None,MessageBoxDefaultButton.Button1)==DialogResult.OK)
					{
						// Do nothing, we just wanted to show a message
					}
					else
						return;
				}
			}
			else if(url.Contains("&"))
			{
				// Like it or not the ampersand is used as a parameter separator -- perhaps overkill
				// but it doesn't take much extra effort
				url="http://"+url;
			}
			else
			{
				// Excel file/human-readable name -- show a message box to make sure we're not HURTing
				// anyone
				if(MessageBox.Show("Selecting OK will start the program associated with the name below.  This name is most likely the name of an Excel file stored on your computer or your company's network.  If you do not know what following name would perform, please select No.\n\n"+url,"Launch File",MessageBoxButtons.OKCancel,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button2)==DialogResult.OK)
				{
					// Do nothing, we just wanted to show a message
				}
				else
					return;
			}

			try
			{
				// Process.Start hands the string to the shell, which opens it with its associated
				// program; any failure ends in the generic error box.
				System.Diagnostics.Process.Start(url);
			}
			catch
			{
				MessageBox.Show("Error loading URL.","Error");
			}
		}


		#region '-- UI Animations

		private void TimerCallback(object state)
		{
			// ReportRefresh reads and changes WPF controls, so it is queued to the dispatcher
			// instead of running on the timer's thread.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal,new ThreadStart(ReportRefresh));
		}

		private void ReportDefinitions_RequestItemsCompleted(object sender,System.EventArgs e)
		{
			// The list is rebuilt on the dispatcher thread because it touches controls.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal,new ThreadStart(delegate { RefreshReportList(); }));
		}

		public void MakeVisible()
		{
			((Storyboard)Resources["toVisibleVisual"]).Begin(this);
			// The subscription comes before Refresh so that this refresh's completion also
			// rebuilds the list.
			ReportDefinition.ReportDefinitions.RequestItemsCompleted+=ReportDefinitions_RequestItemsCompleted;
			ReportDefinition.ReportDefinitions.Refresh();
			// A due time of zero polls at once instead of waiting five seconds.
			_refreshTimer.Change(TimeSpan.Zero,TimeSpan.FromSeconds(5));
		}

		public void MakeInvisible()
		{
			((Storyboard)Resources["toInvisibleVisual"]).Begin(this);
			ReportDefinition.ReportDefinitions.RequestItemsCompleted-=ReportDefinitions_RequestItemsCompleted;
			// -1 for both due time and period disables the timer until MakeVisible changes it
			// again.
			_refreshTimer.Change(-1,-1);
		}

		#endregion

		#region '-- Report List and Report Handling

		private void btnNew_Click(object sender,RoutedEventArgs e)
		{
			CustomReportPropsWnd wnd=new CustomReportPropsWnd();

			bool? result=wnd.ShowDialog();
			if(result.HasValue && result.Value)
			{
				// Stored before Refresh so the rebuilt list selects the new report.
				_lastSelectedReportId=wnd.ReportId;
				ReportDefinition.ReportDefinitions.Refresh();
			}
		}

		/// <summary>
		/// Rebuilds the list from all definitions and, when "my reports only" is checked, keeps
		/// only those owned by the current user; a null IsChecked counts as unchecked. Selecting
		/// the remembered report raises SelectionChanged, which resets drill-down and requests the
		/// report.
		/// </summary>
		private void RefreshReportList()
		{
			if(listReports==null) return;

			listReports.Items.Clear();
			foreach(ReportDefinition report in ReportDefinition.ReportDefinitions)
			{
				if(radioUserReportsOnly.IsChecked.HasValue && radioUserReportsOnly.IsChecked.Value && report.OwnerGuid!=User.Current.ID)
					continue;

				listReports.Items.Add(report);

				if(report.ID==_lastSelectedReportId)
					listReports.SelectedItem=report;
			}
		}

		private void listReports_SelectionChanged(object sender,SelectionChangedEventArgs e)
		{
			_isDrillDownLevel=false;
			ReportListSelectionChanged();
		}

		private void UpdateListSelectionUI()
		{
			// The details panel shows only when a report is selected.
			_dvReportsList.Visibility=(listReports.SelectedItem!=null?Visibility.Visible:Visibility.Collapsed);

			if(listReports.SelectedItem!=null)
			{
				// The owner gets Edit and Delete; anyone else gets Copy, since the others are not
				// theirs to change.
				if(((ReportDefinition)listReports.SelectedItem).Owner==User.Current)
				{
					// This is my report
					btnEdit.Visibility=Visibility.Visible;
					btnDelete.Visibility=Visibility.Visible;
					btnCopy.Visibility=Visibility.Collapsed;
				}
				else
				{
					// This is someone else's report
					btnEdit.Visibility=Visibility.Collapsed;
					btnDelete.Visibility=Visibility.Collapsed;
					btnCopy.Visibility=Visibility.Visible;
				}
			}

			// Navigation stays hidden until FillGrid shows data again; hidden navigation also lets
			// ReportRefresh poll again.
			spNavigation.Visibility=Visibility.Collapsed;
			linkReload.Visibility=Visibility.Collapsed;
			linkExcel.Visibility=Visibility.Collapsed;
			linkPrint.Visibility=Visibility.Collapsed;
		}

		private void ReportListSelectionChanged()
		{
			UpdateListSelectionUI();

			if(listReports.SelectedItem!=null)
			{
				// Remembered so the report stays selected after the list is rebuilt.
				_lastSelectedReportId=((ReportDefinition)listReports.SelectedItem).ID;
				ReportRefresh();
			}
		}

		private void ReportRefresh()
		{
			// Polling stops while a report is displayed (navigation visible) or a download is
			// running, so the five-second timer does nothing then.
			if(spNavigation.Visibility==Visibility.Collapsed && (_webRetriever==null || _webRetriever.Done))
			{
				// Request the report XML
				ReportDefinition report=(ReportDefinition)listReports.SelectedItem;
				if(report!=null)
				{
					// Leaves the panel alone when it already shows "Building report..." at zero,
					// so each poll does not flash "Requesting report..." over it.
					if(_gProgress.Visibility==Visibility.Collapsed || (string)lblStatus.Content!="Building report..." || pbProgress.Value!=0)
						SetProgress("Requesting report...",0);

					Command cmdReportRun=new Command();
						cmdReportRun.CommandType=CommandType.RunReport;
						cmdReportRun.Priority=CommandPriority.Normal;

						// The report's ID travels in parameter "b"; the queue calls
						// Wrap_RunCustomReport with the reply.
						cmdReportRun.SetParamByName("b",report.ID.ToString());
					DataClientQueue.Add(cmdReportRun,Wrap_RunCustomReport);
				}
			}
		}

		private void Wrap_RunCustomReport(Command cmd)
		{
			// Only replies with status InProgress are acted on, and they are moved to the
			// dispatcher because they update controls.
			if(cmd.Status==CommandStatus.InProgress)
				Dispatcher.BeginInvoke(DispatcherPriority.Normal,new ThreadStart(delegate { RunCustomReport(cmd); }));
		}

		private void RunCustomReport(Command cmd)
		{
			string reportStatus=cmd.GetParamByName("c");

			// A "c" value that is neither a member name nor a number makes Enum.Parse throw.
			switch((ReportStatus)Enum.Parse(typeof(ReportStatus),reportStatus))
			{
				case ReportStatus.Unknown:
					// Might not even get here
					SetProgress(null,0);
	
					break;
				case ReportStatus.InQueue:
					SetProgress("In queue...",0);
					break;
				case ReportStatus.Building:
					SetProgress("Building report...",0);
					break;
				case ReportStatus.Ready:
					// Wow!  It must have completed REAL fast!
					Guid id=new Guid(cmd.GetParamByName("b"));

					// A download for this same report is already under way, so a second ready
					// reply is ignored.
					if(_webRetriever!=null && (Guid)_webRetriever.Tag==id) return;

					DateTime lastUpdate=TimeStamp.Decode(cmd.GetParamByName("d"));
					// Files are named by report ID, for example ReportDataPath\{id}.zip with the
					// data in {id}.xml beside it.
					string localPath=Path.Combine(Paths.ReportDataPath,id+".zip");
					string localXmlPath=Path.ChangeExtension(localPath,"xml");

					// Creates the folder if needed; an existing folder is left as it is.
					Directory.CreateDirectory(Path.GetDirectoryName(localPath));

					// Downloads when there is no zip yet or the zip is older than the server's
					// timestamp in "d"; otherwise the already extracted XML is used.
					if(!File.Exists(localPath) || FileMetadata.GetLastWriteTime(localPath)<lastUpdate)
					{
						// Not cached locally
						SetProgress("Retrieving report data...",0);

						// Start download
						string url=cmd.GetParamByName("e");

						_webRetriever=new WebRetriever(null,new Uri(url),localPath);
							_webRetriever.SkipMetaData=true;
							_webRetriever.UnzipTarget=false;
							_webRetriever.Tag=id;
						// The lambda captures the report ID and both paths, so the handler knows
						// which report and files the progress belongs to.
						_webRetriever.DownloadProgress+=new WebRetriever.DownloadProgressEvent((sender,e)=>_webRetriever_DownloadProgress(sender,e,id,localPath,localXmlPath));
						_webRetriever.DownloadError+=new WebRetriever.DownloadErrorEvent(_webRetriever_DownloadError);

						_webRetriever.BeginDownload();
					}
					else
						FinishReportProgress(localXmlPath);

					break;
			}
		}

		private void _webRetriever_DownloadError(object sender, WebRetriever.DownloadErrorArgs e)
		{
			// Only the current download counts; clearing it lets the next timer tick request the
			// report again.
			if(sender==_webRetriever)
			{
				Logger.Log(e.Exception.ToString());
				_webRetriever=null;
			}
		}

		private void _webRetriever_DownloadProgress(object sender,WebRetriever.DownloadProgressArgs e,Guid id,string localPath,string localXmlPath)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal,new ThreadStart(delegate
			{
				// Progress events arrive through the dispatcher, so a download that was replaced
				// meanwhile fails this check and is ignored.
				if(sender==_webRetriever)
				{
					// Equal counts mean finished; this includes a report of zero bytes with zero
					// retrieved.
					if(e.BytesRetrieved==e.TotalBytes)
					{
						// Done
						SetProgress("Extracting report...",0);

						FastZip zip=new FastZip();

						// Extracts into the report data folder, where FinishReportProgress expects
						// {id}.xml.
						zip.ExtractZip(localPath,Paths.ReportDataPath,"");

						// The user may have picked another report during the download; then the
						// normal selection flow runs for the current selection.
						if(listReports.SelectedItem!=null && ((ReportDefinition)listReports.SelectedItem).ID==id)
							FinishReportProgress(localXmlPath);
						else
							ReportListSelectionChanged(); // The report was probably deselected

						// We have to null the WebRetriever before we exit scope so we can ignore
						// deferred events the next time around as they'll seem unrelated
						_webRetriever=null;
					}
					else
					{
						// In progress
						SetProgress("Retrieving report data...",e.TotalBytes==0?0:Convert.ToInt32((Convert.ToDouble(e.BytesRetrieved)/Convert.ToDouble(e.TotalBytes)*100)));
					}
				}
			}));
		}

		// Should only be called on the UI
		private void FinishReportProgress(string localXmlPath)
		{
			// A null caption hides the progress panel.
			SetProgress(null,0);

			ReportDefinition rd=(ReportDefinition)listReports.SelectedItem;
			// The definition's own XML supplies the grouping used by the chart link and
			// DrillDownEnabled.
			_lastReportXml=new ReportXml(rd.ReportXml);

			_dataSet=new DataSet();
			XmlReaderSettings settings=new XmlReaderSettings();
				// DTDs are refused and no resolver is set, so reading the data file fetches no
				// outside resources.
				settings.DtdProcessing=DtdProcessing.Prohibit;
				settings.XmlResolver=null;
			using(XmlReader reader=XmlReader.Create(localXmlPath,settings))
			{
				_dataSet.ReadXml(reader);
			}

			FillGrid();
			SetupWebLinks();
		}

		/// <summary>
		/// Table 0 holds the top-level rows. Table 1 holds the detail rows and is used only at
		/// drill-down level when it exists. The detail filter comes from a format string in table
		/// 0's properties with {0} replaced by the group value; for example "GroupId='{0}'" with
		/// group 7 becomes "GroupId='7'".
		/// </summary>
		private void FillGrid()
		{
			spNavigation.Visibility=Visibility.Collapsed;
			linkReload.Visibility=Visibility.Collapsed;
			linkExcel.Visibility=Visibility.Collapsed;
			linkPrint.Visibility=Visibility.Collapsed;

			if(_isDrillDownLevel && _dataSet.Tables.Count>1)
			{
				// Detail rows of the selected group
				_dataSource=_dataSet.Tables[1].DefaultView;
				if(_dataSet.Tables[0].ExtendedProperties["DataModel_GroupByHierarchy"]!=null)
					_dataSource.RowFilter=string.Format((string)_dataSet.Tables[0].ExtendedProperties["DataModel_GroupByHierarchy"],_selectedGroupId);

				linkBackLink.Visibility=Visibility.Visible;
				linkChart.Visibility=Visibility.Collapsed;
			}
			else
			{
				_dataSource=_dataSet.Tables[0].DefaultView;

				linkBackLink.Visibility=Visibility.Collapsed;
				// Charts are offered only at the top level of a report that defines grouping.
				linkChart.Visibility=_lastReportXml.Grouping.Length>0?Visibility.Visible:Visibility.Collapsed;
			}

			// Sending mail needs a Guid first column and the table property set to true; a missing
			// property counts as "False".
			if(_dataSource.Table.Columns[0].DataType==typeof(Guid))
				linkSendMail.Visibility=Convert.ToBoolean(_dataSource.Table.ExtendedProperties["DataModel_AllowSendMessage"] ?? "False")?Visibility.Visible:Visibility.Collapsed;
			else
				linkSendMail.Visibility=Visibility.Collapsed;

			_webLinkColumns.Clear();
			_dgv.Columns.Clear();

			// An empty view leaves the grid without columns or rows, yet the navigation below is
			// still shown.
			if(_dataSource!=null && _dataSource.Count>0)
			{
				foreach(DataColumn column in _dataSource.Table.Columns)
				{
					string header=string.IsNullOrEmpty(column.Caption)?column.ColumnName:column.Caption;
					// Grid columns are added in table order, so a grid column index equals the
					// DataTable column index that GetDataGridValue uses.
					int index=_dgv.Columns.Add(column.ColumnName,header);
					_dgv.Columns[index].FillWeight=1;
					_dgv.Columns[index].Width=100;

					// Hide hidden columns
					if(column.DataType==typeof(Guid))
						_dgv.Columns[index].Visible=false;
				}

				_dgv.ColumnHeadersHeight=75;
				_dgv.RowCount=_dataSource.Count;
			}

			spNavigation.Visibility=Visibility.Visible;
			linkReload.Visibility=Visibility.Visible;
			linkExcel.Visibility=Visibility.Visible;
			linkPrint.Visibility=Visibility.Visible;
		}

		/// <summary>
		/// Reads a comma-separated list of column names from the table's properties, skipping empty
		/// entries, and matches them case-insensitively against header text, which is the caption
		/// when one is set. For example "Url,Site" marks a header "URL". It only adds indexes, so
		/// FillGrid must clear the list first.
		/// </summary>
		private void SetupWebLinks()
		{
			string[] linkColumns;
			if(_dataSource.Table.ExtendedProperties["DataModel_WebLinkColumns"]!=null)
				linkColumns=_dataSource.Table.ExtendedProperties["DataModel_WebLinkColumns"].ToString().Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
			else
				linkColumns=new string[0];

			foreach(DataGridViewColumn column in _dgv.Columns)
			{
				foreach(string linkColumn in linkColumns)
					if(string.Compare(linkColumn,column.HeaderText,true)==0)
						_webLinkColumns.Add(column.Index);
			}
		}

		private void SetProgress(string caption, int progress)
		{
			pbProgress.Value=progress;
			lblStatus.Content=caption;

			// A null or empty caption hides the panel; any text shows it.
			_gProgress.Visibility=string.IsNullOrEmpty(caption)?Visibility.Collapsed:Visibility.Visible;
			if(_gProgress.Visibility==Visibility.Visible)
			{
				// Hide the report navigation while progress is shown
				spNavigation.Visibility=Visibility.Collapsed;
				linkReload.Visibility=Visibility.Collapsed;
				linkExcel.Visibility=Visibility.Collapsed;
				linkPrint.Visibility=Visibility.Collapsed;
			}
		}

		#endregion

		#region '-- Actions

		private void linkEdit_Click(object sender,RoutedEventArgs e)
		{
			if(listReports.SelectedItem!=null)
			{
				CustomReportPropsWnd wnd=new CustomReportPropsWnd((ReportDefinition)listReports.SelectedItem);

				bool? result=wnd.ShowDialog();
				if(result.HasValue && result.Value)
				{
					ReportDefinition.ReportDefinitions.Refresh();
					_isDrillDownLevel=false;
					ReportListSelectionChanged();
				}
			}
		}

		private void linkDelete_Click(object sender,RoutedEventArgs e)
		{
			if(listReports.SelectedItem!=null)
			{
				ReportDefinition rd=(ReportDefinition)listReports.SelectedItem;
				if(System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to delete '{0}'?  This operation cannot be undone.",rd.ReportName),"Delete",System.Windows.Forms.MessageBoxButtons.YesNo,System.Windows.Forms.MessageBoxIcon.Question)==DialogResult.Yes)
				{
					// The definition is marked deleted and saved locally, and the change is queued
					// as a critical, maximum-priority SetObject for the server.
					rd.Deleted=true;
					rd.Save();

					Command cmdUpdateReport=new Command();
						cmdUpdateReport.CommandType=CommandType.SetObject;
						cmdUpdateReport.Critical=true;
						cmdUpdateReport.Priority=CommandPriority.Maximum;
					cmdUpdateReport.AddObject(rd.ToPortalObject("Name","ReportXml","OwnerGuid","Deleted"));
					DataClientQueue.Add(cmdUpdateReport);

					_isDrillDownLevel=false;
					UpdateListSelectionUI();
					ReportDefinition.ReportDefinitions.Refresh();
				}
			}
		}

		/// <summary>
		/// Queues the selected definition again as a SetObject, hides navigation so polling can
		/// resume, and after a three-second wait on a pool thread selects the report again on the
		/// dispatcher.
		/// </summary>
		private void linkReload_Click(object sender,EventArgs e)
		{
			if(listReports.SelectedItem!=null)
			{
				Command cmdUpdateReport=new Command();
					cmdUpdateReport.CommandType=CommandType.SetObject;
					cmdUpdateReport.Critical=true;
					cmdUpdateReport.Priority=CommandPriority.Maximum;
				cmdUpdateReport.AddObject(PortalObjectConverter.ToPortalObject(listReports.SelectedItem,"Name","ReportXml","OwnerGuid"));
				DataClientQueue.Add(cmdUpdateReport);

				UpdateListSelectionUI();

				ThreadStart reselect=new ThreadStart(DelayedReselect);
				// The delegate's BeginInvoke runs DelayedReselect on a thread-pool thread, so the
				// UI is not blocked by its Sleep.
				reselect.BeginInvoke(new AsyncCallback(EndDelayedReselect),reselect);
			}
		}

		private void DelayedReselect()
		{
			Thread.Sleep(TimeSpan.FromSeconds(3));
			Dispatcher.BeginInvoke(DispatcherPriority.Normal,new ThreadStart(ReselectReport));
		}

		private static void EndDelayedReselect(IAsyncResult result)
		{
			// EndInvoke completes the asynchronous call; any exception from it is discarded.
			try
			{
				((ThreadStart)result.AsyncState).EndInvoke(result);
			}
			catch
			{
			}
		}

		private void ReselectReport()
		{
			_isDrillDownLevel=false;
			ReportListSelectionChanged();
		}

		#endregion

		#region '-- Report Representation

		private void btnBackLink_Click(object sender,EventArgs e)
		{
			// Returns to table 0; SetupWebLinks follows because FillGrid clears the link columns.
			_isDrillDownLevel=false;
			FillGrid();
			SetupWebLinks();
		}

		private void btnChart_Click(object sender,EventArgs e)
		{
			if(_dataSource!=null)
			{
				// Find Caption Colum
				DataColumn caption=_dataSource.Table.Columns[0];

				// The first column's caption, or its name, titles the chart, and GetDataGridValue
				// converts the cells to text.
				ChartWnd wnd=new ChartWnd(
					string.IsNullOrEmpty(caption.Caption)?caption.ColumnName:caption.Caption,
					_dataSource,new CellValueConverter(GetDataGridValue));
				wnd.ShowDialog();
			}
		}

		private void btnCopy_Click(object sender,RoutedEventArgs e)
		{
			if(listReports.SelectedItem!=null)
			{
				ReportDefinition rd=(ReportDefinition)listReports.SelectedItem;

				// The copy keeps the XML but belongs to the current user; it is saved and queued
				// as a SetObject, and its ID is remembered so it is selected after the refresh.
				ReportDefinition rdNew=new ReportDefinition();
					rdNew.ReportXml=rd.ReportXml;
					rdNew.ReportName="Copy of "+rd.ReportName;
					rdNew.OwnerGuid=User.Current.ID;
				rdNew.Save();
				
				Command cmdCreateReport=new Command();
					cmdCreateReport.CommandType=CommandType.SetObject;
					cmdCreateReport.Critical=true;
					cmdCreateReport.Priority=CommandPriority.Maximum;
				cmdCreateReport.AddObject(rdNew.ToPortalObject("Name","ReportXml","OwnerGuid","Deleted"));
				DataClientQueue.Add(cmdCreateReport);

				_lastSelectedReportId=rdNew.ID;
				ReportDefinition.ReportDefinitions.Refresh();
			}
		}

		private void openExcelToolStripMenuItem_Click(object sender,EventArgs e)
		{
			popSend.PlacementTarget=linkSendMail;
			popSend.IsOpen=true;
		}

		private void OpenExcelByCustomer(object sender,RoutedEventArgs e)
		{
			// Passes every user in the current view.
			SendMessage wnd=new SendMessage(BuildUserList(true));
			wnd.ShowDialog();
		}

		private void OpenExcelBySelection(object sender,RoutedEventArgs e)
		{
			// Passes only the users in rows that have a selected cell.
			SendMessage wnd=new SendMessage(BuildUserList(false));
			wnd.ShowDialog();
		}

		private void linkDisplayOptions_Click(object sender, RoutedEventArgs e)
		{
			RefreshReportList();
		}

		private void btnExcel_Click(object sender,EventArgs e)
		{
			// Exit if no data
			if(_dataSource!=null && _dataSource.Table.Columns.Count>0 && _dataSource.Count>0)
			{
				using(SaveFileDialog sfd=new SaveFileDialog())
				{
					sfd.InitialDirectory=System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
					sfd.Filter="Report Data (*.txt)|*.txt|All Files (*.*)|*.*";
					sfd.FilterIndex=0;
					sfd.Title="Save Report File";
					if(sfd.ShowDialog()==DialogResult.OK)
					{
						StringBuilder sb=new StringBuilder();

						// Headers
						for(int i=0;i<_dataSource.Table.Columns.Count;i++)
						{
							DataColumn dc=_dataSource.Table.Columns[i];

							// Hide hidden columns
							if(dc.DataType==typeof(Guid)) continue;

							string header=string.IsNullOrEmpty(dc.Caption)?dc.ColumnName:dc.Caption;
							// Quotes are doubled and each value is wrapped in quotes; for example
							// He said "hi" is written as "He said ""hi""".
							if(header.Length>0) header=header.Replace("\"","\"\"");
							header="\""+header+"\"";
							// The comma is added by comparing with the last column index of the
							// table, not the last column written.
							if(i<_dataSource.Table.Columns.Count-1) header+=",";
							sb.Append(header);
						}

						sb.AppendLine();

						for(int r=0;r<_dataSource.Count;r++)
						{
							for(int c=0;c<_dataSource.Table.Columns.Count;c++)
							{
								// Hide hidden columns
								if(_dataSource.Table.Columns[c].DataType==typeof(Guid)) continue;

								// Uses the same text as the grid, so product IDs become titles and
								// dates use the short format.
								string cell=GetDataGridValue(_dataSource,r,c);
								if(cell.Length>0) cell=cell.Replace("\"","\"\"");
								cell="\""+cell+"\"";
								if(c<_dataSource.Table.Columns.Count-1) cell+=",";
								sb.Append(cell);
							}

							sb.AppendLine();
						}

						using(StreamWriter sw=new StreamWriter(sfd.FileName))
						{
							sw.Write(sb.ToString());
						}
					}
				}
			}
		}

		private void linkPrint_Click(object sender,EventArgs e)
		{
			// Prints the rows shown, as the report browser prints its grid
			if(_dataSource!=null && _dataSource.Count>0)
				new GridPrintReport().Print(new DataViewReportAdapter(_dataSource,GetDataGridValue),((ReportDefinition)listReports.SelectedItem).ReportName,"report");
		}

		/// <summary>
		/// Requires UserId, FirstName, LastName and Login columns; missing names become "(empty)".
		/// The table is keyed by user ID, so several selected cells in one row, or repeated rows,
		/// give one user. Returns null when no user was found.
		/// </summary>
		private User[] BuildUserList(bool allPeople)
		{
			Hashtable h=new Hashtable();

			if(allPeople)
			{
				// Add every user in current report's data view
				foreach(DataRowView dv in _dataSource)
				{
					Guid userId=(Guid)dv["UserId"];

					User user=new User(userId);
					user.FirstName=dv["FirstName"] as string ?? "(empty)";
					user.LastName=dv["LastName"] as string ?? "(empty)";
					user.Login=dv["Login"] as string ?? "(empty)";

					h[userId]=user;
				}
			}
			else
			{
				// Iterate over selected cells
				for(int i=0;i<_dgv.SelectedCells.Count;i++)
				{
					// Selected cell row indexes map straight to view rows because the virtual grid
					// shows the view in order.
					DataRowView row=_dataSource[_dgv.SelectedCells[i].RowIndex];

					Guid userId=(Guid)row["UserId"];

					User user=new User(userId);
					user.FirstName=row["FirstName"] as string ?? "(empty)";
					user.LastName=row["LastName"] as string ?? "(empty)";
					user.Login=row["Login"] as string ?? "(empty)";

					h[userId]=user;
				}
			}

			if(h.Count>0)
			{
				User[] users=new User[h.Keys.Count];
				h.Values.CopyTo(users,0);
				return users;
			}
			else
				return null;
		}

		#endregion

		#region '-- Grid Methods

		private Product GetProductPair(int productId)
		{
			if(_products==null)
			{
				_products=new Hashtable();
				foreach(Product p in Product.Products)
					_products[p.ID]=p;
			}

			// An ID with no product gives null.
			return (Product)_products[productId];
		}

		/// <summary>
		/// Turns a view cell into display text. Indexes out of range, a null view and DB nulls give
		/// an empty string. A column named productid in any letter case shows the product title, or
		/// "&lt;Unknown Product: n&gt;" when the ID has no product. DateTime values use the short
		/// date format of the current culture, and any exception also gives an empty string.
		/// </summary>
		private string GetDataGridValue(DataView data,int row,int column)
		{
			string value="";

			try
			{
				if(data!=null && data.Table.Columns.Count>column && data.Count>row && !data[row].Row.IsNull(column))
				{
					switch(data.Table.Columns[column].ColumnName.ToLower())
					{
						case "productid":
							int productId=(int)data[row][column];
							Product product=GetProductPair(productId);
							value=product != null ? product.Title : "<Unknown Product: " + productId + ">";

							break;
						default:
							value=data.Table.Columns[column].DataType==typeof(DateTime)?((DateTime)data[row][column]).ToString("d"):data[row][column].ToString();

							break;
					}
				}
			}
			catch
			{
				value="";
			}

			return value;
		}

		private void dataGridView_CellValueNeeded(object sender,DataGridViewCellValueEventArgs e)
		{
			// Called for each visible cell because the grid is in virtual mode.
			e.Value=GetDataGridValue(_dataSource,e.RowIndex,e.ColumnIndex);
		}

		#endregion

		#region '-- Data Source Methods

		private bool DrillDownEnabled
		{
			// Drill-down needs the top level, a loaded report definition with grouping, a second
			// table, and the filter format on table 0.
			get { return (!_isDrillDownLevel && _lastReportXml!=null && _dataSet.Tables.Count>1 && _lastReportXml.Grouping.Length>0 && _dataSet.Tables[0].ExtendedProperties["DataModel_GroupByHierarchy"]!=null); }
		}

		/// <summary>
		/// Paints each cell completely, with background, borders, header text and cell text, and
		/// marks the event handled so the grid does not paint over it.
		/// </summary>
		private void dataGridView_CellPainting(object sender,DataGridViewCellPaintingEventArgs e)
		{
			try
			{
				Color color;
				// Selected cells get the highlight colour; other data cells after the first column
				// are white, and the first column and header row use the fixed grey.
				if((e.State & DataGridViewElementStates.Selected)==DataGridViewElementStates.Selected)
					color=Color.FromArgb(252,234,168);
				else
					color=e.ColumnIndex>0 && e.RowIndex>=0?Color.White:Color.FromArgb(240,240,240);

				using(Brush cell=new SolidBrush(color))
				{
					// One pixel less in width and height leaves room for the right and bottom
					// border lines drawn below.
					e.Graphics.FillRectangle(cell,new Rectangle(e.CellBounds.Left,e.CellBounds.Top,e.CellBounds.Width-1,e.CellBounds.Height-1));
				}

                // Only header cells get a top border; data cells get theirs from the bottom border
                // of the row above.
                if (e.RowIndex == -1)
                {
                    e.Graphics.DrawLine(Pens.Silver,e.CellBounds.Left,e.CellBounds.Top,
                                                    e.CellBounds.Right - 1,e.CellBounds.Top);
                }
                e.Graphics.DrawLine(Pens.Silver, e.CellBounds.Left,
													e.CellBounds.Bottom - 1,
													e.CellBounds.Right - 1,
													e.CellBounds.Bottom - 1);

                e.Graphics.DrawLine(Pens.Silver,e.CellBounds.Right - 1,
                                                e.CellBounds.Top,
                                                e.CellBounds.Right - 1,
                                                e.CellBounds.Bottom - 1);

                // Text is drawn only when there is data and the column index is inside the grid.
                if (_dataSource != null && _dataSource.Count > 0 && e.ColumnIndex > -1 && e.ColumnIndex < _dgv.Columns.Count)
				{
                    if (e.RowIndex == -1 && e.ColumnIndex > -1)
                    {
                        // Paint the header row value
                        Brush caption = Brushes.Black;

                        StringFormat format = StringFormat.GenericDefault;
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;
                        format.FormatFlags = 0;

                        e.Graphics.DrawString(_dgv.Columns[e.ColumnIndex].HeaderText,
												_dgv.Font,
												caption,
												new RectangleF(e.CellBounds.Left + 4, e.CellBounds.Top, e.CellBounds.Width - 8, e.CellBounds.Height - 4),
												format);
                    }
                    else if (e.RowIndex > -1)
                    {
                        // Calculate and init the brush for the text
                        Brush caption;
                        caption = Brushes.Black;

                        StringFormat format = StringFormat.GenericDefault;
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;
                        // NoWrap keeps each data cell's text on one line.
                        format.FormatFlags |= StringFormatFlags.NoWrap;

                        if (e.Value != null)
                        {
                            Font cellFont=_dgv.Font;
                            // The same columns that CellClick handles as links are drawn
                            // underlined and blue.
                            if ((e.ColumnIndex == 0 && DrillDownEnabled) || _webLinkColumns.Contains(e.ColumnIndex))
                            {
                                // Hyperlink
                                cellFont=new Font(cellFont,System.Drawing.FontStyle.Underline);
                                caption = Brushes.Blue;
                            }

                            string displayText = e.Value.ToString().Replace("|", "<br>");

                            // Empty text draws nothing, leaving only the background and borders.
                            if (displayText.Length > 0)
                                e.Graphics.DrawString(displayText,cellFont,caption,e.CellBounds,format);
                        }
                    }
				}

				e.Handled=true;
			}
			catch
			{
				// Let the grid paint itself
				e.Handled=true;
			}
		}

		#endregion


	}
}
