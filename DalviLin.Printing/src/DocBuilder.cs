/*
 * Drives a paginated print job over a list of top-level elements, writing to a printer or a PDF
 * file through a DocumentAdapter. The adapter raises three events in turn. BeginPrint rewinds all
 * progress, QueryPageSettings applies Margins, and PrintPage fires once per page. Each PrintPage
 * draws an optional header and gutter element, then measures each element with CalcSize before
 * printing it. elementIndex and pageNum persist between calls, so the next page resumes where this
 * one stopped. The same handler also skips pages before a requested range and restarts the
 * document for extra copies.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for DocBuilder.
	/// </summary>
	public class DocBuilder
	{
		/// <summary>
		/// Progress kept across PrintPage calls: the next top-level element and the pages produced
		/// so far.
		/// </summary>
		internal int            elementIndex = 0, pageNum = 0;
        internal bool           _buildForPreview = false;
		internal int            _spacing = 20;
		internal string         _pageHeader = string.Empty;
		internal DocumentAdapter _docAdapter;
		/// <summary>
		/// Copies counted so far in this job. Reset by Document_BeginPrint.
		/// </summary>
		internal int            _copiesPrinted = 0;
		internal DocElementCollection _elements = new DocElementCollection();

        // page header properties
        internal Font           _headerFont;
        internal Alignment      _headerAlignment = Alignment.Center;
        public Margins          Margins;
        /// <summary>
        /// Printed at the top of every page, below the header and before other elements.
        /// </summary>
        public DocElement       HeaderGutterElement = null;
		
        public DocBuilder()
        {
            
			this._buildForPreview = false;
			this._headerAlignment = Alignment.Center;
			this._headerFont = new Font(T.U(8), 8);
			this._pageHeader = string.Empty;
			this._spacing = 20;
			this._elements = new DocElementCollection();


            // Both constructors attach the same three handlers; only the adapter type differs.
            this._docAdapter = new PrintDocumentAdapter();

            this._docAdapter.BeginPrint += 
                new System.Drawing.Printing.PrintEventHandler(this.Document_BeginPrint);
            this._docAdapter.QueryPageSettings += 
                new DalviLin.Printing.RedirectedQueryPageSettingsEventHandler(this.Document_QueryPageSettings);
            this._docAdapter.PrintPage +=
                new RedirectedPrintPageEventHandler(this.Document_PrintPage);
            // Margins are in hundredths of an inch, so 100 is one inch on each side.
            this.Margins = new Margins(100, 100, 100, 100);
        }

        public DocBuilder(string pdfFilename)
        {
            
			this._buildForPreview = false;
			this._headerAlignment = Alignment.Center;
			this._headerFont = new Font(T.U(8), 8);
			this._pageHeader = string.Empty;
			this._spacing = 20;
			this._elements = new DocElementCollection();

            // Output goes to the named PDF file instead of a printer.
            this._docAdapter = new PDFDocumentAdapter(pdfFilename);

            this._docAdapter.BeginPrint += 
                new System.Drawing.Printing.PrintEventHandler(this.Document_BeginPrint);
            this._docAdapter.QueryPageSettings += 
                new DalviLin.Printing.RedirectedQueryPageSettingsEventHandler(this.Document_QueryPageSettings);
            this._docAdapter.PrintPage +=
                new RedirectedPrintPageEventHandler(this.Document_PrintPage);
            this.Margins = new Margins(100, 100, 100, 100);
        }

		public DocumentAdapter Document
		{
			get{ return this._docAdapter; }
		}

		public bool BuildForPreview
		{
			get{ return this._buildForPreview; }
			set{ this._buildForPreview = value; }
		}

		public int Spacing
		{
			get{ return this._spacing; }
			set{ this._spacing = value; }
		}

		public string PageHeader
		{
			get{ return this._pageHeader; }
			set{ this._pageHeader = value; }
		}

		public Font HeaderFont
		{
			get{ return this._headerFont; }
			set{ this._headerFont = value; }
		}

		public Alignment HeaderAlignment
		{
			get{ return this._headerAlignment; }
			set{ this._headerAlignment = value; }
		}

		public DocElementCollection Elements
		{
			get{ return this._elements; }
		}

		private void Document_QueryPageSettings(object sender, RedirectedQueryPageSettingsEventArgs ev)
		{
			ev.PageSettings.Margins = this.Margins;
		}

		private Rectangle GetReverseRectangle(Rectangle pageBounds, int height, int usage)
		{
			// Anchors the rectangle's top where free space begins: height is the space still free
			// at the page bottom and usage is the rectangle's own height. Example: top 100, page
			// height 900, 600 free gives top 100 + 300 = 400.
			return new Rectangle(pageBounds.Left, pageBounds.Top+(pageBounds.Height-height), pageBounds.Width, usage);
		}

		private void Document_PrintPage(object sender, RedirectedPrintPageEventArgs ev)
		{
			this.pageNum++;

			try
			{
				Rectangle pageBounds;
				// Preview uses the margin bounds as given. Printing shifts them by the printer's
				// hard margins (see Page).
				if (this.BuildForPreview)
					pageBounds = ev.MarginBounds;
				else
					pageBounds = Page.GetUnshiftedMarginBounds(ev);

				// Page breaks left at the start of a page are skipped, since the page is already
				// new.
				while (this.elementIndex < this._elements.Count)
				{
					DocElement element = this._elements[this.elementIndex];
					if (element.ElementType == ElementType.PageBreak)
						this.elementIndex++;
					else
						break;
				}
				int headerSize = 0;
				if (this._pageHeader != string.Empty)
				{
					// The token T.U(9) in the header text is replaced with the current page
					// number.
					string headerString = this._pageHeader.Replace(T.U(9), this.pageNum.ToString());
					SizeF headerSizeF = ev.Graphics.MeasureString(headerString, this.HeaderFont, pageBounds.Width);
					// The header's measured height plus 20 units is taken from the page.
					headerSize = Convert.ToInt32(Math.Ceiling(headerSizeF.Height)) + 20;
					int headerLeft = pageBounds.Left;
					if (this.HeaderAlignment == Alignment.Center)
						headerLeft = pageBounds.Left + Convert.ToInt32(Math.Ceiling(pageBounds.Width/2 - headerSizeF.Width/2));
					else if (this.HeaderAlignment == Alignment.Right)
						headerLeft = pageBounds.Right - Convert.ToInt32(Math.Ceiling(headerSizeF.Width));
					ev.Graphics.DrawString(headerString, this.HeaderFont, new SolidBrush(Color.Black)
						, headerLeft, pageBounds.Top);

				}


				bool pageLocked = false;

				int heightRemaining = pageBounds.Height - headerSize;

                // do gutter element
                if (this.HeaderGutterElement != null)
                {
                    Rectangle gutterRect = this.GetReverseRectangle(pageBounds,
                        heightRemaining, heightRemaining);
                    PrintArgs gutterArgs = new PrintArgs(ev.Graphics, gutterRect);
                    // The gutter is measured against all free space and then printed in a
                    // rectangle of exactly its height. That height plus Spacing is taken from the
                    // page.
                    int gutterHeight = this.HeaderGutterElement.CalcSize(gutterArgs).Height;
                    gutterRect = this.GetReverseRectangle(pageBounds, heightRemaining, gutterHeight);
                    gutterArgs = new PrintArgs(ev.Graphics, gutterRect);
                    this.HeaderGutterElement.Print(gutterArgs);
                    heightRemaining -= gutterHeight;
                    heightRemaining -= this.Spacing;
                }


				while (this.elementIndex < this._elements.Count)
				{
					// We need to figure out how much of each item on the page to print.  So we initially set the rectangle
					// to the whole remaining area, calc the element size and create a new rect based on that size.  We then print.
					Rectangle maxPageR = this.GetReverseRectangle(pageBounds, heightRemaining, heightRemaining);
					PrintArgs boundsArgs = new PrintArgs(ev.Graphics, maxPageR);

					// Each element is measured in the free space first and printed only if its
					// height fits.
					int usage = this._elements[this.elementIndex].CalcSize(boundsArgs).Height;

					if (usage <= heightRemaining)
					{
						pageLocked = true;
						Rectangle r = this.GetReverseRectangle(pageBounds, heightRemaining, usage);
						PrintArgs paintArgs = new PrintArgs(ev.Graphics, r);
						DocElement.PrintResult res = this._elements[this.elementIndex].Print(paintArgs);
						if (res.PrintCompleted)
						{
							this.elementIndex++;
							// A page break ends the page, unless it came from the last element.
							if (res.PageBreak && this.elementIndex < this._elements.Count)
							{
								ev.HasMorePages = true;
								return;
							}
						}
						else
						{
							// An element that printed only in part continues on the next page.
							ev.HasMorePages = true;
							return;
						}

						heightRemaining -= usage;
						heightRemaining -= this.Spacing;
						if (heightRemaining <= 0)
						{
							break; // get out of loop, no reason to check next element.
						}
					}
					else
						break;
				} // end while elementIndex < elements.Count

				// If not even the first element fits, it is printed anyway into all remaining
				// space, so each page makes progress.
				if (pageLocked == false && this.elementIndex < this._elements.Count)
				{
					// try again with a single element, no spacing issues.
					Rectangle r = this.GetReverseRectangle(pageBounds, heightRemaining, heightRemaining);
					PrintArgs paintArgs = new PrintArgs(ev.Graphics, r);
					DocElement.PrintResult res = this._elements[this.elementIndex].Print(paintArgs);
					if (res.PrintCompleted)
						this.elementIndex++;
					else 
					{
						ev.HasMorePages = true;
						return;
					}
				}

				ev.HasMorePages = (this.elementIndex < this._elements.Count); // more elements exist, keep going.
			}
			finally
			{
				// With a page range set, pages before FromPage are drawn and then wiped. This
				// method then calls itself to draw the next page on the same surface, so skipped
				// pages never reach the output. Reaching ToPage ends the job.
				if (ev.PageSettings.PrinterSettings.FromPage > 0 
					&& ev.PageSettings.PrinterSettings.ToPage >= ev.PageSettings.PrinterSettings.FromPage)
				{

					if (this.pageNum < ev.PageSettings.PrinterSettings.FromPage)
					{
						ev.Graphics.Clear(System.Drawing.Color.White);
						this.Document_PrintPage(sender, ev);
					}
					if (this.pageNum == ev.PageSettings.PrinterSettings.ToPage)
						ev.HasMorePages = false;

				}

				// The first finished pass counts MaximumCopies, at least 1, and later ones count 1
				// each; a printer that reports none (Mono without printers) would otherwise restart
				// forever. While the count is below Copies, the document restarts from page 1 in the
				// same job.
				if (ev.HasMorePages == false)
				{
					if (this._copiesPrinted == 0)
						this._copiesPrinted += Math.Max(1, ev.PageSettings.PrinterSettings.MaximumCopies);
					else
						this._copiesPrinted++;
					if (this._copiesPrinted < ev.PageSettings.PrinterSettings.Copies)
					{
						this.ResetIndexes();
						ev.HasMorePages = true;
					}
				}

			}
		}

		/// <summary>
		/// Rewinds the page count, the element position and each element's own progress.
		/// </summary>
		private void ResetIndexes()
		{
			this.pageNum = 0;
			this.elementIndex = 0;
			foreach (DocElement ele in this.Elements)
				ele.ResetIndexes();
		}

		private void Document_BeginPrint(object sender, 
			System.Drawing.Printing.PrintEventArgs ev)
		{
			this._copiesPrinted = 0;
			this.ResetIndexes();
		}

		private class Page
		{
			/// <summary>
			/// GetDeviceCaps indexes for the physical offset of the printable area, in device
			/// units.
			/// </summary>
			internal const int PHYSICALOFFSETX = 112;
			internal const int PHYSICALOFFSETY = 113;

			[DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
			private static extern int GetDeviceCaps(IntPtr hdc, int index);

			private Page()
			{
			}

			public static Rectangle GetUnshiftedMarginBounds(RedirectedPrintPageEventArgs ev)
			{
				// PDF output has no device context to query, so the margin bounds are returned
				// unchanged.
				if (!ev.Graphics.PDFPrinting)
				{
					IntPtr hdc = ev.Graphics.GetHdc();
					int offsetX = GetDeviceCaps(hdc, PHYSICALOFFSETX);
					int offsetY = GetDeviceCaps(hdc, PHYSICALOFFSETY);
					ev.Graphics.ReleaseHdc(hdc);
					// Converts device units to hundredths of an inch. Example: 50 units at 600 dpi
					// gives ceil(8.33) = 9.
					offsetX = Convert.ToInt32(Math.Ceiling(offsetX * 100d / ev.Graphics.DpiX));
					offsetY = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(offsetY * 100d / ev.Graphics.DpiY)));
					Rectangle bounds = ev.MarginBounds;
					// The margin bounds move up and left by the printer's hard margin.
					bounds.Offset(-offsetX, -offsetY);
					return bounds;
				}
				else
					return ev.MarginBounds;
			}
		}
	}
}
