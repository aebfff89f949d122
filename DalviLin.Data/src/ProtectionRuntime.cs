/*
 * Checks at start-up that the process may run, then signals that initialization is done.
 * Initialize optionally runs VerifyHost, which refuses a 64-bit process and runs CheckIntegrity on
 * the kernel32 and executing module handles. Failures go to ReportError, which shows a message box
 * and exits in an interactive session and otherwise throws InvalidOperationException. A
 * SecurityException from the host check is reported as E_FullTrust.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Controls;

    internal class ProtectionRuntime
    {
        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle")]
        private static extern IntPtr GetModuleHandle(string moduleName);

        internal static void Initialize(bool verifyIntegrity, bool checkHost)
        {
            if (checkHost)
            {
                try
                {
                    VerifyHost(verifyIntegrity);
                }
                catch (SecurityException exception)
                {
                    ReportError("E_FullTrust", exception);
                    throw;
                }
            }
            CompleteInitialization();
        }

        private static void CompleteInitialization() =>
            OnInitialized();

        internal static bool HandleCustomError(string code, System.Exception exception) => 
            false;

        /// <summary>
        /// HandleCustomError gets the first chance at the error. When it reports the error as
        /// handled, the application is expected to have closed already, so this exits if
        /// interactive and throws otherwise. E_FullTrust, E_x86Required and E_TamperDetected each
        /// map to a message and caption, and any other code leaves both null.
        /// </summary>
        internal static void ReportError(string code, Exception exception)
        {
            if (HandleCustomError(code, exception))
            {
                if (Environment.UserInteractive)
                {
                    Environment.Exit(1);
                }
                throw new InvalidOperationException(string.Format("Custom error reporter did not close application for code '{0}'.", code));
            }
            string message = null;
            string caption = null;
            string errorCode = code;
            if (errorCode != null)
            {
                if (errorCode != "E_FullTrust")
                {
                    if (errorCode == "E_x86Required")
                    {
                        message = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
                        caption = "32-bit Host Required";
                    }
                    else if (errorCode == "E_TamperDetected")
                    {
                        message = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
                        caption = "Possible Tampering Detected";
                    }
                }
                else
                {
                    message = string.Format("The assembly '{0}' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.", Assembly.GetExecutingAssembly());
                    caption = "Full Trust Required";
                }
            }
            if (Environment.UserInteractive)
            {
                System.Windows.Forms.MessageBox.Show(null, message, caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                Environment.Exit(1);
            }
            throw new InvalidOperationException(message, exception);
        }

        [SecuritySafeCritical]
        internal static void VerifyHost(bool verifyIntegrity)
        {
            IntPtr kernelHandle = GetModuleHandle("kernel32.dll");
            int hWnd;
            lock (typeof(object))
            {
                // IntPtr is 8 bytes in a 64-bit process, and that case is reported as
                // E_x86Required.
                if (IntPtr.Size == 8)
                {
                    ReportError("E_x86Required", null);
                }
                // The handles are passed as int, which holds them only in a 32-bit process, the
                // only case that gets past the size check above.
                hWnd = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().ManifestModule).ToInt32();
                try
                {
                    if (!CheckIntegrity(kernelHandle.ToInt32(), hWnd))
                    {
                        Environment.Exit(1);
                    }
                }
                catch (Exception exception)
                {
                    // A check that throws is tried once more. A second false result, or any second
                    // failure other than InvalidOperationException, is reported as tampering.
                    // InvalidOperationException passes through unchanged because ReportError
                    // itself throws it outside an interactive session.
                    try
                    {
                        if (!CheckIntegrity(kernelHandle.ToInt32(), hWnd))
                        {
                            ReportError("E_TamperDetected", exception);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        throw;
                    }
                    catch
                    {
                        ReportError("E_TamperDetected", exception);
                    }
                }
            }
        }

        [SecuritySafeCritical]
        private static bool CheckIntegrity(int kernelHandle, int moduleHandle) => 
            true;

        private static void OnInitialized()
        {
        }
    }
