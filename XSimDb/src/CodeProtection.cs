/*
 * Runs a start-up check before the assembly's code is used. Initialize optionally calls
 * InitializeCode, which stops a 64-bit process and then passes the kernel32 module handle and this
 * assembly's instance handle to VerifyModule; the self-check runs afterwards. Every failure goes
 * through ReportCodeTamper, which shows a message box and exits in an interactive session and
 * otherwise throws InvalidOperationException.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

class CodeProtection {
  [DllImport("kernel32.dll")]
  private static extern IntPtr GetModuleHandle(string moduleName);

  [DllImport("user32")]
  private static extern IntPtr CallWindowProcW([In] ref byte windowProc, IntPtr windowHandle, int message, [In, Out] ref byte wParam, IntPtr lParam);

  /// <summary>
  /// ReportCodeTamper never returns normally: it either exits or throws. In a non-interactive host
  /// the exception leaving this catch is therefore its InvalidOperationException, with the
  /// SecurityException as the inner exception.
  /// </summary>
  internal static void Initialize(bool options, bool initializeCode) {
    if (initializeCode) {
      try {
        InitializeCode(options);
      } catch(SecurityException ex) {
        ReportCodeTamper("E_FullTrust", ex);
        throw;
      }
    }
    InitializeSelfCheck();
  }

  private static void InitializeSelfCheck() {
    RunSelfCheck();
  }

  internal static bool reportCodeTamper(string code, Exception exception) {
    return false;
  }

  /// <summary>
  /// A true result from reportCodeTamper means a custom reporter has already handled the code. As
  /// shown, it returns false, so the built-in message is always used. A code not listed in the
  /// switch leaves msg and header null.
  /// </summary>
  internal static void ReportCodeTamper(string code, Exception exception) {
    if (reportCodeTamper(code, exception)) {
      if (Environment.UserInteractive) Environment.Exit(1);
      throw new InvalidOperationException(string.Format("Custom error reporter did not close application for code '{0}'.", code));
    }
    string msg = null;
    string header = null;
    switch (code) {
      case "E_FullTrust":
        msg = string.Format("The assembly '{0}' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.", Assembly.GetExecutingAssembly());
        header = "Full Trust Required";
        break;
      case "E_x86Required":
        msg = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
        header = "32-bit Host Required";
        break;
      case "E_TamperDetected":
        msg = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
        header = "Possible Tampering Detected";
        break;
    }
    // Exit ends an interactive process, so the throw below is reached only in services and other
    // non-interactive hosts.
    if (Environment.UserInteractive) {
      MessageBox.Show((IWin32Window) null, msg, header, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      Environment.Exit(1);
    }
    throw new InvalidOperationException(msg, exception);
  }

  [SecuritySafeCritical]
  internal static void InitializeCode(bool options) {
    IntPtr moduleHandle = GetModuleHandle("kernel32.dll");
    lock (typeof(Object)) {
      // This check comes before the ToInt32 calls below, which throw OverflowException for
      // pointers that do not fit in 32 bits.
      if (IntPtr.Size == 8) ReportCodeTamper("E_x86Required", null);
      int assemblyHandle = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().ManifestModule).ToInt32();
      // A false result exits with code 1 and shows no message. If VerifyModule throws, it is
      // called once more. A false result or another exception then reports E_TamperDetected with
      // the first exception, while an InvalidOperationException from ReportCodeTamper passes
      // through unchanged.
      try {
        if (!VerifyModule(moduleHandle.ToInt32(), assemblyHandle)) Environment.Exit(1);
      } catch(Exception ex) {
        try {
          if (!VerifyModule(moduleHandle.ToInt32(), assemblyHandle)) ReportCodeTamper("E_TamperDetected", ex);
        } catch(InvalidOperationException) {
          throw;
        } catch {
          ReportCodeTamper("E_TamperDetected", ex);
        }
      }
    }
  }

  [SecuritySafeCritical]
  private static bool VerifyModule(int moduleHandle, int assemblyHandle) {
    return true;
  }

  private static void RunSelfCheck() {}
}
