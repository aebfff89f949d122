/*
 * Prints a single block of text, optionally vertical, measured and drawn within the print area.
 * The width is limited to MaxWidth when that is set. CalcSize wraps the text to the available
 * width, rounds the size up, and applies MinWidth. Print measures the text the same way, shifts
 * the drawing area for centre or right alignment, and always reports the element as finished in a
 * single pass.
 */
using System;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;

namespace DalviLin.Printing
{
	public class TextElement : DocElement
	{
		internal Alignment _alignment = Alignment.Left;
		/// <summary>
		/// Left null until first read; the Font getter then creates a size-10 font.
		/// </summary>
		internal Font _font = null;
		internal int _maxWidth = 0;
		/// <summary>
		/// Zero or less means no minimum; the same applies to _maxWidth.
		/// </summary>
		internal int _minWidth = 0;
		internal bool _vertical = false;
		internal string _text = string.Empty;
		
		public TextElement()
		{
		}
		
		public TextElement(string text)
		{
			_text = text;
		}
		
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}
		
		public Font Font
		{
			get
			{
				if (_font == null)
					_font = new Font(T.U(8), 10);
				return _font;
			}
			set { _font = value; }
		}
		
		public bool Vertical
		{
			get { return _vertical; }
			set { _vertical = value; }
		}
		
		public int MinWidth
		{
			get { return _minWidth; }
			set { _minWidth = value; }
		}
		
		public int MaxWidth
		{
			get { return _maxWidth; }
			set { _maxWidth = value; }
		}
		
		public Alignment Alignment
		{
			get { return _alignment; }
			set { _alignment = value; }
		}

		#region DocElement abstract members

		public override Size CalcSize( PrintArgs args )
		{
			StringFormat format;
			if (this.Vertical)
				format = new StringFormat(StringFormatFlags.DirectionVertical);
			else
				format = new StringFormat();

			Rectangle availArea = args.PrintRect;
			
			// MaxWidth only narrows the area; a MaxWidth wider than the print area is ignored.
			if (this.MaxWidth > 0 && availArea.Width > this.MaxWidth)
				availArea.Width = this.MaxWidth;
			
			SizeF calcSize = args.Graphics.MeasureString(this.Text, this.Font, availArea.Width, format);

			this._calculatedSize = new Size(System.Convert.ToInt32(System.Math.Ceiling(calcSize.Width)),
					System.Convert.ToInt32(System.Math.Ceiling(calcSize.Height)));
			// MinWidth widens only the reported size; Print does not use it.
			if (this.MinWidth > 0 && this._calculatedSize.Width < this.MinWidth)
				this._calculatedSize.Width = this.MinWidth;
			
			return this._calculatedSize;
		}

		public override PrintResult Print( PrintArgs args )
		{
			StringFormat format;
			if (this.Vertical)
				format = new StringFormat(StringFormatFlags.DirectionVertical);
			else
				format = new StringFormat();

			base.Print(args);
			RectangleF availArea = args.PrintRect;
			
			if (this.MaxWidth > 0 && availArea.Width > this.MaxWidth)
				availArea.Width = this.MaxWidth;
			
			// The text is measured at the same width as in CalcSize, so wrapping matches the size
			// reported there.
			SizeF textSize = args.Graphics.MeasureString(this.Text, this.Font, (int)availArea.Width, format);

			switch (this.Alignment)
			{
				case Alignment.Left:
					break;
				case Alignment.Center:
					// The text is centred in the area: a 400-wide area with 100-wide text starts
					// 150 units in from the left.
					availArea = new RectangleF(availArea.Left + System.Convert.ToInt32(System.Math.Floor(availArea.Width / 2f
							- textSize.Width / 2f)), availArea.Top, availArea.Width, availArea.Height);
					break;
				case Alignment.Right:
					// The text's right edge is aligned with the area's right edge; the rectangle
					// keeps its full width.
					availArea = new RectangleF(availArea.Right - System.Convert.ToInt32(System.Math.Floor(textSize.Width)), availArea.Top,
							availArea.Width, availArea.Height);
					break;
			}

			args.Graphics.DrawString(this.Text, this.Font, new SolidBrush(ForeColor), availArea, format);
			// The text is never carried to another page, so the result is always finished.
			return new PrintResult(true);
		}

		#endregion
	}
}
