/*
 * Contract for a log sink: plain or critical messages, clearing, and an enabled flag.
 */
namespace GlobalCommon
{
    public interface ILogProvider
    {
        void Log(string message);
        void Log(string message, bool isCriticalError);
        void ClearLog();
        bool IsEnabled { get; }
    }
}
