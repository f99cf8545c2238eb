/*
 * An immutable log record whose timestamp comes from the local clock at construction.
 */
using System;

namespace DokanNet.Logging
{
    class LogEntry
    {
        public DateTime Timestamp { get; }
        public LogLevel Level { get; }
        public string Message { get; }

        public LogEntry(LogLevel level, string message)
        {
            Timestamp = DateTime.Now;
            Level = level;
            Message = message;
        }
    }
}
