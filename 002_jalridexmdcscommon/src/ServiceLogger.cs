using System;
using System.Linq;
namespace jalridex.mdcs.common
{
    /// <summary>
    /// Wrapper for the console logger.
    /// Contains functions for sending data to the separate logs based on enums.
    /// Please use only this class to access the logger.
    /// </summary>
    public static class ServiceLogger
    {
        // empty space to create padding
        // 1. Logger Name (max 20 charachters);  Different from Application Name
        // 2. Log Level (max 11 charachters + space = 12)
        private const int LongEmptySpace = -21;
        /// <summary>
        /// Negative alignment pads on the right, so the level column is 11 characters wide and
        /// left-justified.
        /// </summary>
        private const int ShortEmptySpace = -11;

        /// <summary>
        /// Basic log with message and log level
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="message"></param>
        /// <param name="logLevel"></param>
        public static void Log(LoggerName loggerName, string message, LogLevel logLevel = LogLevel.Information)
        {
            LogInternal(loggerName, message, logLevel);
        }
        
        /// <summary>
        /// Basic log error
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="message"></param>
        public static void LogError(LoggerName loggerName, string message)
        {
            LogInternal(loggerName, message, LogLevel.Error);
        }

        /// <summary>
        /// Basic log exception as error with only exception argument
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="exception"></param>
        public static void LogException(LoggerName loggerName, Exception exception)
        {
            LogException(loggerName, exception.Message, exception);
        }

        /// <summary>
        /// Basic log exception with message and log level
        /// If no log level is passed in, the exception will be logged as LogLevel.Error
        /// </summary>
        /// <param name="loggerName"></param>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        /// <param name="logLevel"></param>
        public static void LogException(LoggerName loggerName, string message, Exception exception, LogLevel logLevel = LogLevel.Error)
        {
            // Uses the exception's full ToString(), which includes the stack trace and inner
            // exceptions, and puts it on a new line.
            LogInternal(loggerName, $"{message}\nEXCEPTION: {exception}", logLevel);
        }

        private static void LogInternal(LoggerName loggerName, string message, LogLevel logLevel)
        {
            // The configured level is read again on every call, so a change to
            // EnvironmentVariable.LogLevel takes effect for the next line logged.
            if (!ShouldLog(logLevel))
            {
                return;
            }

            // Fixed column widths keep the timestamp, logger name and level lined up in console
            // output.
            Console.WriteLine($"{DateTime.UtcNow,LongEmptySpace} " +
                              $"{loggerName,LongEmptySpace} " +
                              $"{logLevel.ToUpper(),ShortEmptySpace} " +
                              $"{message}");
        }

        /// <summary>
        /// Uses EnvironmentVariable Log Level to determine whether to log.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private static bool ShouldLog(LogLevel level) => EnvironmentVariable.LogLevel.Contains(level);
    }
}
