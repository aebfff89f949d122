/*
 * Pairs an executable name with its parameter string, read-only through its public properties;
 * ExternalViewers creates one per matching XML entry.
 */
using System;

namespace ValroDex.Resources
{
	/// <summary>
	/// Summary description for ExternalViewer.
	/// </summary>
	public class ExternalViewer
	{
		internal string executable = String.Empty;
		internal string parameters = String.Empty;
		
		public ExternalViewer(string executable, string parameters)
		{
			this.executable = executable;
			this.parameters = parameters;
		}

		public string Executable { get{return this.executable;} }
		public string Parameters { get{return this.parameters;} }
	}
}
