/*
 * Prints a document to a PDF file by running the same BeginPrint, QueryPageSettings and PrintPage
 * handlers a printer job would use, with drawing routed to a PDFWriter. The constructor sets up
 * PDF-only printer and page settings whose resolution comes from the desktop DPI. Print loops page
 * by page: it clones the default settings and lets the handler change them. From these it derives
 * page bounds and a margin-inset layout rectangle in DPI units, then opens a new PDF page and
 * passes in a GraphicsRedirector wrapping the writer. The loop continues while HasMorePages is
 * set.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Reflection;

namespace DalviLin.Printing
{
  public class PDFDocumentAdapter : DocumentAdapter
  {
    /// <summary>
    /// GetDeviceCaps indexes for logical pixels per inch across and down.
    /// </summary>
    private const int LOGPIXELSX = 88;
    private const int LOGPIXELSY = 90;

    [DllImport("user32.dll")]
    private static extern IntPtr GetDesktopWindow();
    [DllImport("user32.dll")]
    private static extern IntPtr GetDC(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);
    [DllImport("gdi32.dll")]
    private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    internal PageSettingsAdapter _defaultPageSettings;
    internal string _pdfName;
    internal PDFWriter _pdfWriter;
    internal PrinterSettings _printerSettings;
    public PDFDocumentAdapter(string pdfFilename)
    {
      _pdfName = pdfFilename;
      _pdfWriter = new PDFWriter(pdfFilename);

      _printerSettings = new PrinterSettings()
      {
        Collate = false,
        Copies = 1,
        Duplex = Duplex.Simplex,
        PrintFileName = _pdfName
      };
      int resX = 96;
      int resY = 96;
      // The desktop DPI becomes the page resolution, so one layout unit equals one screen pixel.
      // Off Windows (Mono) there is no desktop DC to ask, and the 96 DPI that GDI+ measures with
      // stays.
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        // GetDC on the desktop window gives a screen DC; ReleaseDC in finally returns it even if a
        // query throws.
        IntPtr desktopWindowDC = GetDesktopWindow();
        IntPtr dc = GetDC(desktopWindowDC);
        try
        {
          resX = GetDeviceCaps(dc, LOGPIXELSX);
          resY = GetDeviceCaps(dc, LOGPIXELSY);
        }
        finally
        {
          ReleaseDC(desktopWindowDC, dc);
        }
      }

      // Built from PrinterSettings, so these page settings keep their own values instead of
      // forwarding to a printer's PageSettings.
      _defaultPageSettings = new PageSettingsAdapter(_printerSettings);
      _defaultPageSettings.Landscape = false;
      PrinterResolution res = new PrinterResolution()
      {
        Kind = PrinterResolutionKind.High,
        X = resX,
        Y = resY
      };
      _defaultPageSettings.PrinterResolution = res;
      // 850 by 1100 in hundredths of an inch, that is 8.5 by 11 inches.
      _defaultPageSettings.PaperSize = new PaperSize("9x11", 850, 1100);

      // Clears a private field of PrinterSettings through reflection; this depends on framework
      // internals and is skipped where the field is absent (Mono has none of that name).
      FieldInfo fieldInfo = typeof(PrinterSettings).GetField("installedPrinters", BindingFlags.NonPublic | BindingFlags.Instance);
      fieldInfo?.SetValue(_printerSettings, null);
    }
    public override PageSettingsAdapter DefaultPageSettings
    {
      get
      {
        return _defaultPageSettings;
      }
    }

    public override System.Drawing.Printing.PrinterSettings PrinterSettings
    {
      get
      {
        return _printerSettings;
      }
    }

    public override void Print()
    {
      PrintEventArgs printEventArgs = new PrintEventArgs();
      // PrintEventArgs has no public setter for the action, so reflection marks the job as
      // print-to-file for the BeginPrint handler, where the framework has that field (Mono's has
      // another name).
      FieldInfo fieldInfo = typeof(PrintEventArgs).GetField("printAction", BindingFlags.NonPublic | BindingFlags.Instance);
      fieldInfo?.SetValue(printEventArgs, PrintAction.PrintToFile);
      // BeginPrint runs once before any page; setting Cancel there skips every page.
      this.Document_BeginPrint(this, printEventArgs);
      if (!printEventArgs.Cancel)
      {
        // x and y are dots per inch, and page sizes in inches are multiplied by them: at 96 DPI an
        // 11 by 8.5 inch page is 1056 by 816.
        int x = _defaultPageSettings.PrinterResolution.X;
        int y = _defaultPageSettings.PrinterResolution.Y;
        // Set on the default before cloning, so each clone starts with these bounds; each page
        // then replaces them to match its orientation.
        _defaultPageSettings.Bounds = new Rectangle(0, 0, x * 11, (int)(y * 8.5));
        bool shouldPrintMorePages;

        do
        {
          // A fresh clone per page keeps one page's Landscape or Bounds changes out of the next;
          // Margins, PaperSize and PrinterResolution objects are shared, since Clone copies those
          // references.
          PageSettingsAdapter pageSettingsAdapter = _defaultPageSettings.Clone();

          RedirectedQueryPageSettingsEventArgs queryPageSettingsEventArgs = new RedirectedQueryPageSettingsEventArgs(pageSettingsAdapter);
          RedirectedDocument_QueryPageSettings(this, queryPageSettingsEventArgs);
          if (!queryPageSettingsEventArgs.Cancel)
          {
            Rectangle rect;
            // Margins are in hundredths of an inch. Portrait at 96 DPI with 100 on every side
            // gives bounds 816 by 1056, a layout of 6.5 by 9 inches and rect (96, 96, 624, 864);
            // landscape swaps these to a rect of 864 by 624.
            if (queryPageSettingsEventArgs.PageSettings.Landscape)
            {
              queryPageSettingsEventArgs.PageSettings.Bounds = new Rectangle(0, 0, x * 11, (int)(y * 8.5));
              double layoutWidth = 11.0 - queryPageSettingsEventArgs.PageSettings.Margins.Left / 100.0 - queryPageSettingsEventArgs.PageSettings.Margins.Right / 100.0;
              double layoutHeight = 8.5 - queryPageSettingsEventArgs.PageSettings.Margins.Top / 100.0 - queryPageSettingsEventArgs.PageSettings.Margins.Bottom / 100.0;
              rect = new Rectangle((int)(x * (queryPageSettingsEventArgs.PageSettings.Margins.Left / 100.0)), (int)(y * (queryPageSettingsEventArgs.PageSettings.Margins.Top / 100.0)), (int)(x * layoutWidth), (int)(y * layoutHeight));
            }
            else
            {
              queryPageSettingsEventArgs.PageSettings.Bounds = new Rectangle(0, 0, (int)(x * 8.5), y * 11);
              double layoutWidth = 8.5 - queryPageSettingsEventArgs.PageSettings.Margins.Left / 100.0 - queryPageSettingsEventArgs.PageSettings.Margins.Right / 100.0;
              double layoutHeight = 11.0 - queryPageSettingsEventArgs.PageSettings.Margins.Top / 100.0 - queryPageSettingsEventArgs.PageSettings.Margins.Bottom / 100.0;
              rect = new Rectangle((int)(x * (queryPageSettingsEventArgs.PageSettings.Margins.Left / 100.0)), (int)(y * (queryPageSettingsEventArgs.PageSettings.Margins.Top / 100.0)), (int)(x * layoutWidth), (int)(y * layoutHeight));
            }

            // The 1x1 bitmap's Graphics serves only for measuring text, since drawing goes to the
            // writer through the redirector.
            using (Bitmap bitmap = new Bitmap(1, 1))
            {
              using (Graphics graphics = Graphics.FromImage(bitmap))
              {
                // The PDF page is opened with the queried settings before the handler draws.
                _pdfWriter.NewPage(queryPageSettingsEventArgs.PageSettings);
                GraphicsRedirector graphicsRedirector = new GraphicsRedirector(graphics, _pdfWriter);
                RedirectedPrintPageEventArgs redirectedPrintPageEventArgs = new RedirectedPrintPageEventArgs(graphicsRedirector, rect, pageSettingsAdapter.Bounds, queryPageSettingsEventArgs.PageSettings);
                this.Document_PrintPage(this, redirectedPrintPageEventArgs);
                // A cancelled page ends the job, as does HasMorePages left false.
                if (!redirectedPrintPageEventArgs.Cancel)
                {
                  shouldPrintMorePages = redirectedPrintPageEventArgs.HasMorePages;
                }
                else
                {
                  shouldPrintMorePages = false;
                }
              }
            }
          }
          else
          {
            // Cancelling QueryPageSettings ends the loop without drawing that page.
            shouldPrintMorePages = false;
          }
        } while (shouldPrintMorePages);
      }
      // Runs after the page loop, and also when BeginPrint was cancelled.
      _pdfWriter.Close();
    }
  }
}
