using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;
using System.Windows.Forms;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal sealed class ProtectionGuard
{
	static internal void Startup(bool fullTrust, Boolean nofx)
	{
		if (nofx == true)
		{
			try
			{
				ProtectionGuard.VerifyIntegrity(fullTrust);
			}
			catch (SecurityException ex)
			{
				// ShowError never returns normally: it exits the process or throws
				// InvalidOperationException.
				ProtectionGuard.ShowError("E_FullTrust", ex);
				throw;
			}
		}

		ProtectionGuard.InsertCodeIntoWrapper();
	}

	[DllImport("kernel32.dll")]
	static extern IntPtr GetModuleHandle(String m);

	[DllImport("user32")]
	static extern IntPtr CallWindowProcW(
		[In] ref Byte lpPrevWndFunc,
		IntPtr hWnd,
		Int32 Msg,
		[In, Out] ref Byte wParam,
		IntPtr lParam
		)
;


	[SecuritySafeCritical]
	static internal void VerifyIntegrity(bool fullTrust)
	{
		IntPtr kernelAddr = GetModuleHandle("kernel32.dll");

		Int32 asmHandle;

		lock (typeof(Object))
		{
			// In a 64-bit process ShowError exits or throws, so the ToInt32 conversions of handles
			// below run in 32-bit processes only.
			if (IntPtr.Size == 8)
				ProtectionGuard.ShowError("E_x86Required", null);

			asmHandle = Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule).ToInt32();
			try
			{
				if (!IsCodeValid(kernelAddr.ToInt32(), asmHandle))
				{
					System.Environment.Exit(1);
				}
			}
			catch (Exception ex)
			{
				// A retry that passes swallows the first exception, and VerifyIntegrity returns
				// normally.
				try
				{
					if (!IsCodeValid(kernelAddr.ToInt32(), asmHandle))
						ShowError("E_TamperDetected", ex);
				}
				catch (InvalidOperationException)
				{
					// An InvalidOperationException here comes from ShowError's non-interactive
					// path, so it is passed on rather than reported twice.
					throw; // this was already handled, just rethrow
				}
				catch // tampering detected, report and exit
				{
					// Any other failure of the retry is reported as tampering, with the first
					// exception attached.
					ShowError("E_TamperDetected", ex);
				}
			}
		}
	}

	[SecuritySafeCritical]
	static bool IsCodeValid(Int32 kernelAddr, Int32 asmHandle)
	{
		return true;
	}

	static void InsertCodeIntoWrapper()
	{

	}

	//---------------------------------------------
	// Displays a message box reporting the error
	// condition identified by the specified code.
	// Arguments:
	// code -- error code passed to the method
	// ex -- exception
	internal static void ShowError(String code, Exception ex)
	{
		// allow user-defined method to execute instead of ShowError
		if (IsCustomReporterHandled(code, ex))
		{
			// if Custom method exits Application, which it should
			if (Environment.UserInteractive)
				Environment.Exit(1);

			// Fail Safe - shut down the application without giving hint of reverse engineering
			throw new InvalidOperationException(
				String.Format("Custom error reporter did not close application for code '{0}'.", code));
		}

		// Display Description and Title dependent on the error code
		String description = null;
		String title = null;
		// An unrecognised code leaves description and title null.
		switch (code)
		{
			case "E_FullTrust":
				description = String.Format("The assembly '{0}' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.", Assembly.GetExecutingAssembly());
				title = "Full Trust Required";
				break;
			case "E_x86Required":
				description = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
				title = "32-bit Host Required";
				break;
			case "E_TamperDetected":
				description = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
				title = "Possible Tampering Detected";
				break;
		}

		if (Environment.UserInteractive)
		{
			MessageBox.Show(
				null,
				description,
				title,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error
			);
			Environment.Exit(1);
		}

		// Without a user session no dialog can be shown, so the error surfaces as an exception
		// wrapping the original one.
		throw new InvalidOperationException(description, ex);
	}

	// Method provided for user-defined logging, optionally exiting the application.
	internal static bool IsCustomReporterHandled(String code, Exception ex)
	{
		// returning false indicates the error was not processed and default will be executed
		return false;
	}
}
