/*
 * Maps lowercase common interface names to stub type names and resolves them with Type.GetType.
 * Both FindStubType overloads reduce the interface to its common name first. An empty name, a
 * missing entry or a stub name that does not resolve gives null.
 */
using System;
using System.Collections;

namespace ValroDex.Interop
{
	public class StubManager
	{
		private StubManager()
		{
		}

		internal static Hashtable _stubs;
		static StubManager()
		{
			_stubs = new Hashtable();
			// add mappings of form
			// interfaceType, stubType
			_stubs["valrodex.interop.idataobject"] = "ValroDex.Interop.IDataObjectStub";
			_stubs["valrodex.interop.iprocess"] = "ValroDex.Interop.IProcessStub";
			_stubs["valrodex.ofglobal.iglobal"] = "ValroDex.OFGlobal.IGlobalStub";
			_stubs["valrodex.ofprometric.iprometric"] = "ValroDex.OFProMetric.IProMetricStub";
			_stubs["valrodex.ofprometric.iscratch"] = "ValroDex.OFProMetric.IScratchStub";
			_stubs["valrodex.ofworkbench.ifileaccess"] = "ValroDex.OFWorkbench.IFileAccessStub";
			// Looked up by common name; the stub lives in ValroDex.Resources, so its name carries the assembly.
			_stubs["iresourceviewer"] = "ValroDex.Resources.ResourceViewerStub, ValroDex.Resources";
		}

		public static Type FindStubType(string interfaceName)
		{
			Type retval = null;
			if(interfaceName != String.Empty)
			{
				string tmp = Messages.CommonName(interfaceName);
				// Lowercasing the common name lets it match the keys, which are all stored in
				// lowercase. Type.GetType returns null rather than throwing when the stub type
				// cannot be found.
				string stubName = (string)_stubs[tmp.ToLower()];
				if(stubName != null && stubName != String.Empty)
					retval = Type.GetType(stubName);
			}
			return retval;
		}
		public static Type FindStubType(Type interfaceType)
		{
			return FindStubType(Interop.Messages.CommonName(interfaceType));
		}
	}
}
