/*
 * Base class for everything placed in a document. It holds a type tag, colours, child elements and
 * the size stored by the latest CalcSize. The default CalcSize sums the widths and heights of all
 * children. The default Print only paints the background and reports completion.
 */
using System.Drawing;

namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for DocElement.
	/// </summary>
	public abstract class DocElement
	{
		protected ElementType _elementType;
		protected Size _calculatedSize;
		protected DocElementCollection _elements;
		internal Color _elementForColor;
		internal Color _elementBkColor;
		
		public DocElement()
		{
			this._elementBkColor = Color.White;
			this._elements = new DocElementCollection();
			// Subclasses overwrite this in their constructors, as ColumnBreakElement does.
			this._elementType = ElementType.Content;
			this._elementForColor = Color.Black;
		}

		public ElementType ElementType
		{
			get { return this._elementType; }
		}

		public Color BackColor
		{
			get{ return this._elementBkColor; }
			set{ this._elementBkColor = value; }
		}

		public Color ForeColor
		{
			get{ return this._elementForColor; }
			set{ this._elementForColor = value; }
		}

		internal Size CalculatedSize
		{
			get { return this._calculatedSize; }
		}

		public virtual  Size CalcSize(PrintArgs args)
		{
			Size ret = new Size(0, 0);
			foreach (DocElement ele in this._elements)
			{
				Size eleSize = ele.CalcSize(args);
				ret.Width += eleSize.Width;
				ret.Height += eleSize.Height;
			}
			_calculatedSize = ret;
			return ret;
		}

		public virtual  DocElement.PrintResult Print (PrintArgs args)
		{
			// White counts as no background, so nothing is filled.
			if (this.BackColor != Color.White)
				args.Graphics.FillRectangle(new SolidBrush(this.BackColor), args.PrintRect);
			return new DocElement.PrintResult(true);
		}

		public virtual void ResetIndexes()
		{
			foreach (DocElement ele in this._elements)
				ele.ResetIndexes();
		}

		/// <summary>
		/// PrintCompleted false means the element must print again on the next page. PageBreak asks
		/// the caller to end the current page.
		/// </summary>
		public struct PrintResult
		{
			public bool PageBreak;
			public bool PrintCompleted;

			public PrintResult(bool printCompleted, bool pageBreak)
			{
				this.PrintCompleted = printCompleted;
				this.PageBreak = pageBreak;
			}

			public PrintResult(bool printCompleted)
			{
				this.PrintCompleted = printCompleted;
				this.PageBreak = false;
			}
		}
	}
}
