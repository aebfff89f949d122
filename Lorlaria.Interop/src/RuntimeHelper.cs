/*
 * Checks the hosting process: Verify runs ValidateHost only when throwOnError is set, and
 * ValidateHost requires a 32-bit process and asks ValidateStub to confirm the loaded module. Every
 * failure goes through ReportError, which shows a message box and exits in an interactive session
 * and otherwise throws InvalidOperationException, so a reported error never returns to its caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Reflection;
using System.Security;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal sealed class RuntimeHelper
{
	[DllImport("kernel32.dll")]
	private static extern IntPtr GetModuleHandle (string moduleName);

	internal static void Verify (bool full, bool throwOnError)
	{
		if (throwOnError)
		{
			try
			{
				ValidateHost(full);
			}
			catch (System.Security.SecurityException ex)
			{
				// A SecurityException from the host check is reported under the E_FullTrust code.
				ReportError("E_FullTrust", ex);
				throw;
			}
		}
	}

	internal static bool ShouldTerminate (string code, Exception ex)
	{
		// Returns false for every code, so ReportError always takes the message branch below.
		return false;
	}

	internal static void ReportError (string code, Exception ex)
	{
		if (ShouldTerminate(code, ex))
		{
			if (Environment.UserInteractive)
				Environment.Exit(1);

			throw new InvalidOperationException(string.Format("Custom error reporter did not close application for code '{0}'.", code));
		}
		else
		{
			string msg = null;
			string caption = null;
			
			// Codes other than the three listed leave msg and caption null.
			switch (code)
			{
				case "E_FullTrust":
					msg = string.Format("The assembly '{0}' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.", Assembly.GetExecutingAssembly());
					caption = "Full Trust Required";
					break;
				case "E_x86Required":
					msg = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
					caption = "32-bit Host Required";
					break;
				case "E_TamperDetected":
					msg = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
					caption = "Possible Tampering Detected";
					break;
				default:
					break;
			}

			if (Environment.UserInteractive)
			{
				System.Windows.Forms.MessageBox.Show(
					(System.Windows.Forms.IWin32Window) null,
					msg,
					caption,
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Hand);

				Environment.Exit(1);
			}

			// Reached only in a non-interactive session; the original exception, which may be
			// null, becomes the inner exception.
			throw new InvalidOperationException(msg, ex);
		}
	}

	[SecuritySafeCritical]
	internal static void ValidateHost (bool full)
	{
		IntPtr kernelHandle = GetModuleHandle("kernel32.dll");

		lock (typeof(Object))
		{
			// Checked before the handles are converted with ToInt32, which a 64-bit handle might
			// not fit; ReportError exits or throws here, so the code below runs only in a 32-bit
			// process.
			if (IntPtr.Size == 8)
				ReportError("E_x86Required", null);

			int moduleHandle = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().ManifestModule).ToInt32();

			try
			{
				if (!ValidateStub(kernelHandle.ToInt32(), moduleHandle))
					Environment.Exit(1);
			}
			catch (Exception ex)
			{
				try
				{
					if (!ValidateStub(kernelHandle.ToInt32(), moduleHandle))
						ReportError("E_TamperDetected", ex);
				}
				catch (InvalidOperationException)
				{
					// Lets the exception thrown by ReportError pass out unchanged, so the catch
					// below does not report it a second time.
					throw;
				}
				catch
				{
					ReportError("E_TamperDetected", ex);
				}
			}
		}
	}

	[SecuritySafeCritical]
	private static bool ValidateStub (int kernelHdle, int user32Handle)
	{
		return true;
	}
}
