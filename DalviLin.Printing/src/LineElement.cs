/*
 * Draws a horizontal rule: the element claims the full print width and Height units, and Print
 * draws a line Height thick along the area's top edge in ForeColor.
 */
using System.Drawing;

namespace DalviLin.Printing
{
  public class LineElement : DocElement
  {
    /// <summary>
    /// Line thickness, 1 by default; it is also the height the element claims.
    /// </summary>
    internal int _height = 1;
    public LineElement() : base()
    {
    }

    public int Height
    {
      get
      {
        return _height;
      }
      set
      {
        _height = value;
      }
    }

    public override Size CalcSize(PrintArgs args)
    {
      _calculatedSize = new Size(args.PrintRect.Width, Height);
      return _calculatedSize;
    }

    public override PrintResult Print(PrintArgs args)
    {
      args.Graphics.DrawLine(new Pen(new SolidBrush(ForeColor), Height), args.PrintRect.Left, args.PrintRect.Top, args.PrintRect.Right, args.PrintRect.Top);
      return new PrintResult(true);
    }
  }
}
