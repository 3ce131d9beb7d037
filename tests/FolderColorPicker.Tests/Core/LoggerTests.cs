/*
 * Checks that the static Logger forwards each message to whatever CurrentLogger is set, using the
 * User level when the caller passes none.
 */
using System.Collections.Generic;
using Common.Core.Logging;
using Xunit;

namespace FolderColorPicker.Tests.Core
{
    public class LoggerTests
    {
        class ListLogger : ILogger
        {
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Records the enum name and the message, so the assertion can check the level as well
            /// as the text.
            /// </summary>
            public void Log(string message, LogMessageLevel level) { Lines.Add(level + ":" + message); }
        }

        [Fact]
        public void LogReachesCurrentLoggerWithUserLevel()
        {
            var logger = new ListLogger();
            // CurrentLogger is static state shared across tests. The finally block resets it so
            // later tests do not write into this list.
            Logger.CurrentLogger = logger;
            try
            {
                Logger.Log("hello");
                Logger.Log("careful", LogMessageLevel.Warning);
            }
            finally { Logger.CurrentLogger = null; }
            Assert.Equal(new[] { "User:hello", "Warning:careful" }, logger.Lines);
        }
    }
}
