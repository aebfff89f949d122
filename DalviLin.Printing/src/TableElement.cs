/*
 * Prints tabular data from a DataTable, DataView or jagged string array as a grid with a shaded
 * header row, splitting rows across pages. Columns are added in display order, each with a
 * relative width, optional fill colour, alignment and optional vertical title. For each page,
 * CalcSize must run before Print: it fixes column widths and the header height, and records in
 * _rowHeights the rows that fit from _currentRow onward. Print then draws the header and exactly
 * those rows, advances _currentRow, and reports completion once every row is printed. ResetIndexes
 * rewinds the table for a new print run.
 */
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DalviLin.Printing
{
	public class TableElement : DocElement
	{
		private class ColumnInfo
		{
			internal readonly Alignment Alignment; 
			internal readonly Color Color;
			internal readonly DataColumn Column;
			/// <summary>
			/// Position in _columns, used both as the slot in _columnWidths and as the cell index
			/// for string-array rows.
			/// </summary>
			internal int Index;
			internal readonly string Title;
			internal readonly float WidthPercentage;
			internal readonly bool VerticalTitle; 
			
			public ColumnInfo(DataColumn col, string title, float widthPercentage, Color color, Alignment alignment, bool verticalTitle)
			{
				Column = col;
				Title = title;
				WidthPercentage = widthPercentage;
				Color = color;
				Alignment = alignment;
				VerticalTitle = verticalTitle;
			}
		}

		/// <summary>
		/// Holds ColumnInfo entries in the order added, which is also their left-to-right order on
		/// the page.
		/// </summary>
		private readonly ArrayList _columns = new ArrayList();
		internal int[] _columnWidths;
		internal Font _font = new Font(T.U(8), 8);
		internal Color _headerColor = Color.LightGray;
		internal Font _headerFont = new Font(T.U(8), 9, FontStyle.Bold);
		internal readonly object _dataSource;
		internal int _headerHeight = 0;
		/// <summary>
		/// Zero means the table takes the full print-area width.
		/// </summary>
		internal int _maxWidth = 0;
		/// <summary>
		/// Maps row index to measured height, only for rows that fit on the current page; it is
		/// rebuilt by each CalcSize.
		/// </summary>
		internal readonly Hashtable _rowHeights = new Hashtable();
		/// <summary>
		/// Index of the first row not yet printed; it carries over from page to page.
		/// </summary>
		internal int _currentRow = 0;
		
		public TableElement(DataTable table)
		{
			_dataSource = table;
		}
		
		public TableElement(DataView view)
		{
			_dataSource = view;
		}
		
		public TableElement(string[][] strings)
		{
			_dataSource = strings;
		}
		
		public object DataSource
		{
			get { return _dataSource; }
		}
		
		public Color HeaderColor
		{
			get { return _headerColor; }
			set { _headerColor = value; }
		}
		
		public Font Font
		{
			get { return _font; }
			set { _font = value; }
		}
		
		public Font HeaderFont
		{
			get { return _headerFont; }
			set { _headerFont = value; }
		}
		
		public int MaxWidth
		{
			get { return _maxWidth; }
			set { _maxWidth = value; }
		}
		
		/// <summary>
		/// Raised for each DataRow cell in both CalcSize and Print. A handler must return the same
		/// text both times, or the measured heights won't match what is drawn.
		/// </summary>
		public event FormatColumnEventDelegate FormatColumn;

		public void AddColumn(DataColumn col, string title, float widthPercentage)
		{
			AddColumn(col, title, widthPercentage, Color.White, Alignment.Left);
		}

		public void AddColumn(DataColumn col, string title, float widthPercentage, bool verticalTitle)
		{
			AddColumn(col, title, widthPercentage, Color.White, Alignment.Left, verticalTitle);
		}

		public void AddColumn(DataColumn col, string title, float widthPercentage, Color color, Alignment alignment)
		{
			AddColumn(col, title, widthPercentage, color, alignment, false);
		}

		public void AddColumn(DataColumn col, string title, float widthPercentage, Color color, Alignment alignment, bool verticalTitle)
		{
			ColumnInfo column = new ColumnInfo(col, title, widthPercentage, color, alignment, verticalTitle);
			// Index is taken before the add, so the first column gets 0.
			column.Index = _columns.Count;
			_columns.Add(column);
		}

		public void AddColumn(string title, float widthPercentage)
		{
			AddColumn(title, widthPercentage, Color.White, Alignment.Left);
		}

		public void AddColumn(string title, float widthPercentage, bool verticalTitle)
		{
			AddColumn(title, widthPercentage, Color.White, Alignment.Left, verticalTitle);
		}
		
		public void AddColumn(string title, float widthPercentage, Color color, Alignment alignment)
		{
			// A column with no DataColumn is only usable with string-array data, where cells are
			// picked by Index.
			AddColumn(null, title, widthPercentage, color, alignment, false);
		}
		
		public void AddColumn(string title, float widthPercentage, Color color, Alignment alignment, bool verticalTitle)
		{
			AddColumn(null, title, widthPercentage, color, alignment, verticalTitle);
		}

		#region implemented abstract members of DalviLin.Printing.DocElement

		/// <summary>
		/// Widths are shares of the available width, e.g. 500 units split 30:30:40 gives 150, 150
		/// and 200. Splitting 500 three ways gives 166 each after flooring, so the first column
		/// takes the 2-unit remainder and becomes 168.
		/// </summary>
		public override Size CalcSize( PrintArgs args )
		{
			int availWidth = MaxWidth;
			if (availWidth == 0)
				availWidth = args.PrintRect.Width;
			
			this._columnWidths = new int[_columns.Count];
			float totalPercentage = 0;
			foreach (ColumnInfo t in _columns)
				totalPercentage += t.WidthPercentage;
			int sumAvailWidths = 0;
			foreach (ColumnInfo t in _columns)
			{
				this._columnWidths[t.Index] = System.Convert.ToInt32(System.Math.Floor(availWidth * (t.WidthPercentage / totalPercentage)));
				sumAvailWidths += this._columnWidths[t.Index];
			}
			if (this._columnWidths.Length > 0 && sumAvailWidths < availWidth)
				this._columnWidths[0] += availWidth - sumAvailWidths;

			// The header height is the tallest title when each title wraps to its column width.
			this._headerHeight = 0;
			foreach (ColumnInfo t in _columns)
			{
				StringFormat format;
				if (t.VerticalTitle)
					format = new StringFormat(StringFormatFlags.DirectionVertical);
				else
					format = new StringFormat();
				int height = System.Convert.ToInt32(System.Math.Ceiling(args.Graphics.MeasureString(t.Title, this.HeaderFont, this._columnWidths[t.Index], format).Height));
				if (height > _headerHeight)
					_headerHeight = height;
			}
			int calculatedHeight = 0;
			this._rowHeights.Clear();
			// Each row's height is its tallest cell, measured with wrapping at the column width.
			for (int v = this._currentRow; v < this.GetRowCount(); v++)
			{
				int usedHeight = 0;
				object dataItem = this.GetRow(v);
				foreach (ColumnInfo column in _columns)
				{
					string cellText;
					if (dataItem is DataRow)
					{
						if (((DataRow)dataItem).IsNull(column.Column))
							cellText = string.Empty;
						else
							cellText = ((DataRow)dataItem)[column.Column].ToString();
						if (this.FormatColumn != null)
						{
							FormatColumnEventArgs args2 = new FormatColumnEventArgs((DataRow)dataItem, column.Column, cellText);
							this.FormatColumn(args2);
							cellText = args2.Text;
						}
					}
					else
						cellText = ((string[])dataItem)[column.Index];
					int cellHeight = System.Convert.ToInt32(System.Math.Ceiling(args.Graphics.MeasureString(cellText, this.Font, this._columnWidths[column.Index]).Height));
					if (cellHeight > usedHeight)
						usedHeight = cellHeight;
				}
				// The "v > _currentRow" guard lets the first row of each page print even when it
				// alone is taller than the page; otherwise such a row would never be placed.
				if (_headerHeight + calculatedHeight + usedHeight > args.PrintRect.Height && v > this._currentRow)
				{
					break;
				}
				_rowHeights[v] = usedHeight;
				calculatedHeight += usedHeight;
			}
			// The size is the full table width by the header plus only the rows that fit on this
			// page.
			this._calculatedSize = new System.Drawing.Size(availWidth, _headerHeight + calculatedHeight);
			return this._calculatedSize;
		}

		private int GetRowCount()
		{
			if (this.DataSource is DataTable)
				return ((DataTable)this.DataSource).Rows.Count;
			else if (this.DataSource is DataView)
				return ((DataView)this.DataSource).Count;
			else
				return ((string[][])this.DataSource).Length;
		}

		private object GetRow(int index)
		{
			if (this.DataSource is DataTable)
				return ((DataTable)this.DataSource).Rows[index];
			else if (this.DataSource is DataView)
				return ((DataView)this.DataSource)[index].Row;
			else
				return ((string[][])this.DataSource)[index];
		}

		/// <summary>
		/// Widths, header height and row heights come from the preceding CalcSize call.
		/// </summary>
		public override PrintResult Print( PrintArgs args )
		{
			base.Print(args);
			int x = 0;
			foreach (ColumnInfo t in _columns)
			{
				Rectangle headerRect = new Rectangle(args.PrintRect.Left + x, args.PrintRect.Top, _columnWidths[t.Index], _headerHeight);
				args.Graphics.FillRectangle(new SolidBrush(HeaderColor), headerRect);
				
				if (t.VerticalTitle)
				{
					StringFormat headerTextTransformation = new StringFormat(StringFormatFlags.DirectionVertical);
					// For PDF output the vertical text flag is used; otherwise the graphics is
					// rotated by -90 degrees about the cell's lower-left corner, inset by 2, so
					// the title reads bottom to top.
					if (args.Graphics.PDFPrinting)
						args.Graphics.DrawString(t.Title, HeaderFont, new SolidBrush(ForeColor), headerRect, headerTextTransformation);
					else
					{
						args.Graphics.TranslateTransform(headerRect.Left - 2, headerRect.Bottom - 2);
						args.Graphics.RotateTransform(-90);
						StringFormat format = StringFormat.GenericDefault;
						format.Alignment = StringAlignment.Near;
						format.LineAlignment = StringAlignment.Center;
						format.FormatFlags = StringFormatFlags.LineLimit;
						// After rotation the box is header height minus 4 long and column width
						// deep.
						args.Graphics.DrawString(t.Title, HeaderFont, new SolidBrush(ForeColor), new RectangleF(0, 0, headerRect.Height - 4, headerRect.Width), format);
						// Resetting the transform keeps the following header cells and rows from
						// being drawn rotated.
						args.Graphics.ResetTransform();
					}
				}
				else
				{
					StringFormat headerTextTransformation = new StringFormat();
					args.Graphics.DrawString(t.Title, HeaderFont, new SolidBrush(ForeColor), headerRect, headerTextTransformation);
				}
				
				args.Graphics.DrawRectangle(new Pen(new SolidBrush(Color.Black)), args.PrintRect.Left + x, args.PrintRect.Top, _columnWidths[t.Index], _headerHeight);
				x += _columnWidths[t.Index];
			}

			int y = 0;
			while (_currentRow < GetRowCount())
			{
				object dataItem = GetRow(_currentRow);
				// Rows not measured by CalcSize belong to the next page, so the loop stops here.
				if (!_rowHeights.ContainsKey(_currentRow))
				{
					break;
				}
				int cellHeight = (int)_rowHeights[_currentRow];
				// This mirrors the fit test in CalcSize, including letting the first row on a page
				// print even if it is too tall.
				if (_headerHeight + y + cellHeight > args.PrintRect.Height && y > 0)
				{
					break;
				}
				x = 0;
				foreach (ColumnInfo column in _columns)
				{
					string cellText;
					if (dataItem is DataRow)
					{
						if (((DataRow)dataItem).IsNull(column.Column))
							cellText = string.Empty;
						else
							cellText = ((DataRow)dataItem)[column.Column].ToString();
						if (this.FormatColumn != null)
						{
							FormatColumnEventArgs args2 = new FormatColumnEventArgs((DataRow)dataItem, column.Column, cellText);
							this.FormatColumn(args2);
							cellText = args2.Text;
						}
					}
					else
						cellText = ((string[])dataItem)[column.Index];

					Rectangle cellRect = new Rectangle(args.PrintRect.Left + x, args.PrintRect.Top + _headerHeight + y, _columnWidths[column.Index], cellHeight);
					int cellWidth = System.Convert.ToInt32(System.Math.Floor(args.Graphics.MeasureString(cellText, Font, _columnWidths[column.Index]).Width));
					RectangleF textRect;
					switch (column.Alignment)
					{
						case Alignment.Left:
							textRect = cellRect;
							break;
						case Alignment.Center:
							// The text is centred within the column: a 100-wide column with
							// 40-wide text is offset by 50 - 20 = 30. The division is integer
							// division.
							int leftRectangleHalf = args.PrintRect.Left + System.Convert.ToInt32(System.Math.Floor(System.Convert
									.ToDouble(_columnWidths[column.Index] / 2 - cellWidth / 2)));
							textRect = new Rectangle(leftRectangleHalf + x, args.PrintRect.Top + _headerHeight + y, _columnWidths[column.Index], cellHeight);
							break;
						case Alignment.Right:
							// The text is pushed right by the column width minus the text width,
							// e.g. 100 - 40 = 60.
							int rightRectangleHalf = args.PrintRect.Left + _columnWidths[column.Index] - System.Convert.ToInt32(System.Math.Floor(System.Convert
									.ToDouble(cellWidth)));
							textRect = new Rectangle(rightRectangleHalf + x, args.PrintRect.Top + _headerHeight + y, _columnWidths[column.Index], cellHeight);
							break;
						default:
							throw new System.Exception(T.U(104));
					}

					// White means no fill, so a column coloured White gets no background.
					if (column.Color != Color.White)
						args.Graphics.FillRectangle(new SolidBrush(column.Color), cellRect);
					args.Graphics.DrawString(cellText, Font, new SolidBrush(ForeColor), textRect);
					args.Graphics.DrawRectangle(new Pen(new SolidBrush(Color.Black)), cellRect);
					x += _columnWidths[column.Index];
				}
				y += cellHeight;
				_currentRow++;
			}

			// Completion is reported only once every row has been drawn; otherwise the element
			// continues on the next page.
			return new PrintResult(_currentRow == GetRowCount());
		}

		public override void ResetIndexes()
		{
			base.ResetIndexes();
			this._currentRow = 0;
		}

		#endregion
	}
}
