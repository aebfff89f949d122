/*
 * Fetches a resource as bytes or text. File URIs are read from disk; other schemes go through
 * WebRequest with a 10-second timeout, where any failure yields an empty array. Text retrieval
 * then expands include directives by fetching each relative include recursively, using a
 * per-thread set of files being expanded to stop include cycles.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValroDex.IO
{
	public class URL
	{
		[ThreadStatic]
		private static HashSet<string> includeChain;

		private URL()
		{
		}

		public static byte[] RetrieveBytes(string url)
		{
			byte[] retVal = new byte[0];
			Uri uri = new Uri(url);
			
			if(uri.IsFile)
			{
				using(FileStream fs = new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					retVal = new byte[fs.Length];
					fs.Read(retVal, 0, Convert.ToInt32(fs.Length));
				}
			}
			else
			{
				System.Net.WebRequest request = System.Net.WebRequest.Create(uri);
				request.Timeout = 10000;
				try
				{
					System.Net.WebResponse response = request.GetResponse();
					try 
					{
						using(Stream istrm = response.GetResponseStream())
						using(MemoryStream ms = new MemoryStream())
						{
							istrm.CopyTo(ms);
							retVal = ms.ToArray();
						}
					} 
					finally 
					{
						response.Close();
					}
				}
				catch
				{
					retVal = new byte[0];
				}
			}
			return retVal;
		}

		public static string RetrieveText(string url)
		{
			string retVal = string.Empty;

			byte[] data = RetrieveBytes(url);
			if(data.Length > 0)
			{
				using(MemoryStream ms = new MemoryStream(data))
				{
					using(StreamReader sr = new StreamReader(ms))
					{
						retVal = sr.ReadToEnd();
						// now include files
						string urlpath = Path.GetDirectoryName(url);
						System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(retVal, @"<!--#include\s+file=""(.*?)""\s*-->");
						// Matches are handled last to first, so removing or inserting text never
						// shifts the Index of a match still to come. Each directive is always
						// removed, and it is replaced only for a relative include not already
						// being expanded on this thread.
						for (int i=matches.Count-1; i>=0; i--)
						{
							System.Text.RegularExpressions.Match m = matches[i];
							string includeName = m.Groups[1].Value;
							retVal = retVal.Remove(m.Index, m.Length);
							if (IsRelativeInclude(includeName))
							{
								string includeFile = Path.Combine(urlpath, includeName);
								if (includeChain == null)
									includeChain = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
								if (includeChain.Add(includeFile))
								{
									try
									{
										retVal = retVal.Insert(m.Index, URL.RetrieveText(includeFile));
									}
									finally
									{
										// Removing the file once its expansion ends lets the same
										// file be included again elsewhere, so only nested repeats
										// are skipped.
										includeChain.Remove(includeFile);
									}
								}
							}
						}
					}
				}
			}

			return retVal;
		}

		private static bool IsRelativeInclude(string includeName)
		{
			string name = Uri.UnescapeDataString(includeName);
			if (name.IndexOf(':') >= 0 || Path.IsPathRooted(name))
				return false;
			foreach (string segment in name.Split('/', '\\'))
			{
				// A segment made only of dots and spaces that contains "..", such as ".." in
				// "../x.htm", rejects the include, while "." on its own passes.
				if (segment.TrimEnd(' ', '.').Length == 0 && segment.IndexOf("..", StringComparison.Ordinal) >= 0)
					return false;
			}
			return true;
		}

	}
}
