using System;
using System.IO;
using System.Collections;

namespace ValroDex.Resources
{
	/// <summary>
	/// Summary description for LinkedFiles.
	/// </summary>
	/// <remarks>
	/// This class is inherited from the InfiniteMarshalByRef class
	/// in order to allow objects of this type to be passed across various
	/// appdomain boundries without the receiving AppDomain destorying the
	/// object prior to the sending AppDomain.
	/// </remarks>
	public class LinkedFiles : Interop.InfiniteMarshalByRef, ICollection
	{
		/// <summary>
		/// The list of LinkedFiles
		/// </summary>
		protected ArrayList List = new ArrayList();
		
		public LinkedFiles()
		{
		}

		/// <summary>
		/// Gets an indexed LinkedFile
		/// </summary>
		/// <param name="index">Indexed ID of LinkedFile</param>
		public string this[int index]
		{
			get
			{
				// An index outside the list throws ArgumentOutOfRangeException.
				LinkedFile linkedFile = (LinkedFile)List[index];
				if(linkedFile.TargetFilename.Length > 0)
					return linkedFile.TargetFilename;
				return linkedFile.SourceFilename;
			}
		}

		/// <summary>
		/// Gets an indexed LinkedFile
		/// </summary>
		/// <param name="shortFilename">The filename without a full path</param>
		public string this[string shortFilename]
		{
			get
			{
				string a = string.Empty;
				int i = IndexOfShortFilename(shortFilename);
				if(i > -1)
				{
					LinkedFile linkedFile = (LinkedFile)List[i];
					if(linkedFile.TargetFilename.Length > 0)
						return linkedFile.TargetFilename;
					return linkedFile.SourceFilename;
				}
				// No match returns an empty string, not null.
				return a;
			}
		}
		
		/// <summary>
		/// Adds a LinkedFile to this collection
		/// </summary>
		/// <param name="linkedFile">LinkedFile to add</param>
		public int Add(LinkedFile linkedFile)
		{
			return List.Add(linkedFile);
		}

		/// <summary>
		/// Adds a LinkedFile to this collection
		/// </summary>
		/// <param name="sourceFilename">Source file to add</param>
		public int Add(string sourceFilename)
		{
			return List.Add(new LinkedFile(sourceFilename));
		}

		/// <summary>
		/// Adds a LinkedFile to this collection
		/// </summary>
		/// <param name="sourceFilename">Source file to add</param>
		/// <param name="targetFilename">Target file to add</param>
		public int Add(string sourceFilename, string targetFilename)
		{
			return List.Add(new LinkedFile(sourceFilename, targetFilename));
		}
		
		/// <summary>
		/// Inserts a LinkedFile at the specified index
		/// </summary>
		/// <param name="index">The index to instert at </param>
		/// <param name="linkedFile">LinkedFile to insert</param>
		public void Insert(int index, LinkedFile linkedFile)
		{
			List.Insert(index, linkedFile);
		}

		/// <summary>
		/// Remove a LinkedFile
		/// </summary>
		/// <param name="linkedFile">LinkedFile to remove </param>
		public void Remove(LinkedFile linkedFile)
		{
			List.Remove(linkedFile);
		}

		/// <summary>
		/// Remove all elements
		/// </summary>
		public void Clear()
		{
			List.Clear();
		}

		/// <summary>
		/// Count of LinkedFiles
		/// </summary>
		public int Count
		{
			get
			{
				return List.Count;
			}
		}

		/// <summary>
		/// Gets the index of a LinkedFile with a matching shortFilename
		/// </summary>
		/// <param name="shortFilename">shortFilename</param>
		/// <returns>returns -1 if not found</returns>
		public int IndexOfShortFilename(string shortFilename)
		{
			int i = 0;
			foreach(LinkedFile lf in List)
			{
				// Compares only the file name part, ignoring case. The first match wins when names
				// repeat in different folders.
				if(string.Compare(shortFilename, Path.GetFileName(lf.SourceFilename), true) == 0)
					return i;
				++i;
			}
			return -1;
		}

		/// <summary>
		/// Copies a temporary linked file to the temp directory and sets the targetFilename attribute
		/// </summary>
		/// <param name="context">The Context class contains source paths</param>
		/// <param name="idx">Index indicating the inked file</param>
		public void ResetFile( Context context, int idx )
		{
			ResetFile(context, idx, true);
		}

		/// <summary>
		/// Copies a temporary linked file to the temp directory and sets the targetFilename attribute
		/// </summary>
		/// <param name="context">The Context class contains source paths</param>
		/// <param name="idx">Index indicating the inked file</param>
		/// <param name="overrideExisting">If a target file already exists, overwrite it with the source file.</param>
		internal void ResetFile( Context context, int idx, bool overrideExisting )
		{
			LinkedFile lf = (LinkedFile)List[idx];
			// Files with an empty source are skipped. Without overrideExisting, a file that
			// already has a target keeps it.
			if((lf.TargetFilename.Length == 0 || overrideExisting) && lf.SourceFilename.Length > 0)
			{
				string src = lf.SourceFilename;
				// Only relative sources are copied. Rooted sources, and sources missing under
				// PackagePath, are left unchanged, so the indexers keep returning the source.
				if(!Path.IsPathRooted(src))
				{
					src = Path.Combine(context.PackagePath, src);
					if(File.Exists(src))
					{
						string tmp=Path.Combine(
							Path.GetTempPath(),
							context.Id.ToString()
							);

						// Keeps the source's relative subfolder under the session temp folder, so
						// the copy sits at the same relative depth.
						string dir = Path.GetDirectoryName(
							Path.Combine(
							tmp,
							lf.SourceFilename
							)
							);

						// A new GUID name on each reset, so every copy is a new file and earlier
						// copies stay on disk.
						string dst = Path.Combine(
							dir,
							Guid.NewGuid().ToString() + Path.GetExtension(lf.SourceFilename)
							);

						lf.SetTargetFilename(dst);
						Directory.CreateDirectory(Path.GetDirectoryName(lf.TargetFilename));
						// overwrite is false, but the fresh GUID name avoids a clash.
						File.Copy(src, lf.TargetFilename, false);
						// Clears read-only and other attributes inherited from the source, so the
						// copy can be changed or deleted.
						File.SetAttributes(lf.TargetFilename, FileAttributes.Normal);
					}
				}
			}
		}

		/// <summary>
		/// Copies a temporary linked file to the temp directory and sets the targetFilename attribute
		/// </summary>
		/// <param name="context">The Context class contains source paths</param>
		/// <param name="shortFilename">The short filename to reset</param>
		public void ResetFile( Context context, string shortFilename )
		{
			int idx = IndexOfShortFilename(shortFilename);
			if(idx > -1)
				ResetFile(context, idx);
		}
		
		#region ICollection Interface

		/// <summary>
		/// Gets a value indicating whether access to the ICollection is synchronized (thread-safe).
		/// </summary>
		public bool IsSynchronized
		{
			get{return List.IsSynchronized;}
		}

		/// <summary>
		/// Copies the entire ICollection to a compatible one-dimensional Array, starting at the specified index of the target array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			List.CopyTo(array, index);
		}
		
		/// <summary>
		/// Gets an object that can be used to synchronize access to the ICollection.
		/// </summary>
		public object SyncRoot
		{
			get{return List.SyncRoot;}
		}
		#endregion

		#region IEnumerable Interface

		/// <summary>
		/// Returns an enumerator that can iterate through a collection.
		/// </summary>
		/// <returns></returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
		#endregion
	}
}
