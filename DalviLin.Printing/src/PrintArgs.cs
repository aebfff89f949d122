/*
 * Carries the graphics redirector and the printable rectangle that an element receives when
 * measured, such as SpacerElement.CalcSize.
 */
using System.Drawing;

namespace DalviLin.Printing
{
	public class PrintArgs
	{
		private GraphicsRedirector _graphics;
		private Rectangle _printRect;

		public PrintArgs(GraphicsRedirector graphics, Rectangle printRect)
		{
			_graphics = graphics;
			_printRect = printRect;
		}

		public GraphicsRedirector Graphics
		{
			get { return _graphics; }
		}
		public Rectangle PrintRect
		{
			get { return _printRect; }
		}
	}
}
