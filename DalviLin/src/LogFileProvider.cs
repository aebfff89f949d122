using System;
using System.IO;
using GlobalCommon;

namespace DalviLin
{
    /// <summary>
    /// Writes the client's log into the file the troubleshooter creates when it starts a log, for as
    /// long as that file exists.
    /// </summary>
    class LogFileProvider : ILogProvider
    {
        readonly string filename = Path.Combine(Path.GetTempPath(), T.U(0));

        public bool IsEnabled
        {
            get { return File.Exists(filename); }
        }

        public void Log(string message)
        {
            Log(message, false);
        }

        public void Log(string message, bool isCriticalError)
        {
            if (IsEnabled)
                lock (this)
                    File.AppendAllText(filename, DateTime.Now.ToString("s") + (isCriticalError ? " ! " : "   ") + message + Environment.NewLine);
        }

        public void ClearLog()
        {
            if (IsEnabled)
                File.WriteAllText(filename, "");
        }
    }
}
