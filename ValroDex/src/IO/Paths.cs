/*
 * Static path helpers: a per-user temp folder resolved from the registry, lookup of a file along a
 * semicolon-separated search path, case-insensitive comparison of full paths, ancestor tests,
 * prefix stripping and a best-effort recursive delete.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace ValroDex.IO
{
	public class Paths
	{
		private Paths()
		{
		}

		public static string TempPath
		{
			get
			{
				string retVal = string.Empty;
				try
				{
					using(RegistryKey LocalMachine = Registry.LocalMachine)
					{
						RegistryKey of = LocalMachine.OpenSubKey(@"Software\ValroDex\OutFront\Preferences\Folders");

						if (of != null)
						{
							using (of)
							{
								object objTempPath = of.GetValue("");
								if (objTempPath != null)
									retVal = objTempPath.ToString();
							}
						}
					}
				}
				catch
				{
				}

				// An absent key, a missing or null default value, or any registry error falls back
				// to the system temp path. The USERNAME subfolder is then added and created, and a
				// trailing backslash is appended.
				if (retVal == string.Empty) retVal = Path.GetTempPath();

				try
				{
					string userName = System.Environment.GetEnvironmentVariable("USERNAME");
					if (userName != null && userName != string.Empty)
						retVal = Path.Combine(retVal, userName);
				}
				catch {}

				if (!Directory.Exists(retVal)) 
					Directory.CreateDirectory(retVal);

				if (!retVal.EndsWith(@"\")) retVal += @"\";

				return retVal;
			}
		}

		public static string FindFile(string filename, string searchPath)
		{
			string retVal = filename;

			bool exists;
			// Entries are trimmed and tried in order, and the first file that exists wins. If none
			// exists, the bare filename comes back unchanged; for example, "a.dll" with @"C:\x;
			// C:\y" tests C:\x\a.dll, then C:\y\a.dll.
			foreach(string path in searchPath.Split(';'))
			{
				string tmp = Path.Combine(path.Trim(), filename);
				exists = File.Exists(tmp);
				if(exists)
				{
					retVal = tmp;
					break;
				}
			}
			return retVal;
		}

		public static bool ComparePaths(string path1, string path2)
		{
			return String.Compare(Path.GetFullPath(path1),Path.GetFullPath(path2),true) == 0;
		}

		public static bool IsSubPath(string path1, string path2)
		{
			if(Path.IsPathRooted(path2))
			{
				bool retVal = false;
				string testPath = path2;
				// Walks path2 up through its parents until one equals path1: C:\a against C:\a\b\c
				// tests C:\a\b\c, C:\a\b, then C:\a and returns true. GetDirectoryName yields null
				// past the root, which ends the loop with false.
				while(!retVal && testPath.Length > 0)
				{
					retVal = Paths.ComparePaths(path1, testPath);
					if(!retVal)
					{
						testPath = Path.GetDirectoryName(testPath);
						if(testPath == null)
							break;
					}
				}
				return retVal;
			}
			else
			{
				return Directory.Exists(Path.Combine(path1,path2));
			}
		}

		public static string ExtractRelative(string rootPath, string relativePath)
		{
			if(rootPath.Length > 0)
			{
				string tmp = Path.GetFullPath(rootPath);
				if(!tmp.EndsWith(Path.DirectorySeparatorChar.ToString()))
					tmp = tmp + Path.DirectorySeparatorChar;
				string tmp2 = Path.GetFullPath(relativePath);
				if(tmp2.ToLower().IndexOf(tmp.ToLower()) == 0)
					return tmp2.Remove(0, tmp.Length);
				else
					return relativePath;
			}
			else
				return relativePath; // this is probably a serious error but we can't tell
		}
		public static void DeleteDirectoryTree(string dir)
		{
			if(Directory.Exists(dir))
			{
				string[] subDirs = Directory.GetDirectories(dir);
				foreach(string subDir in subDirs)
				{
					DeleteDirectoryTree(subDir);
				}
				string[] files = Directory.GetFiles(dir);
				foreach(string file in files)
				{
					try
					{
						File.Delete(file);
					}
					catch{} // just live with any that can't be deleted
				}
				try
				{
					Directory.Delete(dir);
				}
				catch{} // just live with any that can't be deleted as well as directories not deleted also
			}
		}
	}
}
