namespace Common.Core.Logging
{
    public static class Logger
    {
        private static ILogger currentLogger;
        public static ILogger CurrentLogger
        {
            get { return currentLogger; }
            set { currentLogger = value; }
        }

        public static void Log(string message) { Log(message, LogMessageLevel.User); }
        public static void Log(string message, LogMessageLevel level)
        {
            if (CurrentLogger != null)
                CurrentLogger.Log(message, level);
        }
        public static void DebugLog(string message)
        {
#if DEBUG
            Log(message, LogMessageLevel.Debug);
#endif
        }
    }
}
