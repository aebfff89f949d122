/*
 * Deletes registered directories, with their contents, when the process exits. Registering a path
 * adds it to a static list, and only the first registration hooks ProcessExit. The exit handler
 * tries a recursive delete, then a plain delete, and ignores every failure.
 */
using System;
using System.Collections.Specialized;
using System.IO;

namespace ValroDex.IO
{
	public class PathUtils
	{
		static internal StringCollection _savedPath = new StringCollection();
		static bool _registerDomainUnload = true;

		public PathUtils()
		{
		}

		public static void RegisterPathForCleanup(string path)
		{
			if(_registerDomainUnload)
			{
				AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
			_registerDomainUnload = false;
			}
			_savedPath.Add(path);
		}
		public static void CreateAndRegisterPath(string path)
		{
			try
			{
				Directory.CreateDirectory(path);
				// This is reached only if CreateDirectory did not throw, so a path that failed to
				// be created is never registered, and the exception is swallowed.
				RegisterPathForCleanup(path);
			}
			catch(Exception)
			{
			}
		}
		public static string CreateAndRegisterTempPath()
		{
			string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			CreateAndRegisterPath(tmp);
			return tmp;
		}

		private static void OnProcessExit(object sender, EventArgs e)
		{
			foreach(string path in _savedPath)
			{
				try
				{
					if (Directory.Exists(path))
					{
						try
						{
							Directory.Delete(path, true);
						}
						catch(Exception)
						{
							if (Directory.Exists(path))
								Directory.Delete(path);
						}
					}
				}
				catch(Exception)
				{
				}
			}
		}
	}
}
