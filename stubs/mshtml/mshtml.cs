// Stand-in for Microsoft.mshtml, the interop of the Internet Explorer document object model. It wraps the page that the
// framework's browser control holds (System.Windows.Forms.HtmlDocument): elements are found by id, their attributes
// read, and script is run in the page's window.
using System.Windows.Forms;

namespace mshtml
{
	public interface IHTMLElement
	{
		object getAttribute(string strAttributeName, int lFlags);
	}

	public class HTMLDocument
	{
		private readonly HtmlDocument document;

		public HTMLDocument(HtmlDocument document)
		{
			this.document = document;
		}

		// The page's window.
		public object Script
		{
			get { return new HTMLWindow2Class(this.document); }
		}

		public IHTMLElement getElementById(string v)
		{
			HtmlElement element = this.document.GetElementById(v);
			return element != null ? new Element(element) : null;
		}

		private class Element : IHTMLElement
		{
			private readonly HtmlElement element;

			internal Element(HtmlElement element)
			{
				this.element = element;
			}

			// The browser reads the attribute as it is named; lFlags is passed as 0 by callers.
			public object getAttribute(string strAttributeName, int lFlags)
			{
				return this.element.GetAttribute(strAttributeName);
			}
		}
	}

	public class HTMLWindow2Class
	{
		private readonly HtmlDocument document;

		internal HTMLWindow2Class(HtmlDocument document)
		{
			this.document = document;
		}

		// Runs the code through the window's own execScript.
		public object execScript(string code, string language)
		{
			return this.document.InvokeScript("execScript", new object[] { code, language });
		}
	}
}
