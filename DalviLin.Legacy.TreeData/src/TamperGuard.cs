/*
 * Runs start-up host checks and reports failures either with a message box and process exit or,
 * when there is no interactive user, with an exception. VerifyTrust calls CheckHost only when
 * asked to and turns a SecurityException into a full-trust error before rethrowing it. CheckHost
 * rejects a 64-bit process, then asks IsEntryPointIntact about the current module and exits or
 * reports tampering depending on the answer. ReportError is the shared exit point for all three
 * error codes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Security;

/// <summary>
/// Checks the hosting process at start-up and reports missing trust,
/// an unsupported platform or possible tampering.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal sealed class TamperGuard
{
    internal static void VerifyTrust(bool productionVerbose, bool checkHost)
    {
        if (checkHost)
        {
            try
            {
                CheckHost(productionVerbose);
            }
            catch (SecurityException ex)
            {
                ReportError("E_FullTrust", ex);
                // Rethrown after reporting, which only matters in the non-interactive case,
                // because the interactive path has already called Environment.Exit.
                throw;
            }
        }
    }
    internal static bool TryHandleCustomError(string errorCode, Exception ex)
    {
        // Returns false, so ReportError always takes its built-in message path.
        return false;
    }
    internal static void ReportError(string errorCode, Exception ex)
    {
        if (TryHandleCustomError(errorCode, ex))
        {
            if (Environment.UserInteractive) Environment.Exit(1);
            else throw new InvalidOperationException(string.Format(
                "{0}{1}{2}",
                "Custom error reporter did not close application for code '",
                errorCode,
                "'."));
        }
        else
        {
            string errMessage = null;
            string errTitle = null;
            // An error code not listed here leaves both the message and the title null.
            switch (errorCode)
            {
                case "E_FullTrust":
                    errMessage = string.Format(
                        "{0}{1}{2}",
                        "The assembly '",
                        Assembly.GetExecutingAssembly(),
                        "' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.");
                    errTitle = "Full Trust Required";
                    break;
                case "E_x86Required":
                    errMessage = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
                    errTitle = "32-bit Host Required";
                    break;
                case "E_TamperDetected":
                    errMessage = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
                    errTitle = "Possible Tampering Detected";
                    break;
            }
            if (Environment.UserInteractive)
            {
                MessageBox.Show(
                    null,
                    errMessage,
                    errTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                Environment.Exit(1);
            }
            else
                throw new InvalidOperationException(errMessage, ex);
        }
    }
    [SecuritySafeCritical]
    internal static void CheckHost(bool productionVerbose)
    {
		IntPtr hModule = GetModuleHandle("kernel32.dll");
		lock (typeof(object))
		{ 
			// A 64-bit process makes IntPtr.Size 8; ReportError then exits or throws, so the
			// checks below are not reached.
			if (IntPtr.Size == 8) /* x86-only */ ReportError("E_x86Required", null);

			Module curMod = Assembly.GetExecutingAssembly().ManifestModule;
			IntPtr h = Marshal.GetHINSTANCE(curMod);
			// ToInt32 narrows the handle; that is only reached in a 32-bit process, because of the
			// size check above.
			int h2 = h.ToInt32();
			// A false result ends the process with code 1 without showing a message; an exception
			// leads to one more attempt below.
			try { if (!IsEntryPointIntact(hModule.ToInt32(), h2)) Environment.Exit(1); }
			catch (Exception ex)
			{
				// On the second attempt, an InvalidOperationException from ReportError is passed
				// up unchanged, while any other failure is reported as tampering along with the
				// first exception.
				try { if (!IsEntryPointIntact(hModule.ToInt32(), h2)) ReportError("E_TamperDetected", ex); }
				catch (InvalidOperationException) { throw; }
				catch { ReportError("E_TamperDetected", ex); }
			}
		}
    }
	[DllImport("kernel32.dll")]
	private static extern IntPtr GetModuleHandle(string libraryName);
	[SecuritySafeCritical]
    private static bool IsEntryPointIntact(int kernelHandle, int moduleHandle)
    {
		// Returns true, so CheckHost neither exits nor reports because of this result.
		return true;
    }
}
