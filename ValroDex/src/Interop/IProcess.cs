using System;
using System.Runtime.Remoting;

namespace ValroDex.Interop
{
    /// <summary>
    /// Contract for controlling a process launched through StartProcess: request interfaces, wait
    /// on it, close or kill it.
    /// </summary>
    public interface IProcess
    {
        /// <summary>
        /// Request an interface from the process that executed the StartProcess method
        /// </summary>
        /// <param name="interfaceType">The Type of interface to be requested</param>
        /// <param name="millisecondsTimeout">The time in milliseconds to wait for the requested interface to be returned</param>
        object RequestInterface(Type interfaceType, int millisecondsTimeout);
        /// <summary>
        /// Request an interface from the process that executed the StartProcess method
        /// </summary>
        /// <param name="interfaceType">The Type of interface to be requested</param>
        object RequestInterface(Type interfaceType);
        /// <summary>
        /// Waits for the process to terminate
        /// </summary>
        void WaitForProcessExit();
        /// <summary>
        /// Waits for the process to become available for input
        /// </summary>
        void WaitForInputIdle();
        /// <summary>
        /// Requests that the process terminate
        /// </summary>
        void CloseProcess();
        /// <summary>
        /// Kills the executed process
        /// </summary>
        void KillProcess();
        /// <summary>
        /// Gets a boolean that indicates whether the executed process has terminated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [process has exited]; otherwise, <c>false</c>.
        /// </value>
        bool ProcessHasExited();
        /// <summary>
        /// Gets the process handle of the executed process.
        /// </summary>
        IntPtr GetProcessHandle();
        /// <summary>
        /// Gets the process id of the executed process.
        /// </summary>
        int GetProcessId();
    }
}
