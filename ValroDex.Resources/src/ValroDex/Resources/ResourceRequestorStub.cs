namespace ValroDex.Resources
{
	#region Imports

	using ValroDex.Interop;

	#endregion

	/// <summary>
	/// Allows a connection to a remote <see cref="IResourceRequestor"/> object.
	/// </summary>
	public class ResourceRequestorStub : InterfaceStub, IResourceRequestor
	{
		#region Constructors

		/// <summary>
		///  Initializes a new instance of the <see cref="ResourceRequestorStub"/> class. 
		/// </summary>
		/// <param name="proxy">
		///  The proxy that the stub will use to connect to the remote object.
		/// </param>
		public ResourceRequestorStub(IInterfaceProxy proxy) : base(proxy)
		{
		}

		#endregion

		#region IResourceRequestor Members

		/// <summary>
		/// Notifies the target <see cref="IResourceRequestor"/> that the simulation host is closing.
		/// </summary>
		public void NotifySimClosing()
		{
			// The remote member is named by this literal, so renaming NotifySimClosing on the
			// interface means changing this string too. The empty array means the call takes no
			// arguments.
			this.ExecuteRemoteMethod("NotifySimClosing", new object[] {});
		}

		/// <summary>
		/// Submits a viewer response to the target IResourceRequestor.
		/// </summary>
		/// <param name="viewerResponseXml">
		///		A ViewerResponse, in XML format, to be submitted to the requesting viewer's container.
		/// </param>
		public void SubmitResponse(string viewerResponseXml)
		{
			// The array order must match the remote method's parameter order. The XML is passed
			// through unchanged.
			this.ExecuteRemoteMethod("SubmitResponse", new object[] {viewerResponseXml});
		}

		#endregion
	}
}
