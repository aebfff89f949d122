// Stand-in for HtmlToXamlConverter of the WPF SDK's HTML-to-XAML converter sample (namespace
// HTMLConverter), which no package serves. It turns the HTML these programs handle (text lines,
// paragraphs, headings, line breaks, bold, italic, underline, links and lists) into FlowDocument
// XAML; other tags keep only their text, and head, script and style are left out.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace HTMLConverter
{
	public static class HtmlToXamlConverter
	{
		internal const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

		static readonly Regex _tokens = new Regex(@"<!--.*?-->|<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|<[!?][^>]*>|[^<]+|<", RegexOptions.Singleline);
		static readonly Regex _href = new Regex(@"href\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
		static readonly Regex _space = new Regex(@"\s+");

		/// <summary>
		/// The XAML of a FlowDocument, or of a Section when asFlowDocument is false.
		/// </summary>
		public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
		{
			StringBuilder xaml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xaml, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement(asFlowDocument ? "FlowDocument" : "Section", XamlNamespace);
				writer.WriteAttributeString("xml", "space", null, "preserve");
				new Converter(writer).Convert(htmlString ?? "");
				writer.WriteEndElement();
			}
			return xaml.ToString();
		}

		class Converter
		{
			readonly XmlWriter _writer;
			// Open List and ListItem elements.
			readonly Stack<string> _blocks = new Stack<string>();
			// Formatting in force (Bold, Italic ...); the first _inlinesWritten are open in the
			// current paragraph, the rest are opened before the next text.
			readonly List<string> _inlines = new List<string>();
			readonly List<string> _hrefs = new List<string>();
			int _inlinesWritten;
			bool _inParagraph;
			bool _atLineStart;
			bool _spaceBefore;
			string _skipUntil;

			public Converter(XmlWriter writer)
			{
				_writer = writer;
			}

			public void Convert(string html)
			{
				foreach (Match token in _tokens.Matches(html))
				{
					string tag = token.Groups[2].Value.ToLowerInvariant();
					bool isEnd = token.Groups[1].Value == "/";
					if (_skipUntil != null)
					{
						if (isEnd && tag == _skipUntil)
							_skipUntil = null;
					}
					else if (tag.Length > 0)
						Tag(tag, isEnd, token.Groups[3].Value);
					else if (!token.Value.StartsWith("<") || token.Value == "<")
						Text(WebUtility.HtmlDecode(token.Value));
				}
				EndParagraph();
				while (_blocks.Count > 0)
					EndBlock();
			}

			void Tag(string tag, bool isEnd, string attributes)
			{
				switch (tag)
				{
					case "head": case "script": case "style": case "title":
						if (!isEnd && !attributes.EndsWith("/"))
							_skipUntil = tag;
						break;
					case "br":
						StartInlines();
						_writer.WriteElementString("LineBreak", XamlNamespace, null);
						_atLineStart = true;
						break;
					case "b": case "strong": Inline("Bold", isEnd, null); break;
					case "i": case "em": Inline("Italic", isEnd, null); break;
					case "u": Inline("Underline", isEnd, null); break;
					case "a":
						Match href = _href.Match(attributes);
						Inline("Hyperlink", isEnd, href.Success ? WebUtility.HtmlDecode(href.Groups[1].Value + href.Groups[2].Value + href.Groups[3].Value) : null);
						break;
					case "h1": case "h2": case "h3": case "h4": case "h5": case "h6":
						EndParagraph();
						Inline("Bold", isEnd, null);
						break;
					case "ul": case "ol":
						EndParagraph();
						if (isEnd)
						{
							while (_blocks.Count > 0 && EndBlock() != "List")
							{
							}
						}
						else
						{
							_writer.WriteStartElement("List", XamlNamespace);
							if (tag == "ol")
								_writer.WriteAttributeString("MarkerStyle", "Decimal");
							_blocks.Push("List");
						}
						break;
					case "li":
						EndParagraph();
						if (_blocks.Count > 0 && _blocks.Peek() == "ListItem")
							EndBlock();
						if (!isEnd && _blocks.Count > 0)
						{
							_writer.WriteStartElement("ListItem", XamlNamespace);
							_blocks.Push("ListItem");
						}
						break;
					case "p": case "div": case "blockquote": case "pre": case "center": case "table": case "tr":
					case "dl": case "dt": case "dd": case "address": case "form": case "body": case "html":
						EndParagraph();
						break;
				}
			}

			/// <summary>
			/// Whitespace runs count as one space, and none is kept at the start of a line.
			/// </summary>
			void Text(string text)
			{
				text = _space.Replace(text, " ");
				bool space = _spaceBefore || text.StartsWith(" ");
				_spaceBefore = text.EndsWith(" ");
				if (text.Trim().Length == 0)
				{
					_spaceBefore = space;
					return;
				}
				StartInlines();
				_writer.WriteElementString("Run", XamlNamespace, (space && !_atLineStart ? " " : "") + text.Trim());
				_atLineStart = false;
			}

			void StartInlines()
			{
				if (!_inParagraph)
				{
					_writer.WriteStartElement("Paragraph", XamlNamespace);
					_inParagraph = true;
					_atLineStart = true;
				}
				for (; _inlinesWritten < _inlines.Count; _inlinesWritten++)
				{
					_writer.WriteStartElement(_inlines[_inlinesWritten], XamlNamespace);
					if (_hrefs[_inlinesWritten] != null)
						_writer.WriteAttributeString("NavigateUri", _hrefs[_inlinesWritten]);
				}
			}

			/// <summary>
			/// An end tag closes the latest formatting of its kind, even when tags overlap.
			/// </summary>
			void Inline(string element, bool isEnd, string href)
			{
				if (!isEnd)
				{
					_inlines.Add(element);
					_hrefs.Add(href);
					return;
				}
				int index = _inlines.LastIndexOf(element);
				if (index < 0)
					return;
				for (; _inlinesWritten > index; _inlinesWritten--)
					_writer.WriteEndElement();
				_inlines.RemoveAt(index);
				_hrefs.RemoveAt(index);
			}

			void EndParagraph()
			{
				if (!_inParagraph)
					return;
				for (; _inlinesWritten > 0; _inlinesWritten--)
					_writer.WriteEndElement();
				_writer.WriteEndElement();
				_inParagraph = false;
				_spaceBefore = false;
			}

			string EndBlock()
			{
				EndParagraph();
				_writer.WriteEndElement();
				return _blocks.Pop();
			}
		}
	}
}
