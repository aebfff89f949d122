/*
 * Holds what a redirected page handler needs, namely the graphics redirector, margin and page
 * bounds, and page settings. It also carries the two answers the handler sets.
 */
using System.Drawing;

namespace DalviLin.Printing
{
	public class RedirectedPrintPageEventArgs
	{
		private bool _cancel;
		private GraphicsRedirector _graphics;
		private bool _hasMorePages;
		private Rectangle _marginBounds;
		private Rectangle _pageBounds;
		private PageSettingsAdapter _pageSettings;

		public RedirectedPrintPageEventArgs(GraphicsRedirector graphics, Rectangle marginBounds, Rectangle pagebounds, PageSettingsAdapter pageSettings)
		{
			this._graphics = graphics;
			this._marginBounds = marginBounds;
			this._pageBounds = pagebounds;
			this._pageSettings = pageSettings;
		}

		public GraphicsRedirector Graphics
		{
			get { return _graphics; }
		}
		public Rectangle MarginBounds
		{
			get { return _marginBounds; }
		}
		public Rectangle PageBounds
		{
			get { return _pageBounds; }
		}
		public PageSettingsAdapter PageSettings
		{
			get { return _pageSettings; }
		}
		/// <summary>
		/// PrintDocumentAdapter copies Cancel and HasMorePages back to the framework's page
		/// arguments after the handler returns; setting HasMorePages to true requests another page.
		/// </summary>
		public bool Cancel
		{
			get { return _cancel; }
			set { _cancel = value; }
		}
		public bool HasMorePages
		{
			get { return _hasMorePages; }
			set { _hasMorePages = value; }
		}
	}
}
