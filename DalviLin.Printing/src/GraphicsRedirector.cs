/*
 * Sends a page's drawing calls either straight to a GDI+ Graphics or, when a PDFWriter is
 * supplied, to that writer. Measuring, DPI, Clear and device-context calls always go to the
 * Graphics. PDFPrinting and every drawing method pick the route by checking whether the writer is
 * null, so the route is fixed at construction. In PDF mode DrawString breaks text into lines
 * itself: it splits on line breaks, measures each line on the Graphics, and cuts over-long lines
 * with a binary search over prefix widths. Each piece goes to the writer one line lower, or one
 * line to the right for vertical text, and transform calls throw.
 */
using System;
using System.Drawing;

namespace DalviLin.Printing
{
  public class GraphicsRedirector
  {
    /// <summary>
    /// Used for every measurement, and for drawing only when _pdfWriter is null.
    /// </summary>
    internal Graphics _targetGraphics;
    /// <summary>
    /// Stays null when the one-argument constructor is used; any non-null value switches all
    /// drawing to the writer.
    /// </summary>
    internal PDFWriter _pdfWriter;
    public GraphicsRedirector(Graphics graphics, PDFWriter pdfWriter)
    {
      _targetGraphics = graphics;
      _pdfWriter = pdfWriter;
    }

    public GraphicsRedirector(Graphics graphics)
    {
      _targetGraphics = graphics;
    }

    public bool PDFPrinting
    {
      get
      {
        return _pdfWriter != null;
      }
    }

    public float DpiX
    {
      get
      {
        return _targetGraphics.DpiX;
      }
    }
    public float DpiY
    {
      get
      {
        return _targetGraphics.DpiY;
      }
    }

    public SizeF MeasureString(string text, Font font, int width)
    {
      // Uses the same GenericTypographic format as the default DrawString overloads, so measured
      // widths match drawn ones.
      return _targetGraphics.MeasureString(text, font, width, StringFormat.GenericTypographic);
    }

    public SizeF MeasureString(string text, Font font, int width, StringFormat stringFormat)
    {
      return _targetGraphics.MeasureString(text, font, width, stringFormat);
    }

    public void DrawString(string text, Font font, SolidBrush brush, float x, float y)
    {
      // In PDF mode the point becomes a rectangle of float.MaxValue size, so the wrapping overload
      // never finds a line too wide and only splits at line breaks.
      if (_pdfWriter != null)
        DrawString(text, font, brush, new RectangleF(x, y, float.MaxValue, float.MaxValue));
      else
        _targetGraphics.DrawString(text, font, brush, x, y, StringFormat.GenericTypographic);
    }

    public void DrawString(string text, Font font, SolidBrush brush, RectangleF rect)
    {
      DrawString(text, font, brush, rect, StringFormat.GenericTypographic);
    }

    private int GetTextWidth(Font font, int charIndex, string text)
    {
      // Measures text[0..charIndex], which is charIndex + 1 characters; charIndex must be below
      // text.Length or Substring throws.
      string str = text.Substring(0, charIndex + 1);
      // Wrapping the prefix in dashes keeps its trailing spaces inside the measured string, which
      // GenericTypographic would otherwise leave out of the width; the width of a lone "--" is
      // then subtracted.
      SizeF size1 = _targetGraphics.MeasureString("--" + str + "--", font, new SizeF(int.MaxValue, int.MaxValue), StringFormat.GenericTypographic);
      SizeF size2 = _targetGraphics.MeasureString("--", font, new SizeF(int.MaxValue, int.MaxValue), StringFormat.GenericTypographic);
      return (int)Math.Round(size1.Width - size2.Width);
    }
    /// <returns>Number of characters that are "printable"</returns>
    private int GetCharacterIndex(Font font, int pdfHeight, string text)
    {
      // Binary search over prefix end indexes 0 to text.Length - 1 for where GetTextWidth crosses
      // pdfHeight, which callers pass as the room along a line (width for horizontal text, height
      // for vertical); empty text yields 0.
      if (text.Length == 0) return 0;
      int height;

      int minCharWidth = 0;
      int charIndex;
      int maxCharWidth = text.Length - 1;
      do
      {
        // The midpoint is rounded up: with min 0 and max 3 the first test is index 2.
        charIndex = minCharWidth + ((maxCharWidth - minCharWidth) / 2 + (maxCharWidth - minCharWidth) % 2);
        height = GetTextWidth(font, charIndex, text);
        // Too wide moves the upper bound below the index, too narrow moves the lower bound above
        // it, and an exact match stops the search with min set to that index.
        if (height > pdfHeight)
          maxCharWidth = charIndex - 1;
        else if (height < pdfHeight)
          minCharWidth = charIndex + 1;
        else
        {
          minCharWidth = charIndex;
          break;
        }
      } while (minCharWidth <= maxCharWidth);

      // Both exits return min - 1. Example: prefix widths 10, 20, 30, 40 with a limit of 25 test
      // index 2 (30, max becomes 1), then index 1 (20, min becomes 2), and return 1; an exact
      // match at index 2 also returns 1.
      return minCharWidth - 1;
    }

    public void DrawString(string text, Font font, SolidBrush brush, RectangleF rect, StringFormat stringFormat)
    {
      // Null text draws nothing in either mode.
      if (text == null)
        return;
      if (_pdfWriter != null)
      {
        // Vertical text swaps the axes: lines are measured against rect.Height and stacked
        // rightward, with rect.Width as the room across lines.
        if ((stringFormat.FormatFlags & StringFormatFlags.DirectionVertical) == StringFormatFlags.DirectionVertical)
        {
          float remainingHeight = rect.Width;
          float xPos = rect.Left;
          float fullLineHeight = font.Height;
          // Each tab becomes two \xb characters and every \n becomes \r, so one Split on \r breaks
          // at either character; a \r\n pair becomes two \r and yields an extra empty piece.
          text = text.Replace("\t", "\xb\xb").Replace('\n', '\r');
          foreach (string str in text.Split('\r'))
          {
            string line = str;

            // The body runs before the length test, so every piece, even an empty one, takes one
            // line step.
            do
            {
              if (_targetGraphics.MeasureString(line, font, int.MaxValue, stringFormat).Height > rect.Height)
              {
                int charNumber = GetCharacterIndex(font, (int)rect.Height, line);

                // Clamping to at least one character makes every pass shorten the line, so the
                // loop ends even when a single character does not fit; clamping to line.Length
                // keeps Substring in range.
                if (charNumber <= 0)
                  //First character doesnt fit
                  charNumber = 1;
                else if (charNumber > line.Length)
                  charNumber = line.Length;
                _pdfWriter.DrawString(line.Substring(0, charNumber), font, brush, new RectangleF(xPos, rect.Y, rect.Width, remainingHeight), stringFormat);
                line = line.Remove(0, charNumber);
              }
              else
              {
                _pdfWriter.DrawString(line, font, brush, new RectangleF(xPos, rect.Y, rect.Width, rect.Height), stringFormat);
                line = string.Empty;
              }
              //Vertical text moves right each newline, minus one to make the text seamless
              xPos += fullLineHeight - 1;
              // The room left shrinks by a full font height per step, while the position moves one
              // unit less.
              remainingHeight -= fullLineHeight;
            } while (line.Length > 0);
          }
        }
        else
        {
          // Horizontal text: each line is measured against rect.Width and placed one line lower,
          // with remainingHeight as the height of its layout box.
          float remainingHeight = rect.Height;
          float yPos = rect.Top;
          float fullLineHeight = font.Height;
          text = text.Replace("\t", "\xb\xb").Replace('\n', '\r');
          foreach (string str in text.Split('\r'))
          {
            string line = str;

            do
            {
              // The int.MaxValue layout width gives the line's natural width, so only lines wider
              // than rect.Width are cut.
              if (_targetGraphics.MeasureString(line, font, int.MaxValue, stringFormat).Width > rect.Width)
              {
                int charNumber = GetCharacterIndex(font, (int)rect.Width, line);

                // Same clamps as the vertical branch: at least one character per pass, at most the
                // whole line.
                if (charNumber <= 0)
                  charNumber = 1;
                else if (charNumber > line.Length)
                  charNumber = line.Length;
                _pdfWriter.DrawString(line.Substring(0, charNumber), font, brush, new RectangleF(rect.X, yPos, rect.Width, remainingHeight), stringFormat);
                line = line.Remove(0, charNumber);
              }
              else
              {
                _pdfWriter.DrawString(line, font, brush, new RectangleF(rect.X, yPos, rect.Width, remainingHeight), stringFormat);
                line = string.Empty;
              }

              // With font.Height 15, lines start at top, top + 14, top + 28, while remainingHeight
              // drops by 15 each time.
              yPos += fullLineHeight - 1;
              remainingHeight -= fullLineHeight;
            } while (line.Length > 0);
          }
        }
      }
      else
        _targetGraphics.DrawString(text, font, brush, rect, stringFormat);
    }

    public void Clear(Color color)
    {
      // Clear, GetHdc and ReleaseHdc act on the Graphics in both modes, never on the writer.
      _targetGraphics.Clear(color);
    }

    /// <summary>
    /// Each GetHdc must be matched by ReleaseHdc on the same Graphics before other GDI+ calls are
    /// made on it.
    /// </summary>
    public IntPtr GetHdc()
    {
      return _targetGraphics.GetHdc();
    }

    public void ReleaseHdc(IntPtr hdc)
    {
      _targetGraphics.ReleaseHdc(hdc);
    }

    public void FillRectangle(Brush brush, Rectangle rect)
    {
      // Rectangles, lines and images follow one rule: the writer when present, otherwise the
      // Graphics.
      if (_pdfWriter != null)
        _pdfWriter.FillRectangle(brush, rect);
      else
        _targetGraphics.FillRectangle(brush, rect);
    }
    public void FillRectangle(Brush brush, int x, int y, int width, int height)
    {
      if (_pdfWriter != null)
        _pdfWriter.FillRectangle(brush, x, y, width, height);
      else
        _targetGraphics.FillRectangle(brush, x, y, width, height);
    }

    public void DrawRectangle(Pen pen, int x, int y, int width, int height)
    {
      if (_pdfWriter != null)
        _pdfWriter.DrawRectangle(pen, x, y, width, height);
      else
        _targetGraphics.DrawRectangle(pen, x, y, width, height);
    }
    public void DrawRectangle(Pen pen, Rectangle rect)
    {
      if (_pdfWriter != null)
        _pdfWriter.DrawRectangle(pen, rect);
      else
        _targetGraphics.DrawRectangle(pen, rect);
    }

    public void DrawLine(Pen pen, int x1, int y1, int x2, int y2)
    {
      if (_pdfWriter != null)
        _pdfWriter.DrawLine(pen, x1, y1, x2, y2);
      else
        _targetGraphics.DrawLine(pen, x1, y1, x2, y2);
    }

    public void DrawImage(Image image, int x, int y, int width, int height)
    {
      if (_pdfWriter != null)
        _pdfWriter.DrawImage(image, x, y, width, height);
      else
        _targetGraphics.DrawImage(image, x, y, width, height);
    }

    public void TranslateTransform(int x, int y)
    {
      // In PDF mode transforms throw before changing anything, so callers must check PDFPrinting
      // first.
      if (_pdfWriter != null)
        throw new Exception("There currently support for using transformation while printing to PDF");
      _targetGraphics.TranslateTransform(x, y);
    }

    public void RotateTransform(int angle)
    {
      if (_pdfWriter != null)
        throw new Exception("There currently support for using transformation while printing to PDF");
      _targetGraphics.RotateTransform(angle);
    }

    public void ResetTransform()
    {
      if (_pdfWriter != null)
        throw new Exception("There currently support for using transformation while printing to PDF");
      _targetGraphics.ResetTransform();
    }
  }
}
