using System;
using System.Collections;

namespace DalviLin.Printing
{
	public class PlainTextReport : PrintReportBase
	{
		private readonly string cr;

		public PlainTextReport(string text)
		{
			this.cr = text;
		}

		public override void BuildReport(object reportData, string title, Hashtable options)
		{
			base.BuildReport (reportData, title, options);

            // turn CR-LF pairs and line feeds into carriage returns so the text can be split on \r
            String modifiedCr = cr.Replace("\r\n", "\n").Replace("\n", "\r");

            // Form feeds also become line breaks, so each page-break character starts a new text
            // element instead of printing as a control character.
            modifiedCr = modifiedCr.Replace("\f", "\r");
            // Windows "\r\n" pairs were collapsed above, so each line break yields one element.
            string[] parts = modifiedCr.Split('\r');
			foreach (string part in parts)
			{
				this.Builder.Spacing = 10;
				TextElement el = new TextElement(part);
				this.Builder.Elements.Add(el);
			}
		}
	}
}
