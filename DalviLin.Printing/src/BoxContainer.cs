/*
 * Lays out a framed box: title elements stacked at the top, then child elements below, with
 * padding inside and an optional border. CalcSize measures the box from currentIndex onward and
 * stores each child's size, and Print reads those stored sizes through CalculatedSize, so CalcSize
 * must run on the same state before Print. Print draws as many children as fit in the given
 * rectangle and advances currentIndex, so a box taller than a page carries on at the next call.
 * ResetIndexes rewinds it to the first child.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for BoxContainer.
	/// </summary>
	public class BoxContainer : ContainerElement
	{
		protected DocElementCollection		_titleElements = new DocElementCollection();
        /// <summary>
        /// Index of the next child in Elements to print. CalcSize starts from it and Print advances
        /// it, so it carries progress from one page to the next.
        /// </summary>
        internal int currentIndex = 0;
		internal int					_padding = 5;
        internal int                    _borderWidth = 1;
        /// <summary>
        /// Zero means the box takes the full width of the rectangle it is given.
        /// </summary>
        internal int                    _maxWidth = 0;

		#region Properties #############################################################
		public BoxContainer()
		{
		}

        public int Padding
        {
            get
            {
                return this._padding;
            }
            set
            {
                this._padding = value;
            }
        }

        public int BorderWidth
        {
            get
            {
                return this._borderWidth;
            }
            set
            {
                this._borderWidth = value;
            }
        }

        public int MaxWidth
        {
            get
            {
                return this._maxWidth;
            }
            set
            {
                this._maxWidth = value;
            }
        }

        public DocElementCollection TitleElements
	    {
	        get { return this._titleElements; }
	    }


		#endregion #### Properties #################################################

		#region Methods #################################################################

		public override Size CalcSize(PrintArgs args)
		{
            int maxWidth = this.MaxWidth;
            if (maxWidth == 0)
                maxWidth = args.PrintRect.Width;
			int i = this.currentIndex;
            // Width is fixed at maxWidth. Height starts as top plus bottom padding (5 + 5 = 10 by
            // default) and grows as children are measured.
            Size ret = new Size(maxWidth, this._padding * 2);
            PrintArgs elementArgs;
            Rectangle elementRect;
            // With 9000 already counted, the first Content element overflows any maxWidth under
            // 9000 and so opens a new line.
            int sameLineWidth = 9000;
		    int sameLineMaxHeight = 0;

			int currentY = args.PrintRect.Top + this.Padding;

            foreach (DocElement element in this.TitleElements)
            {
                element.ResetIndexes();
                elementRect = new Rectangle(args.PrintRect.Left + this.Padding, 
                    currentY, maxWidth - (this.Padding * 2), int.MaxValue);
                elementArgs = new PrintArgs(args.Graphics, elementRect);
                Size elementSize = element.CalcSize(elementArgs);
                ret.Height += elementSize.Height;
                currentY += elementSize.Height;
            }

			for (; i < this.Elements.Count; i++)
			{
				DocElement element = this.Elements[i];

                // A nested box or a page break moves the y position back to the top of the box. A
                // page break also closes the current line of Content elements.
                if (element.ElementType == ElementType.BoxContainer)
                    currentY = args.PrintRect.Top + this.Padding;
                else if (element.ElementType == ElementType.PageBreak)
                {
                    currentY = args.PrintRect.Top + this.Padding;
                    sameLineWidth = 9000;
                    sameLineMaxHeight = 0;
                }

                elementRect = new 
                    Rectangle(args.PrintRect.Left + this.Padding, 
                        currentY, maxWidth - (this.Padding * 2), Int32.MaxValue);


                elementArgs = new PrintArgs(args.Graphics, elementRect);

                Size botSize = element.CalcSize(elementArgs);

                // Content children share lines while their summed widths stay within maxWidth, and
                // the box grows only by the tallest child on each line. With maxWidth 500, a
                // 200x30 child opens a line (+30). A 250x40 child then fits (450) and adds only 40
                // - 30 = 10.
                if (element.ElementType == ElementType.Content)
                {
                    if (botSize.Width + sameLineWidth > maxWidth)
                    {
                        sameLineWidth = botSize.Width;
                        sameLineMaxHeight = botSize.Height;
                        ret.Height += botSize.Height; // lookeaheads, so height applies.
                    }
                    else
                    {
                        sameLineWidth += botSize.Width;
                        if (botSize.Height > sameLineMaxHeight)
                        {
                            ret.Height += botSize.Height - sameLineMaxHeight;
                            sameLineMaxHeight = botSize.Height;
                        }
                    }
                }
                else
                {
                    // Other element types stack at their full height.
                    ret.Height += botSize.Height;
                }
				
				currentY += botSize.Height;
			}

			_calculatedSize = ret;

			return _calculatedSize;
		}


		public override DocElement.PrintResult Print(PrintArgs args)
		{
			base.Print(args); // fills backcolor

            int maxWidth = this.MaxWidth;
            if (maxWidth == 0)
                maxWidth = args.PrintRect.Width;

			int currentY = args.PrintRect.Top + this.Padding;
			// Only the top padding is subtracted from the space for titles and children.
			int heightRemaining = args.PrintRect.Height - this.Padding;
            bool nextPaintAreaNeeded = false;
            bool pageBreak = false;


            foreach (DocElement ele in this.TitleElements)
            {
                Rectangle titleRect = new Rectangle(args.PrintRect.Left + this.Padding, 
                    currentY, maxWidth - (this.Padding * 2), heightRemaining);

                Size titleSize = ele.CalculatedSize;
                // Uses the size stored by the last CalcSize. Titles stop at the first that does
                // not fit.
                if (titleSize.Height > heightRemaining)
                {
                    break;
                }
                else
                {
                    if (titleSize.Height > heightRemaining)
                        titleSize.Height = heightRemaining;
                    currentY += titleSize.Height;
                    titleRect.Height = titleSize.Height;
                    heightRemaining -= titleSize.Height;

                    PrintArgs titleArgs = new PrintArgs(args.Graphics, titleRect);
                    ele.Print(titleArgs);
                }
            }


            
            while (this.currentIndex < this.Elements.Count && !pageBreak)
			{
                DocElement element = this.Elements[this.currentIndex];
                Rectangle elementRect = 
                    new Rectangle(args.PrintRect.Left + this.Padding,
                                  currentY,
                                  maxWidth - (this.Padding * 2),
                                  heightRemaining);

                Size elementSize = element.CalculatedSize;

                // An oversized child is deferred only when this call has already placed a child
                // and the child is taller than the whole rectangle or under 100 units remain.
                // Otherwise it is printed, cut to the remaining height, so every call places at
                // least one child.
                if (elementSize.Height > heightRemaining && nextPaintAreaNeeded && (elementSize.Height > (args.PrintRect.Height) || heightRemaining < 100))
                {
                    break;
                }
                else
                {
                    nextPaintAreaNeeded = true;

                    if (elementSize.Height > heightRemaining)
                        elementSize.Height = heightRemaining;
                
                    currentY += elementSize.Height;
                    elementRect.Height = elementSize.Height;
                    heightRemaining -= elementSize.Height;

                    PrintArgs elementArgs = new PrintArgs(args.Graphics, elementRect);
                    DocElement.PrintResult res = element.Print(elementArgs);
                    pageBreak = res.PageBreak;
                    // An unfinished child leaves currentIndex unchanged, so the next Print resumes
                    // it. A child reporting a page break stops the loop after being counted.
                    if (res.PrintCompleted)
                        this.currentIndex++;
                    else
                        break;
                }
			}

            if (this.BorderWidth > 0)
            {
                // The border spans the full height of the given rectangle and maxWidth across.
                Rectangle border = args.PrintRect;
                border.Width = maxWidth;
                args.Graphics.DrawRectangle(new Pen(new SolidBrush(this.ForeColor), this.BorderWidth), border);
            }

			// Completed only once every child is printed. The page-break flag of the last child
			// printed is passed up.
			return new DocElement.PrintResult(this.currentIndex == this.Elements.Count 
                , pageBreak);
		}

        public override void ResetIndexes()
        {
            this.currentIndex = 0;
            base.ResetIndexes();
        }
		#endregion#### Methods #################################################
	}
}
