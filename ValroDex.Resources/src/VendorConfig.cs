/*
 * Runs startup host checks and reports fatal startup errors. When pubd is true, Run calls
 * VerifyHost and turns a SecurityException into the E_FullTrust error; it then calls callMe, which
 * forwards to enableNativeExports. VerifyHost stops 64-bit processes and passes the kernel32
 * handle and this module's base address to CertificateCheck. Every failure goes through
 * ShowErrorAndExit, which first asks UserDefinedErrorHook and then either shows a message box and
 * exits, or throws when no user is present.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;

internal class VendorConfig
{
    static internal System.Collections.Generic.Dictionary<string, int> IconIndexes;
    
    /// <summary>
    /// GetModuleHandle returns the handle of a module already loaded in the process, or IntPtr.Zero
    /// if it is not loaded.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle")]
    static extern IntPtr GetModuleHandle(string lpModuleName);
    [DllImport("user32", EntryPoint = "CallWindowProcW")]
    static extern IntPtr CallWindowProc ([In] ref byte lpPrevWndFunc, IntPtr hWnd, Int32 Msg, [In, Out] ref byte wParam, IntPtr lParam);
    
    static internal void Run(bool debug, bool pubd )
    {
        if(pubd)
        {
            // ShowErrorAndExit either exits or throws, so the rethrow only matters if that
            // changes.
            try { VerifyHost(debug); }
            catch(System.Security.SecurityException x) { ShowErrorAndExit("E_FullTrust", x); throw;}
        }
        callMe();
    }
    
    static void callMe()
    {
        enableNativeExports();
    }
    
    /// <summary>
    /// As written it returns false for every error type, so ShowErrorAndExit always takes the
    /// built-in message path.
    /// </summary>
    static internal bool UserDefinedErrorHook(string errorType, Exception e)
    {
        // Return true to suppress any built-in user defined error hanlding
        // and to instead call the ShowErrorAndExit funtion.
        // Return false to allow built-in user defined error handling and exit
        return false;
    }
    
    static internal void ShowErrorAndExit(string errorType, Exception e)
    {

        // Perform required custom error handling and exit application.
        // If function returns, application will exit with a default error message
        if( UserDefinedErrorHook( errorType, e ) )
        {
            // A true hook result is expected to have closed the application; without an
            // interactive session there is nothing to exit quietly, so it throws instead.
            if(Environment.UserInteractive)
                Environment.Exit(1);
            throw new InvalidOperationException(String.Format("Custom error reporter did not close application for code '{0}'.", errorType));
        }
        string messgae = null;
        string caption = null;
        // An unrecognised error type leaves message and caption null, so the message box shows
        // empty text.
        switch(errorType)
        {
            case "E_FullTrust":
                messgae = String.Format("The assembly '{0}' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.", Assembly.GetExecutingAssembly());
                caption = "Full Trust Required";
                break;
            case "E_x86Required":
                messgae = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
                caption = "32-bit Host Required";
                break;
            case "E_TamperDetected":
                messgae = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
                caption = "Possible Tampering Detected";
                break;
        }
        // Without an interactive session, such as in a service, no box can be shown, so the
        // original exception is passed on as the inner exception.
        if(Environment.UserInteractive)
        {
            MessageBox.Show(null, messgae, caption, MessageBoxButtons.OK, MessageBoxIcon.Error );
            Environment.Exit(1);
        }
        throw new InvalidOperationException(messgae, e);
    }

    [System.Security.SecuritySafeCritical]
    static internal void VerifyHost(bool debug)
    { 
        IntPtr hGetProcAddress;
        hGetProcAddress = GetModuleHandle("kernel32.dll");
        lock( typeof(Object) )
        {
            // This check must come first: the ToInt32 calls below would throw OverflowException
            // for 64-bit handles above the 32-bit range.
            if(IntPtr.Size == 8)
                ShowErrorAndExit("E_x86Required", null);
            Int32 hModule;
            hModule = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().ManifestModule).ToInt32();
            // A false result exits silently with code 1. If the call throws, it is retried once,
            // and only a failed or throwing retry reports E_TamperDetected. The
            // InvalidOperationException from ShowErrorAndExit is rethrown so that it is not
            // reported a second time.
            try
            {
                if( !CertificateCheck(hGetProcAddress.ToInt32(), hModule) )
                    Environment.Exit(1);
            }
            catch(Exception ex)
            {
                try
                {
                    if( !CertificateCheck(hGetProcAddress.ToInt32(), hModule) )
                        ShowErrorAndExit("E_TamperDetected", ex);
                }
                catch(InvalidOperationException) { throw; }
                catch { ShowErrorAndExit("E_TamperDetected", ex); }
            }
        }
    }
    
    /// <summary>
    /// Returns true for any handles, so in VerifyHost only the 64-bit check and thrown exceptions
    /// can stop startup.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    static bool CertificateCheck(int libraryHandle, int moduleBase)
    {
        return true;
    }
    
    static void enableNativeExports()
    {
        
    }
}
