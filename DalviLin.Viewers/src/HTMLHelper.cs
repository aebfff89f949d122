/*
 * Collects the local files an HTML page refers to, so that they can be fetched along with the
 * page. BuildFilePathsForHTML reads the page from under the content root, removes HTML comments,
 * and runs five patterns over the text: quoted and unquoted stylesheet links, quoted and unquoted
 * image sources, and quoted anchor targets. Each set of matches goes to addPaths. addPaths decodes
 * the link, splits off any query parameters and adds each piece to the caller's collection as a
 * path relative to the page's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Allador.Util;

namespace DalviLin.Viewers
{
	public static class HTMLHelper
	{
		/// <summary>
		/// The pattern is non-greedy and uses Singleline, so each comment ends at its own closing
		/// marker even when it spans lines; removing comments first keeps commented-out links from
		/// being collected.
		/// </summary>
		private static readonly Regex stripCommentsRegex = new Regex("<!--.*?--\\s*>", RegexOptions.Singleline);
		private static readonly Regex quotedLinkRegex = new Regex("<link\\s+href\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// The unquoted patterns stop at a quote, whitespace or '&gt;', so on a quoted attribute
		/// they capture an empty group, which addPaths skips.
		/// </summary>
		private static readonly Regex unquotedLinkRegex = new Regex("<link\\s+href\\s*=\\s*([^\"\\s>]*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex quotedImageRegex = new Regex("<img\\s+[^>]*src\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex unquotedImageRegex = new Regex("<img\\s+[^>]*src\\s*=\\s*([^\"\\s>]*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// Anchor targets stop at '#', so a fragment is dropped, and a same-page link such as
		/// href="#top" yields an empty group.
		/// </summary>
		private static readonly Regex hrefLinkRegex = new Regex("<a\\s+href\\s*=\\s*\"([^\"#]*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		/// <summary>
		/// Reads the page and adds every stylesheet, image and anchor target it references to
		/// paths. Each link is taken relative to the page's folder, and duplicates are added as they
		/// are found.
		/// </summary>
		public static void BuildFilePathsForHTML(string contentRoot, string htmlPath, ICollection<string> paths)
		{
			string htmlDir = Path.GetDirectoryName(htmlPath);
			string html;
			using (StreamReader reader = new StreamReader(Paths.ExpandPath(contentRoot, htmlPath))) {
				html = reader.ReadToEnd();
			}
			html = stripCommentsRegex.Replace(html, "");

			addPaths(htmlDir, quotedLinkRegex.Matches(html), paths);
			addPaths(htmlDir, unquotedLinkRegex.Matches(html), paths);
			addPaths(htmlDir, quotedImageRegex.Matches(html), paths);
			addPaths(htmlDir, unquotedImageRegex.Matches(html), paths);
			addPaths(htmlDir, hrefLinkRegex.Matches(html), paths);
		}

		private static void addPaths(string htmlDir, MatchCollection matches, ICollection<string> paths)
		{
			foreach (Match match in matches) {
				if (match.Groups[1].Length == 0) continue;

				// Slashes become backslashes and the %20 and %3D escapes are decoded before
				// splitting, so an encoded query such as audio%3Dintro.wav still splits on '='.
				string link = match.Groups[1].Value.Replace('/', '\\').Replace("%20", " ").Replace("%3D", "=");
				// For "a/b.htm?audio=c.wav" the first piece adds a\b.htm, and the second piece
				// splits on '=' and adds its value, c.wav, both resolved against the page's
				// folder.
				foreach (string token in link.Split('?')) {
					string[] parameters = token.Split('=');
					if (parameters.Length > 1) {
						paths.Add(Paths.ExtractRelativePath(htmlDir, parameters[1]));
					} else {
						paths.Add(Paths.ExtractRelativePath(htmlDir, parameters[0]));
						//
						// Videos come with caption and menu files.
						//
						if (parameters[0].ToLower().EndsWith(".wmv")) {
							// ChangeExtension replaces only the last extension, so movie.wmv also
							// adds movie.cc.smi and movie.mnu.
							paths.Add(Paths.ExtractRelativePath(htmlDir, Path.ChangeExtension(parameters[0], ".cc.smi")));
							paths.Add(Paths.ExtractRelativePath(htmlDir, Path.ChangeExtension(parameters[0], ".mnu")));
						}
					}
				}
			}
		}
	}
}
