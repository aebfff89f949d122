/*
 * Places an image at a fixed size: CalcSize reports width and height whatever the space, and Print
 * draws the image scaled to that size at the area's top-left, completing in one call.
 */
using System.Drawing;

namespace DalviLin.Printing
{
  public class ImageElement : DocElement
  {
    internal int _height;
    internal System.Drawing.Image _image;
    internal int _width;
    public ImageElement(
      Image image,
      int width,
      int height)
      : base()
    {
      _image = image;
      _width = width;
      _height = height;
    }

    public override Size CalcSize(PrintArgs args)
    {
      _calculatedSize = new Size(_width, _height);
      return _calculatedSize;
    }

    public override PrintResult Print(PrintArgs args)
    {
      args.Graphics.DrawImage(_image, args.PrintRect.Left, args.PrintRect.Top, _width, _height);
      return new PrintResult(true);
    }
  }
}
