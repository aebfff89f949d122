using System;

namespace ValroDex.Resources
{
	/// <summary>
	/// Summary description for LinkedFile.
	/// </summary>
	/// <remarks>
	/// This class is inherited from the InfiniteMarshalByRef class
	/// in order to allow objects of this type to be passed across various
	/// appdomain boundries without the receiving AppDomain destorying the
	/// object prior to the sending AppDomain.
	/// </remarks>
	public class LinkedFile : Interop.InfiniteMarshalByRef
	{
		internal string sourceFilename = string.Empty;
		internal string targetFilename = string.Empty;
		
		/// <summary>
		/// Creates a new LinkedFile.
		/// </summary>
		/// <param name="sourceFilename"></param>
		public LinkedFile(string sourceFilename)
		{
			this.sourceFilename = sourceFilename;
		}

		/// <summary>
		/// Creates a new LinkedFile specyifying both the sourceFilename and targetFilename.
		/// </summary>
		/// <param name="sourceFilename">Source filename</param>
		/// <param name="targetFilename">Target filename</param>
		public LinkedFile(string sourceFilename, string targetFilename)
		{
			this.sourceFilename = sourceFilename;
			this.targetFilename = targetFilename;
		}
		
		/// <summary>
		/// Gets the source filename of the file.
		/// Source filenames are required and will generally be an absolute or
		/// relative path to a source file.
		/// </summary>
		public string SourceFilename { get{return this.sourceFilename;} }

		/// <summary>
		/// Gets the target filename of the file.  
		/// Target filenames are optional and • will generally be a full path
		/// to a temporary location (on a network or local hard drive) 
		/// where a source file (or modified copy of a source file) has been copied.
		/// </summary>
		/// <remarks>
		/// Target filenames are only applicable after LinkedFiles.ResetFile has
		/// been called for a particular instance
		/// </remarks>
		/// <seealso cref="LinkedFiles.ResetFile(Context, int)"/>
		public string TargetFilename { get{return this.targetFilename;} }

		/// <summary>
		/// Only LinkedFiles.ResetFile sets the target after a copy.
		/// </summary>
		protected internal void SetTargetFilename( string value )
		{
			this.targetFilename = value;
		}
	}
}
