/*
 * Severity tags, written by name into each log line.
 */
namespace DokanNet.Logging
{
    internal enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Special = 4
    }
}
