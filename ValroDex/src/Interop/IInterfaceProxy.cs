namespace ValroDex.Interop
{
    /// <summary>
    /// Interface that defines the methods that must be implemented by objects returned by the RequestInterface for IProcess
    /// </summary>
    public interface IInterfaceProxy
    {
        /// <summary>
        /// Executes a method on the server responding to the interface request.
        /// </summary>
        /// <param name="methodTimeout">Time in milliseconds to wait for a response from a remote process</param>
        /// <param name="methodName">Name of the method to execute</param>
        /// <param name="parameters">Parameters to pass to the method</param>
        /// <returns>The return value of the method</returns>
        object[] ExecuteMethod(int methodTimeout, string methodName, params object[] parameters);
        /// <summary>
        /// Releases the managed interface.
        /// </summary>
        void ReleaseInterface();
    }
}
