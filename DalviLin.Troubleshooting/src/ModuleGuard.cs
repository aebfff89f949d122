/*
 * Runs start-up checks and turns any failure into an error box and exit, or into an exception when
 * no user is interactive. Initialize can run Execute, which stops a 64-bit process and then calls
 * ProcessOtherInfo with the kernel32 and assembly module handles. If that call throws, Execute
 * retries it once. Every failure path ends in ReportError, which never returns normally. As shown,
 * ProcessOtherInfo returns true, so Execute stops only a 64-bit process.
 */
using System;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Windows.Forms;
using System.Security;
using System.Runtime.InteropServices;
using DalviLin.Data;
using Allador.Util;

using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;


[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal sealed class ModuleGuard
{
    /// <summary>
    /// Returns the handle of a module that is already loaded; Execute uses it to get kernel32's
    /// handle for ProcessOtherInfo.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr GetModuleHandle(string lpModuleName);

    [DllImport("user32", EntryPoint = "CallWindowProcW", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr CallWindowProc([In] ref byte previousProc, IntPtr windowHandle, int message, [In, Out] ref byte wParam, IntPtr lParam);

    internal static void Initialize(bool verify, bool runChecks)
    {
        // When runChecks is false only GuardState runs; a SecurityException from Execute is
        // reported as E_FullTrust.
        if (runChecks)
        {
            try
            {
                Execute(verify);
            }
            catch (SecurityException error)
            {
                ReportError("E_FullTrust", error);

                throw;
            }
        }

        GuardState();
    }

    static void GuardState()
    {
        NoOperation();
    }

    internal static bool __ELActiveExceptionFilter(string code, Exception error)
    {
        return false;
    }

    internal static void ReportError(string code, Exception error)
    {
        // If the filter claims the error, the process exits when a user is interactive; otherwise
        // an InvalidOperationException names the code.
        if (__ELActiveExceptionFilter(code, error))
        {
            if (Environment.UserInteractive) Environment.Exit(1);

            throw new InvalidOperationException(String.Format("Custom error reporter did not close application for code '{0}'.", code));
        }

        string message = null;
        string caption = null;

        // An unknown code leaves both message and caption null.
        switch (code)
        {
            case "E_FullTrust":
                message = String.Format("The assembly '{0}' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.", Assembly.GetExecutingAssembly());
                caption = "Full Trust Required";
                break;
            case "E_x86Required":
                message = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
                caption = "32-bit Host Required";
                break;
            case "E_TamperDetected":
                message = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
                caption = "Possible Tampering Detected";
                break;
        }

        // An interactive session gets a modal error box and exit code 1. Otherwise, as in a
        // service, the error surfaces as an InvalidOperationException that wraps the original
        // exception.
        if (Environment.UserInteractive)
        {
            System.Windows.Forms.MessageBox.Show(null, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            Environment.Exit(1);
        }

        throw new InvalidOperationException(message, error);
    }

    [SecuritySafeCritical]
    internal static void Execute(bool verify)
    {
        IntPtr handle = GetModuleHandle("kernel32.dll");
        int instance;

        lock(typeof(object))
        {
            // A 64-bit process is stopped first; below, the handles are narrowed with ToInt32,
            // which throws OverflowException for 64-bit values outside the int range.
            if (IntPtr.Size == 8) ReportError("E_x86Required", null);

            instance = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().ManifestModule).ToInt32();

            // A false result exits quietly with code 1. An exception earns one retry, and a second
            // false result or exception is reported as E_TamperDetected.
            try
            {
                if (!ProcessOtherInfo(handle.ToInt32(), instance))
                    Environment.Exit(1);
            }
            catch (Exception error)
            {
                try
                {
                    if (!ProcessOtherInfo(handle.ToInt32(), instance))
                        ReportError("E_TamperDetected", error);
                }
                catch (InvalidOperationException)
                {
                    // Rethrown as is, so an InvalidOperationException raised by ReportError itself
                    // when no user is interactive isn't reported a second time by the catch below.
                    throw;
                }
                catch
                {
                    ReportError("E_TamperDetected", error);
                }
            }
        }
    }

    [SecuritySafeCritical]
    static bool ProcessOtherInfo(int handle, int instance)
    {
        return true;
    }

    static void NoOperation()
    {
    }
}
