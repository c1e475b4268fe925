/*
 * Collects log messages in an in-memory list for the session and drops anything below Info. The
 * three shorter Write overloads forward to the full one, which stamps each message with the local
 * time and its level.
 */
using System;
using System.Collections.Generic;
using Splat;

namespace CardEditor.Util
{
    /// <summary>
    /// Keeps every message of this session, for the Logs window.
    /// </summary>
    public class Logger : ILogger
    {
        public List<string> SessionLogs { get; } = new List<string>();

        public LogLevel Level => LogLevel.Info;

        public void Write(string message, LogLevel logLevel) => Write(null, message, null, logLevel);

        public void Write(Exception exception, string message, LogLevel logLevel) => Write(exception, message, null, logLevel);

        public void Write(string message, Type type, LogLevel logLevel) => Write(null, message, type, logLevel);

        public void Write(Exception exception, string message, Type type, LogLevel logLevel)
        {
            if (logLevel < Level)
            {
                return;
            }
            // When an exception is given, its text follows the message on a new line.
            SessionLogs.Add($"{DateTime.Now:HH:mm:ss} {logLevel}: {message}{(exception == null ? "" : Environment.NewLine + exception)}");
        }
    }
}
