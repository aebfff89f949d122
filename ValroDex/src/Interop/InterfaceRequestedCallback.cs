namespace ValroDex.Interop
{
    /// <summary>
    /// A delegate which supports a StartProcess for the IProcess object,
    /// which then supports defined operations (i.e. RequestInterface)
    /// on the executed process
    /// </summary>
    /// <param name="e">Data passed to the delegate from the StartProcess for the IProcess object.</param>
    public delegate void InterfaceRequestedCallback(InterfaceRequestedArgs e);
}
