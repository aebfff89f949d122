namespace ValroDex.Resources
{
	#region Imports

	using Common;
	using ValroDex.Interop;

	#endregion

	/// <summary>
	/// Allows a connection to a remote <see cref="IResourceViewer"/>.
	/// </summary>
	public class ResourceViewerStub : InterfaceStub, IResourceViewer
	{
		#region Constructors

		/// <summary>
		///  Initializes a new instance of the <see cref="ResourceViewerStub"/> class. 
		/// </summary>
		/// <param name="proxy">
		///  The proxy that the stub will use to connect to the remote object.
		/// </param>
		public ResourceViewerStub(IInterfaceProxy proxy) : base(proxy)
		{
		}

		#endregion

		#region IResourceViewer Members

		/// <summary>
		/// Loads the specified resource.
		/// </summary>
		public void LoadResource(string resourceXml, string contextXml, IResourceRequestor requestor, IDataRetriever dataRetriever)
		{
			this.MethodTimeout = 60000;
			this.ExecuteRemoteMethod("LoadResource", new object[] { resourceXml, contextXml, 
																	new InterfaceParameter(requestor, "requestor"), 
																	dataRetriever != null ? new InterfaceParameter(dataRetriever, "dataRetriever") : null });
		}

		/// <summary>
		/// Causes the remote IResourceViewer to close the resource.
		/// </summary>
		public void CloseResource(bool suppressResponses, bool terminateViewer)
		{
			this.MethodTimeout = 0;
			this.ExecuteRemoteMethod("CloseResource", new object[] {suppressResponses, terminateViewer});
		}

		#endregion
	}
}
