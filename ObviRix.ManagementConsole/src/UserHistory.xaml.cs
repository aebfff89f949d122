/*
 * Shows a user's recent logons and usage history in two WinForms DataGridViews hosted inside the
 * WPF window. The constructor builds both grids first, then, for a non-null user, queues two
 * portal commands on DataClientQueue, each with its own callback. Each callback hands its work to
 * the window's Dispatcher before touching controls. On failure it restyles the placeholder border
 * and message; on success it hides the placeholder, fills a DataTable, binds it and shows the
 * grid. Both grids share custom cell painting and header-click sorting, and each grid keeps its
 * own sort state in its Tag.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Forms = System.Windows.Forms;
using DalviLin;
using DalviLin.Data;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using DalviLin.Controls;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for UserHistory.xaml
	/// </summary>
	public partial class UserHistory : Window
	{
		public UserHistory(User user)
		{
			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, imgMax);

			this.DataContext = user;

			// Both grids must exist before the commands are queued, because the callbacks cast
			// each host's Child to DataGridView.
			logonDGV();
			usageDGV();

			// With a null user no request is sent and both placeholders stay as the XAML defines
			// them.
			if(user != null)
			{
				CommandHandler onLogonCommandReceived = new CommandHandler(onLogonCommandReceived_);
				Command getLogons = new Command();
				{
					getLogons.CommandType = DalviLin.WCF.PortalService.CommandType.GetAccountLastLogons;
					getLogons.SetParamByName("ID", user.ID.ToString());
				}
				DataClientQueue.Add(getLogons, onLogonCommandReceived);

				CommandHandler onUsageCommandReceived = new CommandHandler(onUsageCommandReceived_);
				Command getUsage = new Command();
				{
					getUsage.CommandType = DalviLin.WCF.PortalService.CommandType.GetAccountUsageHistory;
					getUsage.SetParamByName("ID", user.ID.ToString());
				}
				DataClientQueue.Add(getUsage, onUsageCommandReceived);
			}
		}

		void logonDGV()
		{
			// Tag carries this grid's sort state for the header-click handler. AutoGenerateColumns
			// makes the grid build its columns from whatever DataTable is bound later.
			Forms.DataGridView dataGridView = new Forms.DataGridView()
			{
				Font = new System.Drawing.Font(FontFamily.Source, 9f),
				ReadOnly = true,
				AllowUserToOrderColumns = true,
				AutoGenerateColumns = true,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				Tag = new dataGridViewColumnSortAscending()
			};
			dataGridView.CellPainting += new Forms.DataGridViewCellPaintingEventHandler(dataGridView_CellPainting);
			dataGridView.ColumnHeaderMouseClick += new Forms.DataGridViewCellMouseEventHandler(dataGridView_ColumnHeaderMouseClick);
			logonLasts.Child = dataGridView;
		}

		/// <summary>
		/// Same setup as logonDGV, placed in the usage host.
		/// </summary>
		void usageDGV()
		{
			Forms.DataGridView dataGridView = new Forms.DataGridView()
			{
				Font = new System.Drawing.Font(FontFamily.Source, 9f),
				ReadOnly = true,
				AllowUserToOrderColumns = true,
				AutoGenerateColumns = true,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				Tag = new dataGridViewColumnSortAscending()
			};
			dataGridView.CellPainting += new Forms.DataGridViewCellPaintingEventHandler(dataGridView_CellPainting);
			dataGridView.ColumnHeaderMouseClick += new Forms.DataGridViewCellMouseEventHandler(dataGridView_ColumnHeaderMouseClick);
			usageHistory.Child = dataGridView;
		}

		/// <summary>
		/// Paints every cell itself and sets Handled, so the grid's default painting never runs. It
		/// fills the background, draws silver lines on the bottom and right edges (and the top for
		/// header cells), then draws the text.
		/// </summary>
		void dataGridView_CellPainting(object sender, Forms.DataGridViewCellPaintingEventArgs e)
		{
			try
			{
				Forms.DataGridView dgv = (Forms.DataGridView)sender;

				// Selected cells get a pale yellow, data cells white, and header and row-header
				// cells light grey.
				System.Drawing.Color backColor;
				// draw the background
				if((e.State & Forms.DataGridViewElementStates.Selected) == Forms.DataGridViewElementStates.Selected)
					backColor = System.Drawing.Color.FromArgb(252, 234, 168); // selected
				else
					if(e.ColumnIndex >= 0 && e.RowIndex >= 0)
					backColor = System.Drawing.Color.White; // active row
				else
					backColor = System.Drawing.Color.FromArgb(240, 240, 240); // header row

				using(System.Drawing.Brush bg = new System.Drawing.SolidBrush(backColor))
				{
					// The fill stops one pixel short on the right and bottom so the divider lines
					// drawn next sit in that pixel.
					e.Graphics.FillRectangle(bg, new System.Drawing.Rectangle(e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Width - 1, e.CellBounds.Height - 1));
				}

				// draw horizonal line at top of header
				if(e.RowIndex == -1)
					e.Graphics.DrawLine(System.Drawing.Pens.Silver, e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Top);
				//hor l bottom
				e.Graphics.DrawLine(System.Drawing.Pens.Silver, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
				//ver l right
				e.Graphics.DrawLine(System.Drawing.Pens.Silver, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);

				// Row-header cells (ColumnIndex -1) get background and lines but no text.
				if(e.ColumnIndex > -1 && e.ColumnIndex < dgv.Columns.Count)
				{
					if(e.RowIndex == -1 && e.ColumnIndex > -1)
						Forms.TextRenderer.DrawText(e.Graphics, dgv.Columns[e.ColumnIndex].HeaderText, dgv.Font,
							new System.Drawing.Rectangle(e.CellBounds.Left + 4, e.CellBounds.Top, e.CellBounds.Width - 8, e.CellBounds.Height - 4), System.Drawing.Color.Black,
							Forms.TextFormatFlags.Left | Forms.TextFormatFlags.Internal | Forms.TextFormatFlags.VerticalCenter);
					else
					{
						if(e.RowIndex > -1)
						{
							if(e.Value != null)
							{
								string valueString;
								// DateTime values use the user date format; any other value uses
								// ToString, and a null value draws nothing.
								if(e.Value is DateTime)
									valueString = ((DateTime)e.Value).ToString(Allador.Util.FieldUtil.UserDateTimeFormat);
								else
									valueString = e.Value.ToString();
								Forms.TextRenderer.DrawText(e.Graphics, valueString, dgv.Font, e.CellBounds, System.Drawing.Color.Black,
									Forms.TextFormatFlags.Left | Forms.TextFormatFlags.Internal | Forms.TextFormatFlags.VerticalCenter);
							}
						}
					}
				}

				e.Handled = true;
			}
			catch
			{
				// Any exception during painting is swallowed and the cell is still marked handled.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Sorts the bound DataTable's view. For example, a first click on column 2 moves ColIndex
		/// from -1 to 2 and sorts by that column's name with " ASC". A second click on column 2
		/// flips the sort to " DESC", and a click on another column starts again at ascending.
		/// </summary>
		void dataGridView_ColumnHeaderMouseClick(object sender, Forms.DataGridViewCellMouseEventArgs e)
		{
			Forms.DataGridView dgv = (Forms.DataGridView)sender;

			// Clicks before a DataTable is bound, or on the row-header column, do nothing.
			if(e.ColumnIndex > -1 && e.ColumnIndex < dgv.Columns.Count && dgv.DataSource is DataTable)
			{
				dataGridViewColumnSortAscending dgvcsa = (dataGridViewColumnSortAscending)dgv.Tag;
				DataTable dataSource = (DataTable)dgv.DataSource;

				if(e.ColumnIndex == dgvcsa.ColIndex)
					dgvcsa.Asc = !dgvcsa.Asc;
				else
				{
					dgvcsa.ColIndex = e.ColumnIndex;
					dgvcsa.Asc = true;
				}

				dataSource.DefaultView.Sort = dgv.Columns[dgvcsa.ColIndex].Name + (dgvcsa.Asc ? " ASC" : " DESC");

				dgv.Refresh();
			}
		}

		/// <summary>
		/// ColIndex -1 means no column has been chosen yet, so the first click on any header always
		/// sorts ascending.
		/// </summary>
		private class dataGridViewColumnSortAscending
		{
			public int ColIndex;
			public bool Asc;

			public dataGridViewColumnSortAscending()
			{
				ColIndex = -1;
				Asc = true;
			}
		}

		/// <summary>
		/// Other statuses match neither branch and leave the display unchanged.
		/// </summary>
		void onLogonCommandReceived_(Command command)
		{
			ThreadStart t = () => 
				{
					// On failure the placeholder border stays visible and is restyled with the
					// message.
					if(command.Status == CommandStatus.Failed)
					{
						logonLastsBorder.Background = (Brush)TryFindResource("CanvasBrush");
						logonLastsBorder.BorderBrush = (Brush)TryFindResource("DarkDividerBrush");
						logonLointsFail.Foreground = new SolidColorBrush(Colors.Black);
						logonLointsFail.Content = "Failed or nothing available.";
						return;
					}

					// success case:
					if(command.Status == CommandStatus.Success)
					{
						logonLastsBorder.Visibility = Visibility.Collapsed;

						DataTable dt = new DataTable();

						dt.Columns.Add("Kit Title");
						dt.Columns.Add("Activity Name");
						dt.Columns.Add(new DataColumn("Access Time", typeof(DateTime)));
						// The rows start out ordered by access time, oldest first.
						dt.DefaultView.Sort = "Access Time ASC";
						foreach(PortalObject po in command.Objects)
						{
							// An AccessTime value that DateTime.Parse cannot read throws here,
							// before the table is bound.
							dt.Rows.Add(
								po.GetProperty("Title"),
								po.GetProperty("ActName"),
								DateTime.Parse(po.GetProperty("AccessTime"))
							);
						}
						((Forms.DataGridView)logonLasts.Child).DataSource = dt;
						// The grid's own sorting is switched off, so only the header-click handler
						// changes the order, through DefaultView.Sort.
						foreach(Forms.DataGridViewColumn col in ((Forms.DataGridView)logonLasts.Child).Columns)
							col.SortMode = Forms.DataGridViewColumnSortMode.NotSortable;

						logonLasts.Visibility = Visibility.Visible;
						((Forms.DataGridView)logonLasts.Child).AutoResizeColumns(Forms.DataGridViewAutoSizeColumnsMode.AllCells);
					}
				};

			// BeginInvoke queues the work and returns at once; the callback does not wait for the
			// grid to fill.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, t);
		}

		/// <summary>
		/// Same flow as the logon callback, with five columns for the usage grid.
		/// </summary>
		void onUsageCommandReceived_(Command command)
		{
			ThreadStart t = () =>
			{
				if(command.Status == CommandStatus.Failed)
				{
					usageBorder.Background = (Brush)TryFindResource("CanvasBrush");
					usageBorder.BorderBrush = (Brush)TryFindResource("DarkDividerBrush");
					usageFail.Foreground = new SolidColorBrush(Colors.Black);
					usageFail.Content = "Failed or nothing available.";
					return;
				}

				// success case:
				if(command.Status == CommandStatus.Success)
				{
					usageBorder.Visibility = Visibility.Collapsed;

					DataTable dt = new DataTable();
					dt.Columns.Add("Device Name");
					// "In Use Time" is stored as text, so sorting it compares characters; "10"
					// comes before "9".
					dt.Columns.Add("In Use Time");
					dt.Columns.Add("Kit Title");
					dt.Columns.Add("Activity Name");
					dt.Columns.Add(new DataColumn("Access Time", typeof(DateTime)));
					dt.DefaultView.Sort = "Access Time ASC";
					foreach(PortalObject po in command.Objects)
					{
						dt.Rows.Add(
							po.GetProperty("DeviceName"),
							po.GetProperty("InUseTime"),
							po.GetProperty("Title"),
							po.GetProperty("ActName"),
							DateTime.Parse(po.GetProperty("AccessTime"))
						);
					}
					((Forms.DataGridView)usageHistory.Child).DataSource = dt;
					foreach(Forms.DataGridViewColumn col in ((Forms.DataGridView)usageHistory.Child).Columns)
						col.SortMode = Forms.DataGridViewColumnSortMode.NotSortable;

					usageHistory.Visibility = Visibility.Visible;
					((Forms.DataGridView)usageHistory.Child).AutoResizeColumns(Forms.DataGridViewAutoSizeColumnsMode.AllCells);
				}
			};

			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, t);
		}

		private void btnClose_Click( object sender, RoutedEventArgs e )
		{
			// Closing reports false; no data from this window is returned.
			this.DialogResult = false;
		}
	}
}
