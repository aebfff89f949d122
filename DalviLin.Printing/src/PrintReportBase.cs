/*
 * Base for reports that turns a dialog's choices into an options table, builds a DocBuilder from
 * them and sends the result to a printer, a preview or a PDF file. BuildReport must run before
 * Builder is used, because it creates the builder. Subclasses override BuildReport, call the base
 * first, and then add elements to Builder.Elements.
 */
using System;
using System.Collections;

namespace DalviLin.Printing
{
	public class PrintReportBase
	{
		public const string OrientationOption		= "OPTION_ORIENTATION";			// Value: "Portrait" | "Landscape" | null
		public const string PDFFilenameOption		= "OPTION_PDFFILENAME";			// Value: {PDF filename} | null
		public const string TableHeaderShadingOption= "OPTION_TABLEHEADERSHADING";	// Value:  true | false
		public const string WideLeftMarginOption	= "OPTION_WIDELEFTMARGIN";		// Value:  true | false
		public const string PAGE_ORIENT_PORTRAIT	= "Portrait";
		public const string PAGE_ORIENT_LANDSCAPE	= "Landscape";

		private DocBuilder _builder;
		private bool _tableHeaderShaded = true;

		protected PrintReportBase()
		{}

		public DocBuilder Builder
		{
			get { return _builder; }
		}
		public bool TableHeaderShaded
		{
			get { return _tableHeaderShaded; }
		}

		public virtual void BuildReport(object reportData, string title, Hashtable options)
		{
			// A null options table or a missing filename key gives null, and so a builder that
			// prints rather than writes a PDF.
			string pdfFileName = (options != null ? (string)(options[PrintReportBase.PDFFilenameOption]) : null);
			if (pdfFileName != null)
				this._builder = new DocBuilder(pdfFileName);
			else
			this._builder = new DocBuilder();
			
			// This replaces the field's initial true: a missing key gives false, so shading is on
			// only when the key is present and holds true.
			this._tableHeaderShaded = ((options != null) && options.Contains(PrintReportBase.TableHeaderShadingOption) && ((bool)options[PrintReportBase.TableHeaderShadingOption]));
			// The comparison ignores case, so "Landscape" or "landscape" selects landscape; null,
			// "Portrait" or any other value selects portrait.
			if (options != null && options.ContainsKey(PrintReportBase.OrientationOption) && string.Compare((string)options[PrintReportBase.OrientationOption], "LANDSCAPE", true) == 0)
				this.Builder.Document.DefaultPageSettings.Landscape = true;
			else
				this.Builder.Document.DefaultPageSettings.Landscape = false;
			// The Margins arguments are left, right, top and bottom in hundredths of an inch, so a
			// wide margin gives a 1-inch left edge and otherwise every edge is half an inch.
			if (options != null && (options.Contains(PrintReportBase.WideLeftMarginOption) && (bool)options[PrintReportBase.WideLeftMarginOption]))
				this.Builder.Margins = new System.Drawing.Printing.Margins(100, 50, 50, 50);
			else
				this.Builder.Margins = new System.Drawing.Printing.Margins(50, 50, 50, 50);

			this.Builder.PageHeader = String.Format("{0}     printed:  {1}", title, System.DateTime.Today);
		}

		/// <summary>
		/// Asks in a ReportWindow how to output the report, builds it with the options chosen there,
		/// then previews it (printing from the preview), prints it on the chosen printer or writes
		/// the chosen PDF file. False when the user cancels.
		/// </summary>
		public bool Print(object reportData, string title, string reportType)
		{
			ReportWindow window = new ReportWindow();
			window.SetReportTypeString(reportType);
			if (window.ShowDialog() != true)
				return false;
			Hashtable options = new Hashtable();
			options[OrientationOption] = window.PageLayout;
			options[TableHeaderShadingOption] = window.ShadedHeaders;
			options[WideLeftMarginOption] = window.WideLeftMargin;
			if (window.PDF)
				options[PDFFilenameOption] = window.PDFFilename;
			this.BuildReport(reportData, title, options);
			// A printer is named only for paper output; the PDF case keeps the filename given to
			// the builder.
			if (!window.PDF)
				this.Builder.Document.PrinterSettings.PrinterName = window.SelectedPrinter;
			// Closing the preview without confirming ends the method with false and nothing is
			// printed.
			if (window.Preview && new PrintPreviewWindow(this.Builder).ShowDialog() != true)
				return false;
			this.Builder.Document.Print();
			return true;
		}
	}
}
