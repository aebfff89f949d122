/*
 * Lays child elements out left to right in rows, wrapping to a new row when an element no longer
 * fits. The layout runs twice: CalcSize records each row's height in _rows, then Print takes those
 * heights back in the same order and places elements from their CalculatedSize. CalcSize must
 * therefore run before each Print, starting from the same _currentIndex. _currentIndex survives
 * between pages, so a later page resumes at the first element not yet fully printed; ResetIndexes
 * sets it back to zero.
 */
using System;
using System.Collections;
using System.Drawing;

namespace DalviLin.Printing
{
  public class HorizontalContainer : ContainerElement
  {
    /// <summary>
    /// Index of the first element not yet fully printed; advanced by Print, and by CalcSize when it
    /// skips leading page breaks.
    /// </summary>
    internal int _currentIndex = 0;
    /// <summary>
    /// Row heights as boxed ints, filled by CalcSize and consumed front-first by Print.
    /// </summary>
    internal ArrayList _rows = new ArrayList();

    public HorizontalContainer() : base()
    {
    }

    public override void ResetIndexes()
    {
      base.ResetIndexes();
      _currentIndex = 0;
    }

    public override Size CalcSize(PrintArgs args)
    {
      // Starts from an empty list so Print sees only this layout's rows.
      _rows.Clear();
      DocElement element;
      // Leading page-break elements are skipped for good by advancing _currentIndex, so a page
      // never starts with one.
      while (_currentIndex < _elements.Count)
      {
        element = _elements[_currentIndex];
        if (element.ElementType == ElementType.PageBreak)
          ++_currentIndex;
        else
          break;
      }
      // i walks ahead without moving _currentIndex; y sums the finished rows and height tracks the
      // tallest element in the open row.
      int i = _currentIndex;
      int y = 0, height = 0, width = args.PrintRect.Width, layoutHeight = args.PrintRect.Height,
          printX = args.PrintRect.Left, printY = args.PrintRect.Top;
      bool oneElementFits = false;
      while (i < Elements.Count)
      {
        element = Elements[i];

        Rectangle tempRect = new Rectangle(printX, printY, width, layoutHeight);
        PrintArgs tempArgs = new PrintArgs(args.Graphics, tempRect);
        Size size = element.CalcSize(tempArgs);
        int elementWidth = size.Width;
        int elementHeight = size.Height;

        //If we dont have a rest of what should be printed, we shouldnt make a new line.
        if (elementHeight > 0
            && printX > args.PrintRect.Left)
        {
          // A non-vertical TextElement that is not first in its row and is under half as wide as
          // tall is moved to a new row and measured again at full width. Example: 40 wide by 100
          // tall gives 0.4, so it moves. The height test above keeps the division off zero.
          float ratio = Convert.ToSingle(elementWidth) / Convert.ToSingle(elementHeight);
          if (ratio < 0.5f && element is TextElement && !((TextElement)element).Vertical)
          {
            printX = args.PrintRect.Left;
            printY += height;
            width = args.PrintRect.Width;
            layoutHeight -= height;
            y += height;
            _rows.Add(height);
            height = 0;

            tempRect = new Rectangle(printX, printY, width, layoutHeight);
            tempArgs = new PrintArgs(args.Graphics, tempRect);
            size = element.CalcSize(tempArgs);
            elementWidth = size.Width;
            elementHeight = size.Height;
          }
        }

        // A fitting element advances x and raises the row height to the tallest so far.
        if (elementWidth <= width && elementHeight <= layoutHeight)
        {
          if (elementHeight > height)
            height = elementHeight;
          oneElementFits = true;
          printX += elementWidth;
          width -= elementWidth;
          ++i;
        }
        else
        {
          // Otherwise the row is closed and the element is tried again in the fresh row on the
          // next pass. If its measured size already exceeds a full row or the height left, layout
          // stops for this page.
          printX = args.PrintRect.Left;
          printY += height;
          width = args.PrintRect.Width;
          layoutHeight -= height;
          y += height;
          _rows.Add(height);
          height = 0;
          if (elementWidth > width || elementHeight > layoutHeight)
          {
            break;
          }
        }
      }
      // The last open row is always recorded, even with height 0.
      _rows.Add(height);

      // When nothing fits, the container claims the whole print area.
      if (!oneElementFits)
        _calculatedSize = new Size(args.PrintRect.Width, args.PrintRect.Height);
      else
        _calculatedSize = new Size(args.PrintRect.Width, y + height);
      return _calculatedSize;
    }

    public override DocElement.PrintResult Print(PrintArgs args)
    {
      int height = 0;
      // Printing starts with the first recorded row height; when none is left, a row counts as
      // height 0.
      if (_rows.Count > 0)
      {
        height = (int)_rows[0];
        _rows.RemoveAt(0);
      }
      int width = args.PrintRect.Width, layoutHeight = args.PrintRect.Height;
      int printX = args.PrintRect.Left, printY = args.PrintRect.Top;
      bool pageBreak = false;
      bool oneElementPrinted = false;
      DocElement element = null;
      PrintArgs tempArgs = null;
      while (_currentIndex < Elements.Count)
      {
        element = Elements[_currentIndex];

        Rectangle tempRect = new Rectangle(printX, printY, width, layoutHeight);
        tempArgs = new PrintArgs(args.Graphics, tempRect);
        // Sizes come from CalculatedSize rather than a new measurement, so they match the rows
        // CalcSize recorded.
        Size size = element.CalculatedSize;
        int elementWidth = size.Width;
        int elementHeight = size.Height;

        //If we dont have a rest of what should be printed, we shouldnt make a new line.
        if (elementHeight > 0
            && printX > args.PrintRect.Left)
        {
          float ratio = Convert.ToSingle(elementWidth) / Convert.ToSingle(elementHeight);
          // Same tall-text rule as CalcSize, but the next row height is taken from _rows instead
          // of being computed.
          if (ratio < 0.5f && element is TextElement && !((TextElement)element).Vertical)
          {
            //If too much text for row: Newline!
            printX = args.PrintRect.Left;
            printY += height;
            width = args.PrintRect.Width;
            layoutHeight -= height;
            if (_rows.Count > 0)
            {
              height = (int)_rows[0];
              _rows.RemoveAt(0);
            }
            else
              height = 0;
            tempRect = new Rectangle(printX, printY, width, layoutHeight);
            tempArgs = new PrintArgs(args.Graphics, tempRect);
            size = element.CalculatedSize;
            elementWidth = size.Width;
            elementHeight = size.Height;
          }
        }

        if (elementWidth <= width && elementHeight <= layoutHeight)
        {
          // Vertical text shorter than its row is bottom-aligned: a row of 50 and an element of 30
          // start 20 lower.
          if (element is TextElement && ((TextElement)element).Vertical && elementHeight < height)
            tempArgs = new PrintArgs(args.Graphics, new Rectangle(tempRect.Left, tempRect.Top + (height - elementHeight), tempRect.Width, tempRect.Height));
          DocElement.PrintResult res = element.Print(tempArgs);
          printX += elementWidth;
          width -= elementWidth;
          oneElementPrinted = true;
          pageBreak = res.PageBreak;
          // An unfinished element stops the loop and keeps _currentIndex on it, so the next page
          // resumes there; a page break also stops the loop, after the element is counted as done.
          if (res.PrintCompleted)
            _currentIndex++;
          else
            break;
          if (pageBreak)
          {
            break;
          }
        }
        else
        {
          printX = args.PrintRect.Left;
          printY += height;
          width = args.PrintRect.Width;
          layoutHeight -= height;
          if (_rows.Count > 0)
          {
            height = (int)_rows[0];
            _rows.RemoveAt(0);
          }
          else
            height = 0;
          if (elementWidth > width || elementHeight > layoutHeight)
          {
            break;
          }
        }
      }
      // If nothing printed in the loop, the last element tried is still handed to Print in its
      // last rectangle, and it is counted as done if it completes.
      if (!oneElementPrinted && element != null && tempArgs != null)
      {
        DocElement.PrintResult res = element.Print(tempArgs);
        if (res.PrintCompleted)
          _currentIndex++;
        pageBreak = res.PageBreak;
      }
      // Completed only when every element has been passed; pageBreak comes from the last element
      // printed.
      return new DocElement.PrintResult(_currentIndex == Elements.Count, pageBreak);
    }
  }
}
