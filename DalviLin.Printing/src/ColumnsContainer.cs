/*
 * Flows child elements down a fixed number of side-by-side columns. It moves to the next column
 * when one fills or a ColumnBreak element is met, and supports optional per-column widths,
 * background colours and separator lines. CalcSize and Print walk the columns the same way.
 * CalcSize reports the height of the tallest column filled. Print draws the children and advances
 * _currentIndex, so content that does not fit resumes in the first column on the next call. A
 * PageBreak element ends the layout for the current page.
 */
using System;
using System.Drawing;

namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for ColumnsContainer.
	/// </summary>
	public class ColumnsContainer : ContainerElement
	{
		internal int                _columns;
		internal ColBackColors      _colBackColors = new ColBackColors();
		internal int                _colSpacing = 10;
		internal ColWidths			_colWidths = new ColWidths();
		/// <summary>
		/// Index of the next child to print. It is shared by CalcSize and Print and rewound by
		/// ResetIndexes.
		/// </summary>
		internal int                _currentIndex = 0;
		internal int				_lineWidth = 0;
		/// <summary>
		/// Vertical gap charged after each child within a column. ColSpacing is the horizontal gap
		/// between columns.
		/// </summary>
		internal int				_spacing = 20;

		public ColumnsContainer(int columns)
		{
			_columns = columns;
		}

		public int Columns
		{
			get{ return _columns; }
		}

		public int Spacing
		{
			get{ return _spacing; }
			set{ _spacing = value; }
		}

		public int ColSpacing
		{
			get{ return this._colSpacing; }
			set{ this._colSpacing = value; }
		}

		public ColWidths ColWidths
		{
			get{ return this._colWidths; }
		}

		public ColBackColors ColBackColors
		{
			get{ return this._colBackColors; }
		}

		public int SeparatorLineWidth
		{
			get{ return this._lineWidth; }
			set{ this._lineWidth = value; }
		}

        public override void ResetIndexes()
        {
            base.ResetIndexes();
            this._currentIndex = 0;
        }

		public override Size CalcSize(PrintArgs args)
		{
            // Leading page breaks are consumed here in CalcSize, so the Print that follows starts
            // at the first real element.
            while (this._currentIndex < this._elements.Count)
            {
                DocElement col_ele = this._elements[this._currentIndex];
                if (col_ele.ElementType == ElementType.PageBreak)
                    this._currentIndex++;
                else
                    break;
            }

			// Despite the name, this is an index into Elements, advanced as children are measured.
			int curCol = this._currentIndex;
			int height = args.PrintRect.Height;
			int xStart = args.PrintRect.Left;
			int maxHeight = 0;

			for (int col = 1; col <= this.Columns; col++)
			{
				// A width of 0 (the default) is computed. The last column takes whatever remains
				// up to the right edge. Any other column gets an equal share of the width left
				// after fixed widths and gaps. Example: 620 wide, 3 columns, ColSpacing 10, none
				// fixed gives (620 - 20 - 0) / 3 = 200.
				int colWidth = this._colWidths[col-1];
				if (colWidth == 0)
				{
					if (col == this.Columns)
					{
						colWidth = args.PrintRect.Right - xStart;
					}
					else
					{
						int setColWidths = 0;
						int setWidth = 0;
						for (int i = 1; i <= this.Columns; i++)
							if (this.ColWidths[i-1] > 0) 
							{
								setColWidths++;
								setWidth += this.ColWidths[i-1];
							}
						colWidth = (args.PrintRect.Width - ((this.Columns-1) * this.ColSpacing)
							- setWidth) / (this.Columns - setColWidths);
					}
				}

				bool thisColumnFull = false;
				// height is the space still free in this column, starting from the full rectangle.
				height = args.PrintRect.Height;
				while (curCol < this.Elements.Count) 
				{
					DocElement ele = this.Elements[curCol];
                    if (ele.ElementType == ElementType.PageBreak)
                    {
                        // A page break claims the whole rectangle, so nothing else follows this
                        // container on the page.
                        return new Size(args.PrintRect.Width, args.PrintRect.Height);
                    }

					// The next child starts just below the space already used in this column.
					int yStart = args.PrintRect.Top + args.PrintRect.Height - height;
					Rectangle eleRect = new Rectangle(xStart, yStart, colWidth, height);
					PrintArgs eleArgs = new PrintArgs(args.Graphics, eleRect);
					int eleSize = ele.CalcSize(eleArgs).Height; 

					if (eleSize <= height && ele.ElementType != ElementType.ColumnBreak)
					{
						thisColumnFull = true;
						curCol++;
						height -= eleSize;
					}
                    else if (ele.ElementType == ElementType.ColumnBreak)
                    {
                        // A column break records the column's used height, is consumed and ends
                        // the column.
                        if ((args.PrintRect.Height - height) > maxHeight)
                            maxHeight = args.PrintRect.Height - height;
                        curCol++;
                        break;
                    }
					else 
					{
						// A child that does not fit is still taken when the column is empty, so no
						// column is left blank. Otherwise it waits for the next column.
						if (thisColumnFull == false)
							curCol++;
						if (height < 0)
							height = 0;
						if (args.PrintRect.Height - height > maxHeight)
							maxHeight = args.PrintRect.Height - height;
						break;
					}

					// If the spacing after a fitted child overdraws the column, the column counts
					// as full.
					height -= this.Spacing;
					if (height < 0)
					{
						height = 0;
						if (args.PrintRect.Height - height > maxHeight)
							maxHeight = args.PrintRect.Height - height;
						break;
					}
				} // while curCol < this.Elements.Count

				if (args.PrintRect.Height - height > maxHeight)
					maxHeight = args.PrintRect.Height - height;

				// Stops early once all children are placed, so unused columns add nothing.
				if (curCol == this.Elements.Count)
				{
					break; // no more elements to process
				}

				xStart += (colWidth + this.ColSpacing);
			}

			if (maxHeight == 0)
				maxHeight = args.PrintRect.Height - height;

			_calculatedSize = new Size(args.PrintRect.Width, maxHeight);
			return _calculatedSize;
		}

		public override DocElement.PrintResult Print(PrintArgs args)
		{
			base.Print(args); // fills backcolor
			bool pageBreak = false;

			int height = args.PrintRect.Height;
			int xStart = args.PrintRect.Left;
			for (int currentCol = 1; currentCol <= Columns; currentCol++)
			{
				int colWidth = this._colWidths[currentCol - 1];
				if (colWidth == 0)
				{
					if (currentCol == Columns)
					{
						colWidth = args.PrintRect.Right - xStart;
					}
					else
					{
						int setColWidths = 0;
						int setWidth = 0;
						for (int i = 1; i <= this.Columns; i++)
							if (this.ColWidths[i-1] > 0) 
							{
								setColWidths++;
								setWidth += this.ColWidths[i-1];
							}
						colWidth = (args.PrintRect.Width - ((this.Columns-1) * this.ColSpacing)
							- setWidth) / (this.Columns - setColWidths);
					}
				}

				// backcolor
				Color bkColor = this._colBackColors[currentCol-1];
				// The fill reaches halfway into the gap towards the next column.
				if (bkColor != Color.Transparent)
					args.Graphics.FillRectangle(new SolidBrush(bkColor), xStart, args.PrintRect.Top
						, colWidth + (this.ColSpacing / 2), args.PrintRect.Height);


				bool thisColumnFull = false;
				height = args.PrintRect.Height;
				while (this._currentIndex < Elements.Count) 
				{
					DocElement ele = Elements[this._currentIndex];
					if (ele.ElementType == ElementType.PageBreak)
					{
						this._currentIndex++;
						// The page break is consumed and ends this page. The result reports
						// completion only if it was the last child, and carries no page-break
						// flag.
						return new DocElement.PrintResult(this._currentIndex == Elements.Count);
					}

					int yStart = args.PrintRect.Top + args.PrintRect.Height - height;

					Rectangle eleRect = new Rectangle(xStart, yStart, colWidth, height);
					PrintArgs eleArgs = new PrintArgs(args.Graphics, eleRect);
					int eleSize = ele.CalcSize(eleArgs).Height; 
					if (eleSize <= height && ele.ElementType != ElementType.ColumnBreak)
					{
						// The child is printed in a rectangle cut to its measured height.
						eleRect = new Rectangle(xStart, yStart, colWidth, eleSize);
						eleArgs = new PrintArgs(args.Graphics, eleRect);

						thisColumnFull = true;
						DocElement.PrintResult res = ele.Print(eleArgs);
						height -= eleSize;
						pageBreak = res.PageBreak;
						if (res.PrintCompleted)
							this._currentIndex++;
						else
							break;
						if (pageBreak)
							break;
					}
                    else if (ele.ElementType == ElementType.ColumnBreak)
                    {
                        this._currentIndex++;
                        break;
                    }
					else 
					{
						// An oversized child in an empty column is printed into the column's whole
						// remaining rectangle rather than left behind.
						if (thisColumnFull == false)
						{
							DocElement.PrintResult res = ele.Print(eleArgs);
							pageBreak = res.PageBreak;
							if (res.PrintCompleted)
								this._currentIndex++;
							else
								break;
							if (pageBreak)
								break;
						}
						if (height < 0)
							height = 0;
						break;
					}

					height -= this.Spacing;
					if (height < 0)
					{
						break;
					}
				} // while _currentIndex < Elements.Count

				if (this.SeparatorLineWidth > 0 && currentCol < this.Columns)
				{
					// The separator sits mid-gap between this column and the next, and none is
					// drawn after the last column.
					int x = xStart + colWidth + (this.ColSpacing / 2);
					args.Graphics.DrawLine(new Pen(new SolidBrush(this.ForeColor)
						, this.SeparatorLineWidth)
						, x, args.PrintRect.Top - 1, x, args.PrintRect.Bottom);
				}

				// Stops at the last child or when a child asked for a page break. Otherwise the
				// next column starts ColSpacing to the right.
				if (this._currentIndex == Elements.Count || pageBreak)
				{
					break;
				}

				xStart += (colWidth + this.ColSpacing);

			} // for currentCol = 1; currentCol <= Columns; currentCol++

			return new DocElement.PrintResult(this._currentIndex == Elements.Count, pageBreak);
		}
	}
}
