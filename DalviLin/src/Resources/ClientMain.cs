namespace DalviLin.Resources
{
    /// <summary>
    /// The main window's texts.
    /// </summary>
    internal static class ClientMain
    {
        internal const string RestoreMenuHeader = "Restore";
        internal const string MinimizeMenuHeader = "Minimize";
        internal const string MaximizeMenuHeader = "Maximize";
        internal const string CloseMenuHeader = "Close";
        // The popup shown on closing is the logout notice (PopupWnd's "logout" key).
        internal const string ClosingAppMessage_Closing = "logout";
        internal const string ClosingAppWithCriticalCommands = "Some changes have not been sent to the server yet. They are sent the next time you start online. Close now?";
        internal const string ClosingAppTitle = "Close";
        internal const string VersionLabelFormat = "Version {0}{1}";
        internal const string DownloadingUpdateLabel = " (downloading update)";
    }
}
