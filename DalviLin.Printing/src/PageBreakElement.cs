/*
 * Forces a page break: the element claims the whole print area, fills it with BackColor, and
 * reports completion with a page break. Its PageBreak type lets HorizontalContainer skip it at a
 * page start.
 */
using System.Drawing;

namespace DalviLin.Printing
{
  public class PageBreakElement : DocElement
  {
    public PageBreakElement() : base()
    {
      _elementType = ElementType.PageBreak;
    }

    public override Size CalcSize(PrintArgs args)
    {
      _calculatedSize = new Size(args.PrintRect.Width, args.PrintRect.Height);
      return _calculatedSize;
    }

    public override PrintResult Print(PrintArgs args)
    {
      args.Graphics.FillRectangle(new SolidBrush(BackColor), args.PrintRect);
      return new PrintResult(true, true);
    }
  }
}
