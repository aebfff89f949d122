namespace ValroDex.Resources
{
	#region Imports

	using Common;
	using ValroDex.Interop;

	#endregion

	/// <summary>
	/// Allows a connection to a remote <see cref="IResourceEditor"/>.
	/// </summary>
	public class ResourceEditorStub : InterfaceStub, IResourceEditor
	{
		#region Constructors

		/// <summary>
		///  Initializes a new instance of the <see cref="ResourceEditorStub"/> class. 
		/// </summary>
		/// <param name="proxy">
		///  The proxy that the stub will use to connect to the remote object.
		/// </param>
		public ResourceEditorStub(IInterfaceProxy proxy) : base(proxy)
		{
			// Use an infinite method timeout (meaning real-time calls are blocking)
			this.MethodTimeout = -1;
		}

		#endregion

		#region IResourceEditor Members

		/// <summary>
		/// Causes the remote <see cref="IResourceEditor"/> object to modify configuration.
		/// </summary>
		public Resource EditResource(string resourceXml, string contextXml, IDataRetriever dataRetriever)
		{
			object[] returnValues = this.ExecuteRemoteMethod("EditResource", new object[] { resourceXml, contextXml, new InterfaceParameter(dataRetriever, "dataRetriever") });
			if (returnValues != null && returnValues.Length > 0)
				return new Resource(returnValues[0].ToString());

			return null;
		}

		/// <summary>
		/// Tells the remote <see cref="IResourceEditor"/> to complete editing.
		/// </summary>
		public void FinishEditing()
		{
			this.ExecuteRemoteMethod("FinishEditing", new object[] {});
		}

		#endregion
	}
}
