using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace DalviLin.Printing
{
  /// <summary>
  /// Writes the pages that PDFDocumentAdapter prints into a PDF file, through PDFsharp. Drawing
  /// calls take page units, at the page's printer resolution from its top-left corner, like the
  /// printer Graphics they stand in for; text arrives already broken into lines.
  /// </summary>
  public class PDFWriter
  {
    internal string _fileName;
    internal PdfDocument _document = new PdfDocument();
    internal XGraphics _graphics;
    internal double _pointsPerUnit;

    static PDFWriter()
    {
      // Report fonts are the system's: PDFsharp reads them from Windows; elsewhere (Mono) it
      // draws with the fonts it ships.
      GlobalFontSettings.UseWindowsFontsUnderWindows = true;
      GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
    }

    public PDFWriter(string fileName)
    {
      _fileName = fileName;
    }

    /// <summary>
    /// Starts a page the size of the page settings' bounds, in their resolution.
    /// </summary>
    public void NewPage(PageSettingsAdapter pageSettings)
    {
      if (_graphics != null)
        _graphics.Dispose();
      _pointsPerUnit = 72.0 / pageSettings.PrinterResolution.X;
      PdfPage page = _document.AddPage();
      page.Width = XUnit.FromPoint(pageSettings.Bounds.Width * _pointsPerUnit);
      page.Height = XUnit.FromPoint(pageSettings.Bounds.Height * _pointsPerUnit);
      _graphics = XGraphics.FromPdfPage(page);
      _graphics.ScaleTransform(_pointsPerUnit);
    }

    /// <summary>
    /// Draws one line of text from the top-left corner of rect; vertical text runs downwards.
    /// </summary>
    public void DrawString(string text, Font font, Brush brush, RectangleF rect, StringFormat stringFormat)
    {
      // Both font styles number Bold, Italic, Underline and Strikeout alike.
      XFont pdfFont = new XFont(font.FontFamily.Name, font.SizeInPoints / _pointsPerUnit, (XFontStyleEx)font.Style);
      XPoint origin = new XPoint(rect.X, rect.Y);
      XGraphicsState state = _graphics.Save();
      if ((stringFormat.FormatFlags & StringFormatFlags.DirectionVertical) == StringFormatFlags.DirectionVertical)
      {
        // Turned a quarter clockwise about the line's top-right corner, the line fills the
        // font height to the right of rect.X.
        origin.X += font.Height;
        _graphics.RotateAtTransform(90, origin);
      }
      _graphics.DrawString(text, pdfFont, ToPdfBrush(brush), origin, XStringFormats.TopLeft);
      _graphics.Restore(state);
    }

    public void FillRectangle(Brush brush, Rectangle rect)
    {
      FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
    }

    public void FillRectangle(Brush brush, int x, int y, int width, int height)
    {
      _graphics.DrawRectangle(ToPdfBrush(brush), x, y, width, height);
    }

    public void DrawRectangle(Pen pen, Rectangle rect)
    {
      DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
    }

    public void DrawRectangle(Pen pen, int x, int y, int width, int height)
    {
      _graphics.DrawRectangle(ToPdfPen(pen), x, y, width, height);
    }

    public void DrawLine(Pen pen, int x1, int y1, int x2, int y2)
    {
      _graphics.DrawLine(ToPdfPen(pen), x1, y1, x2, y2);
    }

    /// <summary>
    /// The image goes into the file as PNG.
    /// </summary>
    public void DrawImage(Image image, int x, int y, int width, int height)
    {
      MemoryStream png = new MemoryStream();
      image.Save(png, ImageFormat.Png);
      png.Position = 0;
      _graphics.DrawImage(XImage.FromStream(png), x, y, width, height);
    }

    /// <summary>
    /// Saves the file; a document that printed no page gets one empty page.
    /// </summary>
    public void Close()
    {
      if (_graphics != null)
        _graphics.Dispose();
      _graphics = null;
      if (_document.PageCount == 0)
        _document.AddPage();
      _document.Save(_fileName);
    }

    private static XColor ToPdfColor(Color color)
    {
      return XColor.FromArgb(color.A, color.R, color.G, color.B);
    }

    private static XBrush ToPdfBrush(Brush brush)
    {
      return new XSolidBrush(ToPdfColor(((SolidBrush)brush).Color));
    }

    private static XPen ToPdfPen(Pen pen)
    {
      return new XPen(ToPdfColor(pen.Color), pen.Width);
    }
  }
}
