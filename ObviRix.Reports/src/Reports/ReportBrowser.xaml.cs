/*
 * Lets a user pick whose reports to view, choose a report, set its filters, build it on a
 * background thread and show the rows in a hosted Windows Forms grid running in virtual mode.
 * Control runs LoadAuthors, then LoadReportList, then (on list selection) LoadReports and
 * LoadReport, which packs the filter values into a BuildRequest and runs Report.Build
 * asynchronously; EndInvokeReport passes the result to SetReport only for the latest request. The
 * grid handlers read every value, text, tooltip and painted cell straight from
 * reportThread.Report.ReportData, and header clicks sort those rows in place. Static fields carry
 * the target user, report type and initial product from Display and InternalDisplay into the most
 * recently constructed instance. The current data can also be printed or exported to a file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media.Animation;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using DalviLin.Data;
using DalviLin.WCF;
using WinFormsHost = System.Windows.Forms.Integration.WindowsFormsHost;
using WinFormsDataGridView = System.Windows.Forms.DataGridView;
using WinFormsDataGridViewVirtualModeCellValueNeededEventArgs =
	System.Windows.Forms.DataGridViewCellValueEventArgs;
using WinFormsDataGridViewCellPaintingEventArgs = System.Windows.Forms.DataGridViewCellPaintingEventArgs;
using WinFormsDataGridViewCellMouseEventArgs = System.Windows.Forms.DataGridViewCellMouseEventArgs;
using WinFormsDataGridViewCellToolTipTextNeededEventArgs =
	System.Windows.Forms.DataGridViewCellToolTipTextNeededEventArgs;
using WinFormsDataGridViewCellFormattingEventArgs =
	System.Windows.Forms.DataGridViewCellFormattingEventArgs;
using WinFormsDataGridViewElementStates = System.Windows.Forms.DataGridViewElementStates;
using WinFormsColor = System.Drawing.Color;
using WinFormsApplication = System.Windows.Forms.Application;
using WinFormsClickEventHandler = System.EventHandler;
using WinFormsDataGridViewColumnHeaderMouseClickEventHandler =
	System.Windows.Forms.DataGridViewCellMouseEventHandler;
using WinFormsDataGridViewVirtualModeCellValueNeededEventHandler =
	System.Windows.Forms.DataGridViewCellValueEventHandler;
using WinFormsDataGridViewCellPaintingEventHandler =
	System.Windows.Forms.DataGridViewCellPaintingEventHandler;
using WinFormsDataGridViewCellToolTipTextNeededEventHandler =
	System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler;
using WinFormsDataGridViewCellFormattingEventHandler =
	System.Windows.Forms.DataGridViewCellFormattingEventHandler;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using WinFormsFontStyle = System.Drawing.FontStyle;
using WinFormsFont = System.Drawing.Font;
using WinFormsStringAlignment = System.Drawing.StringAlignment;
using WinFormsStringFormat = System.Drawing.StringFormat;
using WinFormsStringFormatFlags = System.Drawing.StringFormatFlags;
using WinFormsTextAlignment = System.Windows.Forms.DataGridViewContentAlignment;
using WinFormsVisibility = System.Windows.Forms.FormWindowState;
using WinFormsToolTip = System.Windows.Forms.ToolTip;
using WinFormsSaveFileDialog = System.Windows.Forms.SaveFileDialog;
using WinFormsDockStyle = System.Windows.Forms.DockStyle;
using WinFormsSolidBrush = System.Drawing.SolidBrush;
using WinFormsRectangle = System.Drawing.Rectangle;
using WinFormsRectangleF = System.Drawing.RectangleF;

namespace ObviRix.Reports
{
	public partial class ReportBrowser : UserControl, IAvailableOffline, IVisibilityTransition
	{
		/// <summary>
		/// -1 means no sort column; LoadReport resets it for each new build and SetReport reapplies
		/// it when it is set.
		/// </summary>
		private int SortColumn = -1;
		private bool SortAscending = true;
		/// <summary>
		/// In virtual mode the grid stores no cell data; each value comes from the handlers below
		/// reading reportThread.
		/// </summary>
		internal readonly WinFormsDataGridView ReportGrid;
		/// <summary>
		/// Keyed by the full filter spec string from Report.Filters, so a spec that appears again
		/// (also across reports) reuses the same filter control and its chosen value until
		/// InternalDisplay clears the cache.
		/// </summary>
		private readonly Hashtable FilterCache = new Hashtable();

		public ReportBrowser()
		{
			InitializeComponent();

			// Static Display/InternalDisplay act on this reference, so a later instance replaces
			// an earlier one.
			CurrentBrowser = this;

			ReportGrid = new WinFormsDataGridView();
			ReportGrid.Font = new Font(FontFamily.Source, 9.0f);
			// With VirtualMode, SetReport only sets RowCount and the grid raises CellValueNeeded
			// for each cell it needs.
			ReportGrid.VirtualMode = true;
			ReportGrid.ReadOnly = true;
			ReportGrid.AllowUserToOrderColumns = true;
			ReportGrid.AutoGenerateColumns = false;
			ReportGrid.AllowUserToAddRows = false;
			ReportGrid.AllowUserToDeleteRows = false;

			ReportGrid.CellValueNeeded +=
				CellValueNeeded;
			ReportGrid.CellPainting +=
				CellPainting;
			ReportGrid.ColumnHeaderMouseClick +=
				ColumnHeaderMouseClick;
			ReportGrid.CellToolTipTextNeeded +=
				ToolTipTextNeeded;
			ReportGrid.CellFormatting +=
				CellVisibiltyNotifier;

			ServerStatusBlock.DataContext = OrbisServer.Current;

			GridHost.Child = ReportGrid;
			// A null progress hides ResultsGrid, so the control starts with no progress display.
			ProgressChanged(null);
			// The printer count is read once here; installing a printer later does not show the
			// link.
			RefreshLink.Visibility =
				PrinterSettings.InstalledPrinters.Count > 0
					? Visibility.Visible
					: Visibility.Collapsed;
			// When the server becomes reachable again, Current_PropertyChanged reloads the report
			// so online-only reports can build.
			OrbisServer.Current.PropertyChanged += Current_PropertyChanged;
		}

		private void Current_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the change to accessible triggers a reload; BeginInvoke queues GridVisible on
			// this control's dispatcher so the reload runs on the UI thread.
			if (e.PropertyName == "OrbisServerIsAccessible")
				if (OrbisServer.Current.OrbisServerIsAccessible)
					Dispatcher.BeginInvoke(
						System.Windows.Threading.DispatcherPriority.Normal,
						new ThreadStart(GridVisible));
		}

		private void GridVisible()
		{
			// Reloads only when the control sits in a tree and is shown; ItemChanged clears
			// reportThread so LoadReport's same-filters check cannot skip the rebuild.
			if (Parent != null && IsVisible)
				ItemChanged();
		}

		private void ColumnHeaderMouseClick(object sender, WinFormsDataGridViewCellMouseEventArgs e)
		{
			if (reportThread != null && reportThread.Report.ReportData != null &&
				reportThread.Report.ReportData.Length > 0)
				if (e.ColumnIndex > -1 && e.ColumnIndex < ReportGrid.Columns.Count)
				{
					// Clicking the sorted column flips the direction; another column starts
					// ascending. Example: click column 2 gives ascending, click it again gives
					// descending, then column 3 gives ascending.
					if (e.ColumnIndex == SortColumn)
						SortAscending = !SortAscending;
					else
					{
						SortColumn = e.ColumnIndex;
						SortAscending = true;
					}
					// Rows are reordered in place, so the virtual grid, tooltips, formatting,
					// printing and export all see the new order through the same row indices;
					// Refresh repaints with it.
					Array.Sort(reportThread.Report.ReportData, new ColumnComparer(SortColumn, SortAscending));
					ReportGrid.Refresh();
				}
		}

		private void CellValueNeeded(object sender,
			WinFormsDataGridViewVirtualModeCellValueNeededEventArgs e)
		{
			// Any exception, such as a row index beyond ReportData, is swallowed and leaves the
			// cell without a value.
			try
			{
				if (reportThread != null && reportThread.Report.ReportData != null &&
					reportThread.Report.ReportData.Length > 0)
					if (e.ColumnIndex >= 0 && e.ColumnIndex < reportThread.Report.ReportData[e.RowIndex].Length)
						e.Value = reportThread.Report.ReportData[e.RowIndex][e.ColumnIndex];
			}
			catch
			{
			}
		}

		/// <summary>
		/// Compares two rows (object arrays) by one column; the direction is applied once at the
		/// end by negating the result.
		/// </summary>
		private class ColumnComparer : IComparer
		{
			private readonly int ColumnIndex;
			private readonly bool SortAscending;

			public ColumnComparer(int columnIndex, bool ascSort)
			{
				ColumnIndex = columnIndex;
				SortAscending = ascSort;
			}

			public int Compare(object x, object y)
			{
				int retValue;

				// Null rows sort before non-null rows in ascending order.
				if (x == null && y == null)
					retValue = 0;
				else if (x == null)
					retValue = -1;
				else if (y == null)
					retValue = 1;
				else if (ReferenceEquals(x, y))
					retValue = 0;
				else
				{
					var obj1= ((object[]) x)[ColumnIndex];
					var obj2 = ((object[]) y)[ColumnIndex];

					if (obj1 == null && obj2 == null)
						retValue = 0;
					else if (obj1 == null)
						retValue = -1;
					else if (obj2 == null)
						retValue = 1;
					else
					{
						// A cell holding an array compares by its first element; an empty array
						// compares as the int 0.
						if (obj1.GetType().IsArray)
						{
							obj1 = ((object[]) obj1).Length > 0 ? ((object[]) obj1)[0] : 0;
						}

						if (obj2.GetType().IsArray)
						{
							obj2 = ((object[]) obj2).Length > 0 ? ((object[]) obj2)[0] : 0;
						}

						if (obj1 != null && obj2 != null)
						{
							// Parsing the text lets numbers compare as numbers: "9" and "10"
							// become 9 and 10 so 9 sorts first, where string comparison would put
							// "10" first.
							obj1 = TransformCellType(obj1);
							obj2 = TransformCellType(obj2);

							// An int against a double is widened: 3 and 2.5 compare as 3.0 against
							// 2.5, giving a positive result.
							if (obj1 is int && obj2 is double)
								obj1 = (double) (int) obj1;
							else if (obj2 is int && obj1 is double)
								obj2 = (double) (int) obj2;

							// Equal types that are IComparable compare naturally; mixed types,
							// such as a DateTime against a plain string, fall back to comparing
							// their ToString texts.
							if (obj1.GetType() == obj2.GetType() && obj1 is IComparable)
								retValue = ((IComparable) obj1).CompareTo(obj2);
							else
								retValue = obj1.ToString().CompareTo(obj2.ToString());
						}
						else if (obj1 != null)
							retValue = 1;

						else if (obj2 != null)
							retValue = -1;
						else
						{
							// Reached when an unwrapped first element is null in both rows; the
							// rows' own first columns then decide.
							obj1 = ((object[]) x)[0];
							obj2 = ((object[]) y)[0];
							retValue = ((IComparable) obj1).CompareTo(obj2);
						}
					}
				}

				// Descending order negates the ascending result, so -1 becomes 1.
				if (!SortAscending)
					retValue *= -1;

				return retValue;
			}
			/// <summary>
			/// Tries int, then double, then DateTime, parsing with the current culture, and returns
			/// the value unchanged if none fits; "5" therefore becomes an int, not a double.
			/// </summary>
			private static object TransformCellType(object value)
			{
				int intValue;

				if (int.TryParse(value.ToString(), out intValue))
					return intValue;

				double doubleValue;

				if (double.TryParse(value.ToString(), out doubleValue))
					return doubleValue;

				DateTime dateTimeValue;

				if (DateTime.TryParse(value.ToString(), out dateTimeValue))
					return dateTimeValue;

				return value;

			}
		}

		/// <summary>
		/// Paints every cell itself and sets Handled so the grid's default painting is skipped,
		/// also when painting throws.
		/// </summary>
		private void CellPainting(object sender, WinFormsDataGridViewCellPaintingEventArgs e)
		{
			try
			{
				WinFormsColor backColor;

				// Selected cells get the selection colour; data cells from column 1 on are white,
				// while the header row, the row headers and column 0 get the gray background.
				if ((e.State & WinFormsDataGridViewElementStates.Selected) ==
					WinFormsDataGridViewElementStates.Selected)
					backColor = WinFormsColor.FromArgb(252, 234, 168);
				else if (e.ColumnIndex > 0 && e.RowIndex >= 0)
					backColor = WinFormsColor.White;
				else
					backColor = WinFormsColor.FromArgb(240, 240, 240);

				// The fill stops one pixel short on the right and bottom so the silver lines drawn
				// next stay visible.
				using (var backBrush = new WinFormsSolidBrush(backColor))
				{
					e.Graphics.FillRectangle(backBrush,
						new WinFormsRectangle
						(
							e.CellBounds.Left,
							e.CellBounds.Top,
							e.CellBounds.Width - 1,
							e.CellBounds.Height - 1));
				}

				// Header cells also get a top line; every cell gets bottom and right lines.
				if (e.RowIndex == -1)
					e.Graphics.DrawLine(Pens.Silver, e.CellBounds.Left, e.CellBounds.Top,
						e.CellBounds.Right - 1, e.CellBounds.Top);

				e.Graphics.DrawLine(Pens.Silver, e.CellBounds.Left, e.CellBounds.Bottom - 1,
					e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);

				e.Graphics.DrawLine(Pens.Silver, e.CellBounds.Right - 1, e.CellBounds.Top,
					e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);

				ReportColumn col;
				WinFormsStringFormat format;
				Brush textBrush;

				// Header text and cell text are drawn only while report data exists; otherwise
				// cells keep just background and lines.
				if (reportThread != null && reportThread.Report.ReportData != null &&
					reportThread.Report.ReportData.Length > 0 &&
					e.ColumnIndex > -1 && e.ColumnIndex < ReportGrid.Columns.Count)
				{
					// Report.Columns is indexed by grid column index; SetReport adds one grid
					// column per report column in the same order, which keeps these indices
					// aligned.
					col = reportThread.Report.Columns[e.ColumnIndex];

					if (e.RowIndex == -1 && e.ColumnIndex > -1)
					{
						// Moving the origin to the cell's bottom-left and rotating -90 degrees
						// makes the text run bottom to top, so the layout rectangle swaps width
						// and height; ResetTransform keeps later cells unrotated.
						if (col.VerticalHeader)
						{
							e.Graphics.TranslateTransform(e.CellBounds.Left - 2, e.CellBounds.Bottom - 2);
							e.Graphics.RotateTransform(-90);
							format = WinFormsStringFormat.GenericDefault;
							format.Alignment = WinFormsStringAlignment.Near;
							format.LineAlignment = WinFormsStringAlignment.Center;
							format.FormatFlags = WinFormsStringFormatFlags.LineLimit;

							e.Graphics.DrawString(ReportGrid.Columns[e.ColumnIndex].HeaderText, ReportGrid.Font,
								Brushes.Black, new RectangleF(0, 0, e.CellBounds.Height - 4, e.CellBounds.Width),
								format);

							e.Graphics.ResetTransform();
						}
						else
						{
							format = WinFormsStringFormat.GenericDefault;
							format.Alignment = col.HeaderAlignment;
							format.LineAlignment = WinFormsStringAlignment.Far;

							e.Graphics.DrawString(ReportGrid.Columns[e.ColumnIndex].HeaderText, ReportGrid.Font,
								Brushes.Black, new RectangleF(e.CellBounds.Left + 4, e.CellBounds.Top,
									e.CellBounds.Width - 8, e.CellBounds.Height - 4), format);
						}
					}
					else if (e.RowIndex > -1)
					{
						// A column with its own handler draws the whole cell, given the report,
						// column, row, Graphics and bounds.
						if (col.CustomPaintHandler != null)
						{
							col.CustomPaintHandler(ReportGrid,
								new ReportCellCustomPaintArgs(reportThread.Report, e.ColumnIndex,
									e.RowIndex, e.Graphics, e.CellBounds));
						}
						else
						{
							textBrush = Brushes.Black;
							format = WinFormsStringFormat.GenericDefault;
							format.Alignment = col.Alignment;
							format.LineAlignment = col.VerticalAlignment;
							// NoWrap keeps the text on one line within the cell bounds.
							format.FormatFlags |= WinFormsStringFormatFlags.NoWrap;

							if (e.Value != null)
								e.Graphics.DrawString(e.Value.ToString(), ReportGrid.Font, textBrush, e.CellBounds,
									format);
						}
					}
				}

				e.Handled = true;
			}
			catch
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Tooltips use the same text as the displayed cell: DataToStringMethod when the column has
		/// one, else ToString; headers, empty cells and any failure give an empty tooltip.
		/// </summary>
		private void ToolTipTextNeeded(object sender, WinFormsDataGridViewCellToolTipTextNeededEventArgs e)
		{
			try
			{
				e.ToolTipText = "";

				if (e.RowIndex > -1 && e.ColumnIndex > -1)
				{
					if (reportThread != null && reportThread.Report != null &&
						reportThread.Report.ReportData != null &&
						reportThread.Report.ReportData.Length > 0)
					{
						// The column index is not checked against the row length here; an
						// out-of-range index lands in the catch and yields an empty tooltip.
						var value = reportThread.Report.ReportData[e.RowIndex][e.ColumnIndex];

						if (value != null)
						{
							var col = reportThread.Report.Columns[e.ColumnIndex];

							if (col != null && col.DataToStringMethod != null)
								e.ToolTipText = col.DataToStringMethod(value);
							else
								e.ToolTipText = value.ToString();
						}
					}
				}
			}
			catch
			{
				e.ToolTipText = "";
			}
		}

		/// <summary>
		/// Supplies the displayed text for each cell; FormattingApplied tells the grid to use this
		/// text without applying its own formatting.
		/// </summary>
		private void CellVisibiltyNotifier(object sender, WinFormsDataGridViewCellFormattingEventArgs e)
		{
			try
			{
				e.FormattingApplied = true;
				e.Value = "";

				if (e.RowIndex > -1 && e.ColumnIndex > -1)
				{
					if (reportThread != null && reportThread.Report != null &&
						reportThread.Report.ReportData != null &&
						reportThread.Report.ReportData.Length > 0)
					{
						var value = reportThread.Report.ReportData[e.RowIndex][e.ColumnIndex];

						if (value != null)
						{
							var col = reportThread.Report.Columns[e.ColumnIndex];

							if (col != null && col.DataToStringMethod != null)
								e.Value = col.DataToStringMethod(value);
							else
								e.Value = value.ToString();
						}
					}
				}
			}
			catch
			{
				// On any failure the cell shows empty text and the grid's own formatting is
				// allowed.
				e.FormattingApplied = false;
				e.Value = "";
			}
		}

		private void ReportBrowser_Loaded(object sender, RoutedEventArgs e)
		{
			// TargetUser is the static user last chosen by InternalDisplay.
			LoadAuthors(TargetUser);
		}

		private static ReportBrowser CurrentBrowser;

		/// <summary>
		/// WatchedUser is the user whose PropertyChanged is hooked by Subscribe; ShownUser is the
		/// user last passed to LoadAuthors, which UpdateUserSubscribe reloads.
		/// </summary>
		private User WatchedUser, ShownUser;
		/// <summary>
		/// While set, LoadReportList returns at once, so selection and DataContext changes made by
		/// LoadAuthors don't reload the list midway; LoadAuthors calls it once at the end.
		/// </summary>
		private bool IsUserLoading;
		/// <summary>
		/// While set, LoadReport returns without building, so the filter rebuild in LoadReports
		/// causes a single LoadReport from its finally block.
		/// </summary>
		private bool IsBuildingFilters;
		/// <summary>
		/// The latest build request; EndInvokeReport compares against it so results of superseded
		/// builds are dropped, and the grid handlers read its Report.
		/// </summary>
		private BuildRequest reportThread;
		private static User TargetUser;
		private static ReportType CurrentReportType;
		private static ProductActivation InitialProduct;

		static public ReportType ReportType
		{
			get { return CurrentReportType; }
			set { CurrentReportType = value; }
		}

		/// <summary>
		/// Sets the role and name labels and the pickers for obj, sets UserGrid.DataContext
		/// directly only when no picker is shown, then reloads the report list.
		/// </summary>
		private void LoadAuthors(User obj)
		{
			IsUserLoading = true;

			try
			{
				ShownUser = obj;

				// Casting to object makes this a reference comparison with the current user.
				if (CurrentReportType == ReportType.SMARTPACK &&
					(object) obj == User.Current)
					UserRoleLabel.Content = "All";
				else
				{
					// The role label depends on the signed-in user, not on obj.
					if (User.Current.IsAcademicUser && User.Current.AsAcademicUser.IsOrgAdmin)
						UserRoleLabel.Content = "student";
					else if (User.Current.UserType == UserType.ProfessionalOrgAdmin ||
							 User.Current.UserType == UserType.ProfessionalUserWithCredits)
						UserRoleLabel.Content = "student";
					else
						UserRoleLabel.Content = User.Current.UserType == UserType.Student ? "teacher" : "student";
				}


				// Re-hooks subscription change events on the current user each time a user is
				// loaded.
				Subscribe();

				if ((object) obj != User.Current)
				{
					if (obj.IsAcademicUser && obj.AsAcademicUser.IsSchoolAdmin)
						UserNameLabel.Content = string.Format("{0}'s", obj.AsAcademicUser.School.Name);
					else if (obj.IsProfessionalUser && obj.AsProfessionalUser.IsCompanyAdmin)
						UserNameLabel.Content = string.Format("{0}'s", obj.AsProfessionalUser.Company.Name);
					else
						UserNameLabel.Content = string.Format("{0}'s", obj.DisplayName);

					UserNameLabel.Visibility = Visibility.Visible;
				}
				else
					UserNameLabel.Visibility = Visibility.Collapsed;

				// Sources and DataContext are cleared first; for admins the picker's later
				// selection sets UserGrid.DataContext through teacherCombo_SelectionChanged.
				SchoolComboBox.ItemsSource = null;
				TeacherComboBox.ItemsSource = null;
				UserGrid.DataContext = null;
				if (obj.IsAcademicUser)
				{
					AcademicUser user = obj.AsAcademicUser;

					if (user.IsOrgAdmin && CurrentReportType != ReportType.SMARTPACK)
					{
						SchoolLabel.Visibility = Visibility.Visible;
						SchoolComboBox.Visibility = Visibility.Visible;
						TeacherLabel.Visibility = Visibility.Visible;
						TeacherComboBox.Visibility = Visibility.Visible;

						// The school picker's layout handler then selects a school, and
						// schoolCombo_SelectionChanged fills the teacher picker from it.
						SchoolComboBox.ItemsSource = user.Organization.Schools;
					}
					else if (user.IsSchoolAdmin && CurrentReportType != ReportType.SMARTPACK)
					{
						TeacherLabel.Visibility = Visibility.Visible;
						TeacherComboBox.Visibility = Visibility.Visible;

						TeacherComboBox.ItemsSource = user.School.Teachers;
					}
					else
					{
						TeacherLabel.Visibility = Visibility.Collapsed;
						TeacherComboBox.Visibility = Visibility.Collapsed;
						UserGrid.DataContext = obj;
					}
				}
				else
				{
					SchoolLabel.Visibility = Visibility.Collapsed;
					SchoolComboBox.Visibility = Visibility.Collapsed;

					// Non-academic users are treated as professional users here.
					if (obj.AsProfessionalUser.IsCompanyAdmin && CurrentReportType != ReportType.SMARTPACK)
					{
						TeacherLabel.Visibility = Visibility.Visible;
						TeacherComboBox.Visibility = Visibility.Visible;

						TeacherComboBox.ItemsSource = obj.AsProfessionalUser.Company.Managers;
					}
					else
					{
						TeacherLabel.Visibility = Visibility.Collapsed;
						TeacherComboBox.Visibility = Visibility.Collapsed;
						UserGrid.DataContext = obj;
					}
				}
			}
			finally
			{
				IsUserLoading = false;
			}

			// Called after the finally block has cleared IsUserLoading; inside it, LoadReportList
			// would return at once.
			LoadReportList();
		}

		private void reportResourceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			LoadReports();
		}

		/// <summary>
		/// Replaces the filter controls with those of the selected report and then loads the report
		/// once.
		/// </summary>
		private void LoadReports()
		{
			IsBuildingFilters = true;

			try
			{
				FilterGrid.DataContext = UserGrid.DataContext;

				// Old filters are detached with Initialize(null) and unsubscribed so cached
				// instances removed from the panel no longer trigger LoadReport.
				foreach (UIElement element in FilterPanel.Children)
				{
					((IFilter) element).Initialize(null);
					((IFilter) element).ValueChanged -= FilterChanged;
				}

				FilterPanel.Children.Clear();

				IFilter prev = null;
				object obj;
				string[] parts;
				string strType;
				string strParam;
				Type filterType;

				if (ReportList.SelectedItem != null)
				{
					foreach (string filter in ((Report) ReportList.SelectedItem).Filters)
					{
						// A spec "Name:param" maps to the type ObviRix.NameFilter, looked up
						// case-insensitively without throwing; the parameter, if any, goes to the
						// constructor as a string. Specs whose type is not found are skipped.
						parts = filter.Split(':');
						strType = parts[0];
						strParam = parts.Length > 1 ? parts[1] : null;
						filterType = Type.GetType("ObviRix." + strType + "Filter", false, true);

						if (filterType != null)
						{
							// Cached controls are reused as they are, so a ProductFilter gets
							// InitialProduct only when first created.
							obj = FilterCache[filter];

							if (obj == null)
							{
								if (strParam == null) obj = Activator.CreateInstance(filterType);
								else obj = Activator.CreateInstance(filterType, strParam);

								if (filterType == typeof(ProductFilter) && InitialProduct != null)
									((ProductFilter) obj).SetInitialValue(InitialProduct);

								FilterCache[filter] = obj;
							}

							((IFilter) obj).Initialize(prev);
							((IFilter) obj).ValueChanged += FilterChanged;
							FilterPanel.Children.Add((UIElement) obj);

							prev = (IFilter) obj;
						}
					}
				}
			}
			finally
			{
				// The finally block runs LoadReport even when no report is selected or the rebuild
				// failed.
				IsBuildingFilters = false;
				LoadReport();
			}
		}

		private void LoadReport()
		{
			// The busy overlay is hidden on each call and shown again below only when an
			// online-only report cannot reach the server.
			BusyOverlay.Visibility = Visibility.Collapsed;

			if (IsBuildingFilters) return;

			if (ReportList.SelectedItem == null)
			{
				EmptyStateGrid.Visibility = Visibility.Collapsed;
			}
			else
			{
				var rep = (Report) ReportList.SelectedItem;
				var param = new List<object>();
				// Nothing is built until every filter has a value; the values are collected in
				// panel order, which is the order of the report's filter specs.
				foreach (IFilter availableFilter in FilterPanel.Children)
				{
					if (availableFilter.Value == null)
					{
						EmptyStateGrid.Visibility = Visibility.Collapsed;
						if (rep.IsAvailableOnlineOnly && !OrbisServer.Current.OrbisServerIsAccessible)
							AskServerToLoad();
						return;
					}

					param.Add(availableFilter.Value);
				}

				var fv = new FilterValues(param.ToArray());

				// Skips a rebuild when the same report with equal filter values (as
				// FilterValues.Equals decides) is already showing results or progress.
				if (reportThread != null && reportThread.Report == rep &&
					(EmptyStateGrid.Visibility == Visibility.Visible || ResultsGrid.Visibility == Visibility.Visible))
					if (reportThread.Filters.Equals(fv))
						return;

				EmptyStateGrid.Visibility = Visibility.Collapsed;

				BuildDelegate rm;

				// An online-only report with the server unreachable shows the busy overlay;
				// Current_PropertyChanged reloads when the server returns.
				if (rep.IsAvailableOnlineOnly && !OrbisServer.Current.OrbisServerIsAccessible)
				{
					ProgressChanged(null);
					AskServerToLoad();
				}
				else if (rep.CanBuild)
				{
					rm = BuildReport;
					// The sort is reset so SetReport does not sort new data by the previous
					// report's column.
					SortColumn = -1;
					SortAscending = true;

					reportThread = new BuildRequest(FilterGrid.DataContext, rep, rm, fv);

					ProgressChanged(new ProgressArgs(0));
					// The delegate's BeginInvoke runs BuildReport on a worker thread and calls
					// EndInvokeReport with the request as its state.
					rm.BeginInvoke(reportThread, EndInvokeReport, reportThread);
				}
				else
					ProgressChanged(null);
			}
		}

		private void BuildReport(BuildRequest request)
		{
			// Runs on the worker thread; the two-argument ProgressChanged overload is the progress
			// callback.
			request.Report.Build(request.DataContext, request.Filters, ProgressChanged, ReportGrid.Font);
		}

		/// <summary>
		/// Runs on the worker thread; EndInvoke rethrows any exception from the build here.
		/// </summary>
		private void EndInvokeReport(IAsyncResult iar)
		{
			if (iar.IsCompleted)
			{
				var rt = (BuildRequest) iar.AsyncState;
				rt.reportMethod.EndInvoke(iar);

				// Results of a request no longer current are dropped; Dispatcher.Invoke blocks
				// this worker until SetReport finishes on the UI thread.
				if (rt == reportThread)
					Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
						new ThreadStart(SetReport));
			}
		}

		/// <summary>
		/// Rebuilds the grid columns, row count and row heights from the finished report, shows it,
		/// and queues a usage command describing the report and its filters.
		/// </summary>
		private void SetReport()
		{
			ResultsGrid.Visibility = Visibility.Hidden;

			ReportGrid.Columns.Clear();

			if (reportThread.Report.ReportData != null && reportThread.Report.ReportData.Length > 0)
			{
				if (SortColumn > -1)
					Array.Sort(reportThread.Report.ReportData, new ColumnComparer(SortColumn, SortAscending));

				bool vert = false;
				int index;

				foreach (var col in reportThread.Report.Columns)
				{
					// Columns.Add returns the new index; adding in Report.Columns order keeps grid
					// and report column indices equal.
					index = ReportGrid.Columns.Add(null, col.Title);
					ReportGrid.Columns[index].FillWeight = 1;
					ReportGrid.Columns[index].Width = col.DefaultWidth;
					ReportGrid.Columns[index].Frozen = col.Fixed;
					ReportGrid.Columns[index].Visible = !col.Hidden;
					vert = vert || col.VerticalHeader;
				}

				// One vertical header makes the whole header row tall.
				ReportGrid.ColumnHeadersHeight = vert ? 175 : 25;
				// RowCount alone sizes the virtual grid; the values come from CellValueNeeded.
				ReportGrid.RowCount = reportThread.Report.ReportData.Length;

				// RowHeights is read by row index and must hold at least RowCount entries.
				if (reportThread.Report.RowHeights != null)
				{
					for (var i = 0; i < ReportGrid.RowCount; i++)
						ReportGrid.Rows[i].Height = reportThread.Report.RowHeights[i];
				}
				else
				{
					for (var i = 0; i < ReportGrid.RowCount; i++)
						ReportGrid.Rows[i].Height = 25;
				}

				EmptyStateGrid.Visibility = Visibility.Visible;

				Command command;
				var strFda = "";

				command = new Command
				{
					CommandType = CommandType.ReportUtilization
				};
				command.SetParamByName(CompressedStrings.GetString(24), User.Current.ID.ToString());
				command.SetParamByName(CompressedStrings.GetString(25), "Display_" + reportThread.Report.Title);

				foreach (var fil in FilterPanel.Children)
				{
					if (fil is ResourceTypeFilter)
					{
						// A resource type filter adds "f:" and each char followed by a comma, e.g.
						// chars a and b give "f:a,b,"; a bool filter adds its title, a comma and 0
						// or 1; a date range adds "d," and its value text. Entries are joined with
						// nothing between them.
						strFda += "f:";

						foreach (var fda in (char[]) ((IFilter) fil).Value)
							strFda += fda + ",";
					}
					else if (fil is BoolFilter)
						strFda += ((BoolFilter) fil).FilterTitle + "," + Convert.ToInt32(((IFilter) fil).Value);
					else if (fil is DateRangeFilter)
						strFda += ("d," + ((IFilter) fil).Value);
				}

				// TrimEnd removes only trailing ';' characters.
				command.SetParamByName(CompressedStrings.GetString(30), strFda.TrimEnd(';'));

				DataClientQueue.Add(command);
			}
			else
				EmptyStateGrid.Visibility = Visibility.Collapsed;
		}

		private delegate void BuildDelegate(BuildRequest reportThread);

		/// <summary>
		/// Holds the inputs of one build so a result can be matched to the request that started it.
		/// </summary>
		private class BuildRequest
		{
			public readonly object DataContext;
			public readonly Report Report;
			public readonly BuildDelegate reportMethod;
			public readonly FilterValues Filters;

			public BuildRequest(object dataContext, Report report, BuildDelegate reportMethod,
				FilterValues filterValues)
			{
				DataContext = dataContext;
				Report = report;
				this.reportMethod = reportMethod;
				Filters = filterValues;
			}
		}

		/// <summary>
		/// Called from the build thread; only progress from the current request's report is
		/// forwarded to the UI overload. With reportThread null the member access throws and the
		/// catch drops the update.
		/// </summary>
		private void ProgressChanged(object source, ProgressArgs progress)
		{
			try
			{
				if (source == reportThread.Report)
				{
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						new ThreadStart(() => ProgressChanged(progress)));

					// A progress of 1 or more, or below 0, ends the build; an online-only report
					// whose server is unreachable then shows the busy overlay.
					if (reportThread.Report.IsAvailableOnlineOnly &&
						(progress.UpdateProgress >= 1 || progress.UpdateProgress < 0) &&
						!OrbisServer.Current.OrbisServerIsAccessible)
						Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
							new ThreadStart(AskServerToLoad));
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Runs on the UI thread. Null, negative or finished progress hides the progress area;
		/// otherwise the bar shows the fraction as a percentage, e.g. 0.42 gives 42.
		/// </summary>
		private void ProgressChanged(ProgressArgs progress)
		{
			BusyOverlay.Visibility = Visibility.Collapsed;

			if (progress == null || progress.UpdateProgress < 0 || progress.UpdateProgress >= 1)
				ResultsGrid.Visibility = Visibility.Hidden;
			else
			{
				ResultsGrid.DataContext = progress;
				LoadingProgressBar.Value = progress.UpdateProgress * 100;
				ResultsGrid.Visibility = Visibility.Visible;
			}
		}

		private void AskServerToLoad()
		{
			BusyOverlay.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The Completed handler is attached only once, because the storyboard is a shared resource
		/// and each extra attachment would run ApplyReportSizing again.
		/// </summary>
		public void MakeVisible()
		{
			Storyboard sb = (Storyboard) Resources["CButtonIn"];

			if (!IsShowAnimationHooked)
			{
				IsShowAnimationHooked = true;
				sb.Completed += (sender, e) =>
				                {
					                ApplyReportSizing();
				                };
			}

			sb.Begin(this);
		}

		public void MakeInvisible()
		{
			// Hidden here and shown again by ApplyReportSizing after the next show animation when
			// a built report exists.
			EmptyStateGrid.Visibility = Visibility.Hidden;
			((Storyboard) Resources["CButtonOut"]).Begin(this);
		}

		private void teacherCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The selected teacher or manager becomes the user whose reports are listed.
			if ((TeacherComboBox.Visibility == Visibility.Visible) && (TeacherComboBox.SelectedItem != null))
				UserGrid.DataContext = TeacherComboBox.SelectedItem;
		}

		private bool IsShowAnimationHooked;
		private bool IsDefaultUserSelected;

		/// <summary>
		/// LayoutUpdated fires often: TargetUser is selected the first time it appears in the list;
		/// later passes only fill an empty selection, preferring TargetUser and else the first
		/// item.
		/// </summary>
		private void teacherCombo_LayoutUpdated(object sender, EventArgs e)
		{
			if (!IsDefaultUserSelected)
			{
				if (TeacherComboBox.Items.Contains(TargetUser))
				{
					TeacherComboBox.SelectedItem = TargetUser;
					IsDefaultUserSelected = true;
				}
			}

			if (TeacherComboBox.SelectedItem == null)
			{
				if (TeacherComboBox.Items.Contains(TargetUser))
					TeacherComboBox.SelectedItem = TargetUser;
				else if (TeacherComboBox.Items.Count > 0)
					TeacherComboBox.SelectedIndex = 0;
			}
		}

		private void reportResourceList_LayoutUpdated(object sender, EventArgs e)
		{
			// Selects the first report whenever none is selected and the list has items.
			if (ReportList.SelectedItem == null)
				if (ReportList.Items.Count > 0)
					ReportList.SelectedIndex = 0;
		}

		private void schoolCombo_LayoutUpdated(object sender, EventArgs e)
		{
			try
			{
				// Prefers the current user's own school, then the first school; any exception is
				// swallowed.
				if (User.Current != null)
				{
					if (SchoolComboBox.SelectedItem == null && User.Current.AsAcademicUser != null &&
						User.Current.AsAcademicUser.School != null && SchoolComboBox.Items.
						Contains(User.Current.AsAcademicUser.School))
						SchoolComboBox.SelectedItem = User.Current.AsAcademicUser.School;

					if (SchoolComboBox.SelectedItem == null && SchoolComboBox.Items.Count > 0)
						SchoolComboBox.SelectedIndex = 0;
				}
			}
			catch
			{
			}
		}

		private void schoolCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A school change refills the teacher picker; with the school picker hidden the
			// teacher list is cleared.
			if (SchoolComboBox.Visibility == Visibility.Visible)
			{
				School school = (School) SchoolComboBox.SelectedItem;
				TeacherComboBox.ItemsSource = school != null ? school.Teachers : null;
			}
			else
				TeacherComboBox.ItemsSource = null;
		}


		/// <summary>
		/// Waits for ContentRetriever.Initialize to call back, then runs InternalDisplay on the
		/// main window's dispatcher; a failure to queue it is swallowed.
		/// </summary>
		public static void Display(object account, ReportType reportType,
			ProductActivation initialProduct = null)
		{
			ContentRetriever.Initialize
				(DalviLin.Data.User.Current, () =>
				{
					try
					{
						ClientUI.MainWindow.Dispatcher.BeginInvoke
							(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
							{
								InternalDisplay(account, reportType, initialProduct);
							}));
					}
					catch
					{
					}
				});
		}

		/// <summary>
		/// Resolves account to a user: a User is used directly after its school's or company's
		/// administrators are fetched synchronously, while a School or Company yields its first
		/// administrator. With no user found nothing is shown.
		/// </summary>
		public static void InternalDisplay(object account, ReportType reportType,
			ProductActivation initialProduct)
		{
			ReportType = reportType;
			InitialProduct = initialProduct;
			User author = null;

			if (account is User)
			{
				author = (User) account;
				if (author.IsAcademicUser && author.AsAcademicUser.School != null)
					author.AsAcademicUser.School.GetAdministratorsSynchronous();
				else if (author.IsProfessionalUser && author.AsProfessionalUser.Company != null)
					author.AsProfessionalUser.Company.GetAdministratorsSynchronous();
			}
			else if (account is School)
			{
				School school = (School) account;

				// The loop with break takes the first administrator; an empty sequence leaves
				// author null.
				foreach (User manager in school.GetAdministratorsSynchronous())
				{
					author = manager;
					break;
				}
			}
			else if (account is Company)
			{
				Company company = (Company) account;

				foreach (User manager in company.GetAdministratorsSynchronous())
				{
					author = manager;
					break;
				}
			}

			if (author != null)
			{
				TargetUser = author;

				// An existing browser is reloaded asynchronously with a cleared filter cache so
				// the new target starts with fresh filters; without an instance, the Loaded
				// handler loads TargetUser instead.
				if (CurrentBrowser != null)
					CurrentBrowser.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						new ThreadStart(() =>
						{
							CurrentBrowser.FilterCache.Clear();
							CurrentBrowser.LoadAuthors(author);
							// set to default after loadAuthors
							if (CurrentBrowser.TeacherComboBox.Items.Contains(TargetUser))
								CurrentBrowser.TeacherComboBox.SelectedItem = TargetUser;

							// With an initial product, LoadReports forces the filters to be
							// rebuilt so the new ProductFilter gets that product.
							if (InitialProduct != null)
								CurrentBrowser.LoadReports();
						}));

				ClientUI.SetContentControl(typeof(ReportBrowser));
			}
		}

		private void ShowExpired(object sender, DependencyPropertyChangedEventArgs e)
		{
			LoadReportList();
		}

		private void LoadReportList()
		{
			// LoadAuthors calls this itself after loading the user.
			if (IsUserLoading) return;

			var selected = (Report) ReportList.SelectedItem;
			string selectedTitle = null;

			if (selected != null)
				selectedTitle = selected.Title;

			// The report list comes from the user set in UserGrid.DataContext for the current
			// report type; no user clears the list.
			ReportList.ItemsSource = UserGrid.DataContext != null
				? ((User) UserGrid.DataContext).GetReports(CurrentReportType)
				: null;

			// The previous selection is restored by title, the first matching report in the new
			// list winning.
			if (selectedTitle != null)
			{
				foreach (Report report in ReportList.Items)
				{
					if (report.Title == selectedTitle)
					{
						ReportList.SelectedItem = report;
						return;
					}
				}
			}
		}

		private void Subscribe()
		{
			// The previous user's handler is removed before hooking the current user, so only one
			// subscription stays active.
			if (WatchedUser != null)
			{
				if (WatchedUser.IsAcademicUser)
					WatchedUser.AsAcademicUser.PropertyChanged -= UserChanged;
				else if (WatchedUser.IsProfessionalUser)
					WatchedUser.AsProfessionalUser.PropertyChanged -= UserChanged;
			}

			if (User.Current.IsAcademicUser)
			{
				User.Current.AsAcademicUser.PropertyChanged += UserChanged;
				WatchedUser = User.Current;
			}
			else if (User.Current.IsProfessionalUser)
			{
				User.Current.AsProfessionalUser.PropertyChanged += UserChanged;
				WatchedUser = User.Current;
			}
		}

		private void UserChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only status and subscription date changes reload the shown user, on the UI thread.
			if (e.PropertyName == "Status" ||
				e.PropertyName == "SubscriptionEnd" ||
				e.PropertyName == "SubscriptionStart")
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ThreadStart(UpdateUserSubscribe));
		}

		private void UpdateUserSubscribe()
		{
			LoadAuthors(ShownUser);
		}

		private void FilterChanged(object sender, EventArgs e)
		{
			try
			{
				// Exceptions from a filter change are swallowed so one filter cannot break the
				// others.
				LoadReport();
			}
			catch
			{
			}
		}

		private void ResetLink_Click(object sender, EventArgs e)
		{
			ItemChanged();
		}

		private void ItemChanged()
		{
			// Clearing the request drops any pending build's result in EndInvokeReport and defeats
			// LoadReport's same-filters check.
			reportThread = null;

			LoadReports();
		}

		/// <summary>
		/// The link shows only where printers are installed: it prints the report, asking for
		/// preview, printer or PDF first.
		/// </summary>
		private void RefreshLink_Click(object sender, EventArgs e)
		{
			if (reportThread != null && reportThread.Report.ReportData != null &&
				reportThread.Report.ReportData.Length > 0)
				new GridPrintReport().Print(reportThread.Report, reportThread.Report.Title, "report");
		}

		/// <summary>
		/// Writes the non-hidden column titles, then each row's non-hidden cells converted as on
		/// screen, to the file chosen in the dialog.
		/// </summary>
		private void ExportLink_Click(object sender, EventArgs e)
		{
			if (reportThread == null || reportThread.Report.ReportData == null ||
				reportThread.Report.ReportData.Length == 0)
				return;

			using (var saveDialog = new WinFormsSaveFileDialog())
			{
				saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				saveDialog.Filter = CompressedStrings.GetString(37);
				saveDialog.FilterIndex = 0;
				saveDialog.Title = CompressedStrings.GetString(38);

				if (saveDialog.ShowDialog() != WinFormsDialogResult.OK)
					return;

				var report = reportThread.Report;
				var csv = new StringBuilder();

				for (var column = 0; column < report.Columns.Length; column++)
				{
					var col = report.Columns[column];

					if (col.Hidden)
						continue;

					csv.Append(ToCsvField(col.Title, column < report.Columns.Length - 1));
				}

				csv.AppendLine();

				foreach (var row in report.ReportData)
				{
					for (var column = 0; column < row.Length; column++)
					{
						// Columns are looked up by the row's cell index, so each row must have no
						// more cells than Report.Columns.
						var col = report.Columns[column];

						if (col.Hidden)
							continue;

						var text = string.Empty;
						var value = row[column];

						if (value != null)
							text = col.DataToStringMethod != null
								? col.DataToStringMethod(value)
								: value.ToString();

						csv.Append(ToCsvField(text, column < row.Length - 1));
					}

					csv.AppendLine();
				}

				// The StreamWriter overwrites any existing file at the chosen path.
				using (var writer = new StreamWriter(saveDialog.FileName))
				{
					writer.Write(csv);
				}
			}
		}

		/// <summary>
		/// Replaces every occurrence of string 39 with string 40, wraps the field in string 39 when
		/// it contains string 41, and appends string 42 when a separator is requested; text must
		/// not be null.
		/// </summary>
		private static string ToCsvField(string text, bool addSeparator)
		{
			if (text.Length > 0)
				text = text.Replace(CompressedStrings.GetString(39), CompressedStrings.GetString(40));

			if (text.Contains(CompressedStrings.GetString(41)))
				text = CompressedStrings.GetString(39) + text + CompressedStrings.GetString(39);

			if (addSeparator)
				text += CompressedStrings.GetString(42);

			return text;
		}

		/// <summary>
		/// Runs after the show animation and shows EmptyStateGrid again when the current request
		/// has report data, reversing MakeInvisible.
		/// </summary>
		private void ApplyReportSizing()
		{
			if ((reportThread != null) && (reportThread.Report != null) &&
				(reportThread.Report.ReportData != null))
				EmptyStateGrid.Visibility = Visibility.Visible;
		}
	}
}
