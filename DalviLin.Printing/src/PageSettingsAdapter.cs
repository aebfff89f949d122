/*
 * Offers one page-settings surface over two sources: a real PageSettings that every property
 * forwards to, or, when built from PrinterSettings, its own fields for PDF output. The constructor
 * fixes which source is live, because each property checks _pageSettings for null. Clone copies
 * the same way, so a clone keeps its source's kind.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace DalviLin.Printing
{
  public class PageSettingsAdapter
  {
    /// <summary>
    /// These fields hold values only when _pageSettings is null.
    /// </summary>
    internal Rectangle _bounds;
    internal bool _landscape;
    internal Margins _margins;
    internal PageSettings _pageSettings;
    internal PaperSize _paperSize;
    internal PrinterResolution _printerResolution;
    internal PrinterSettings _printerSettings;
    /// <summary>
    /// Printer mode: every read and write goes to this PageSettings.
    /// </summary>
    public PageSettingsAdapter(PageSettings pageSettings)
    {
      _pageSettings = pageSettings;
    }

    /// <summary>
    /// PDF mode: values live in this adapter's fields, and Margins, PaperSize and PrinterResolution
    /// stay null until set.
    /// </summary>
    public PageSettingsAdapter(PrinterSettings printerSettings)
    {
      _printerSettings = printerSettings;
    }

    public Margins Margins
    {
      get
      {
        if (_pageSettings != null)
          return _pageSettings.Margins;
        else
          return _margins;
      }
      set
      {
        if (_pageSettings != null)
          _pageSettings.Margins = value;
        else
          _margins = value;
      }
    }

    public PrinterSettings PrinterSettings
    {
      get
      {
        if (_pageSettings != null)
          return _pageSettings.PrinterSettings;
        else
          return _printerSettings;
      }
      set
      {
        if (_pageSettings != null)
          _pageSettings.PrinterSettings = value;
        else
          _printerSettings = value;
      }
    }

    public bool Landscape
    {
      get
      {
        if (_pageSettings != null)
          return _pageSettings.Landscape;
        else
          return _landscape;
      }
      set
      {
        if (_pageSettings != null)
          _pageSettings.Landscape = value;
        else
          _landscape = value;
      }
    }

    public PrinterResolution PrinterResolution
    {
      get
      {
        if (_pageSettings != null)
          return _pageSettings.PrinterResolution;
        else
          return _printerResolution;
      }
      set
      {
        if (_pageSettings != null)
          _pageSettings.PrinterResolution = value;
        else
          _printerResolution = value;
      }
    }

    public PaperSize PaperSize
    {
      get
      {
        if (_pageSettings != null)
          return _pageSettings.PaperSize;
        else
          return _paperSize;
      }
      set
      {
        if (_pageSettings != null)
          _pageSettings.PaperSize = value;
        else
          _paperSize = value;
      }
    }

    public Rectangle Bounds
    {
      get
      {
        if (_pageSettings != null)
          return _pageSettings.Bounds;
        else
          return _bounds;
      }
      set
      {
        // PageSettings.Bounds has no setter, so Bounds can only be set in PDF mode; in printer
        // mode this throws.
        if (_pageSettings != null)
          throw new Exception("THIS IS TO BE USED WITH PDF");
        _bounds = value;
      }
    }

    public PageSettingsAdapter Clone()
    {
      // Printer mode clones the underlying PageSettings through its own Clone.
      if (_pageSettings != null)
        return new PageSettingsAdapter((PageSettings)_pageSettings.Clone());
      else
      {
        // PDF mode copies each field. Margins, PaperSize and PrinterResolution are reference
        // types, so the clone shares those objects with the source, while its Landscape and Bounds
        // can change independently.
        PageSettingsAdapter clone = new PageSettingsAdapter(_printerSettings);
        clone._landscape = _landscape;
        clone._margins = _margins;
        clone._paperSize = _paperSize;
        clone._printerResolution = _printerResolution;
        clone._bounds = _bounds;
        return clone;
      }
    }
  }
}
