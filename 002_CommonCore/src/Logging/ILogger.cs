namespace Common.Core.Logging
{
    public enum LogMessageLevel
    {
        Debug,
        User,
        Warning,
        Error
    }

    public interface ILogger
    {
        void Log(string message, LogMessageLevel level);
    }
}
