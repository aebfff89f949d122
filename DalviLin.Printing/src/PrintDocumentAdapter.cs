/*
 * Wraps a System.Drawing.Printing.PrintDocument as a DocumentAdapter, attaching handlers to its
 * four print events when constructed. For each page it wraps the framework's page arguments in
 * redirected ones, passes them on, and copies the handler's paging decisions back.
 */
using System.Drawing.Printing;

namespace DalviLin.Printing
{
	public class PrintDocumentAdapter : DocumentAdapter
	{
		private PrintDocument _document;

		public PrintDocumentAdapter()
		{
			this._document = new PrintDocument();
			this._document.BeginPrint += new PrintEventHandler(Document_BeginPrint);
			this._document.QueryPageSettings += new QueryPageSettingsEventHandler(Document_QueryPageSettings);
			this._document.PrintPage += new PrintPageEventHandler(Document_PrintPage);
			this._document.EndPrint += new PrintEventHandler(Document_EndPrint);
		}

		public override PageSettingsAdapter DefaultPageSettings
		{
			// Each read wraps the document's current default page settings in a new adapter.
			get { return new PageSettingsAdapter(this._document.DefaultPageSettings); }
		}
		public PrintDocument PrintDocument
		{
			get { return _document; }
		}
		public override PrinterSettings PrinterSettings
		{
			get { return _document.PrinterSettings; }
		}

		private void Document_PrintPage(object sender, PrintPageEventArgs e)
		{
			PageSettingsAdapter pageSettings = new PageSettingsAdapter(e.PageSettings);
			RedirectedPrintPageEventArgs redirE = new RedirectedPrintPageEventArgs(new GraphicsRedirector(e.Graphics), e.MarginBounds, e.PageBounds, pageSettings);
			// Calls the Document_PrintPage overload that takes the redirected arguments, not this
			// handler again.
			this.Document_PrintPage(this, redirE);
			// Copying Cancel and HasMorePages back tells PrintDocument whether to stop or to
			// request another page.
			e.Cancel = redirE.Cancel;
			e.HasMorePages = redirE.HasMorePages;
		}

		public override void Print()
		{
			try
			{
				this._document.Print();
			}
			catch
			{}
		}
	}
}
