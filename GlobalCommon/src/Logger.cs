namespace GlobalCommon
{
    /// <summary>
    /// This static class logs debug info.  This is a wrapper class to the current ILogProvider. 
    /// Thus only one logger can be active at a time.
    /// 
    /// This class is not thread safe.
    /// </summary>
    public static class Logger
    {

        #region private variables

        /// <summary>
        /// Holds the single active provider. Setting a new one replaces the old, and setting null
        /// turns all logging calls into no-ops.
        /// </summary>
        private static ILogProvider _logProvider;

        #endregion

        #region public interface


        public static ILogProvider LogProvider
        {
            get => _logProvider;
            set => _logProvider = value;
        }

        /// <summary>
        /// Log the the message and indicate that this is not a critical error (normal).
        /// </summary>
        /// <param name="message">the message to log</param>
        public static void Log(string message)
        {
            // Every call checks for a null provider, so logging before a provider is set is
            // silently dropped rather than throwing.
            if (LogProvider != null) LogProvider.Log(message);
        }

        /// <summary>
        /// Log the the message and indicate if this is a criticalError or not.
        /// </summary>
        /// <param name="message">the message to log</param>
        /// <param name="isCriticalError">true if critical error, false if normal</param>
        public static void Log(string message, bool isCriticalError)
        {
            if (LogProvider != null) LogProvider.Log(message, isCriticalError);
        }

        /// <summary>
        /// Clear the log file
        /// </summary>
        public static void ClearLog()
        {
            // Clearing goes only to the provider that is currently set. Output from any earlier
            // provider is left alone.
            if (LogProvider != null) LogProvider.ClearLog();
        }

        /// <summary>
        /// Indicates if the logger is currently logging or not.
        /// </summary>
        public static bool IsEnabled => LogProvider != null && LogProvider.IsEnabled;

        #endregion
    }
}
