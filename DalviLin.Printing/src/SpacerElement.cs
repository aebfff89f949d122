/*
 * Reserves blank space in a document, where a zero dimension stretches to fill the printable area.
 */
using System.Drawing;

namespace DalviLin.Printing
{
	public class SpacerElement : DocElement
	{
		private int _height;
		private int _width;

		private SpacerElement()
		{}

		public SpacerElement(int width, int height)
		{
			this._width = width;
			this._height = height;
		}

		public int Width
		{
			get { return this._width; }
			set { this._width = value; }
		}
		public int Height
		{
			get { return this._height; }
			set { this._height = value; }
		}

		public override System.Drawing.Size CalcSize(PrintArgs args)
		{
			int width = this.Width;
			// A width of 0 means the full printable width; for example, with a PrintRect width of
			// 700, the width becomes 700.
			if (width == 0)
				width = args.PrintRect.Width;
			int height  = this.Height;
			if (height == 0)
				height = args.PrintRect.Height;
			// The result is also stored in _calculatedSize for later use.
			this._calculatedSize = new System.Drawing.Size(width, height);
			return _calculatedSize;
		}
	}
}
