/*
 * Logging contract: one method takes a message and its severity level.
 */
namespace Common.Core.Logging
{
    public enum LogMessageLevel
    {
        Debug,
        User,
        Warning
    }

    public interface ILogger
    {
        void Log(string message, LogMessageLevel level);
    }
}
