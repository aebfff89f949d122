// Stand-in for HtmlFromXamlConverter of the WPF SDK's HTML-to-XAML converter sample (namespace
// HTMLConverter), which no package serves. It turns FlowDocument or Section XAML back into HTML:
// paragraphs, sections, lists, line breaks, links, and bold, italic and underline whether given
// as elements or as FontWeight, FontStyle and TextDecorations attributes.
using System.Net;
using System.Text;
using System.Xml;

namespace HTMLConverter
{
	public static class HtmlFromXamlConverter
	{
		/// <summary>
		/// The HTML, enclosed in &lt;HTML&gt; and &lt;/HTML&gt;.
		/// </summary>
		public static string ConvertXamlToHtml(string xamlString)
		{
			StringBuilder html = new StringBuilder("<HTML>");
			if (!string.IsNullOrEmpty(xamlString))
			{
				XmlDocument xaml = new XmlDocument();
				xaml.XmlResolver = null;
				xaml.LoadXml(xamlString);
				AddContent(xaml.DocumentElement, html);
			}
			return html.Append("</HTML>").ToString();
		}

		static void AddContent(XmlNode node, StringBuilder html)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child is XmlText || child is XmlWhitespace || child is XmlSignificantWhitespace)
					html.Append(WebUtility.HtmlEncode(child.Value));
				else if (child is XmlElement)
					AddElement((XmlElement)child, html);
			}
		}

		static void AddElement(XmlElement element, StringBuilder html)
		{
			string tag = null;
			switch (element.LocalName)
			{
				case "LineBreak": html.Append("<BR />"); return;
				case "Paragraph": tag = "P"; break;
				case "Section": tag = "DIV"; break;
				case "List": tag = element.GetAttribute("MarkerStyle") == "Decimal" ? "OL" : "UL"; break;
				case "ListItem": tag = "LI"; break;
				case "Bold": tag = "B"; break;
				case "Italic": tag = "I"; break;
				case "Underline": tag = "U"; break;
				case "Hyperlink": tag = "A"; break;
			}
			// Formatting set by attributes wraps the element's own tag.
			string[] formats = {
				element.GetAttribute("FontWeight") == "Bold" ? "B" : null,
				element.GetAttribute("FontStyle") == "Italic" ? "I" : null,
				element.GetAttribute("TextDecorations").Contains("Underline") ? "U" : null,
				tag };
			foreach (string format in formats)
			{
				if (format == "A")
					html.AppendFormat("<A HREF=\"{0}\">", WebUtility.HtmlEncode(element.GetAttribute("NavigateUri")));
				else if (format != null)
					html.Append("<" + format + ">");
			}
			AddContent(element, html);
			for (int i = formats.Length - 1; i >= 0; i--)
				if (formats[i] != null)
					html.Append("</" + formats[i] + ">");
		}
	}
}
