/*
 * Writes each command-line argument through all seven FoldrLogging methods after calling Kick,
 * then polls the log file under the local application data folder until the new lines appear and
 * prints them. Only text added after the file's starting length is read, so entries from earlier
 * runs are skipped.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using DokanNet.Logging;

namespace DokanNet.Example
{
    /// <summary>
    /// Logs each command-line argument at every level, then prints the lines that reached the log file.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Foldr", "dokan-net.log");
            // With no log file yet, the offset is 0 and the whole file counts as new.
            long start = File.Exists(path) ? new FileInfo(path).Length : 0;

            FoldrLogging.Kick();
            foreach (string message in args)
            {
                FoldrLogging.d1(message);
                FoldrLogging.d2(message);
                FoldrLogging.d3(message);
                FoldrLogging.i(message);
                FoldrLogging.w(message);
                FoldrLogging.e(message);
                FoldrLogging.special(message);
            }

            string[] lines = new string[0];
            // Seven entries are expected per argument. Polling runs every 100 ms for at most 100
            // tries, about ten seconds. With no arguments the loop never runs.
            for (int tries = 0; tries < 100 && lines.Length < args.Length * 7; tries++)
            {
                Thread.Sleep(100);
                lines = readLinesAfter(path, start);
            }

            Console.WriteLine($"Log file: {path}");
            foreach (string line in lines)
                Console.WriteLine(line);
            Console.WriteLine($"GetTypeInfo: {typeof(FoldrLogging).GetTypeInfo().Name}");
        }

        // Complete lines from the given offset on; the logger may hold the file open meanwhile.
        private static string[] readLinesAfter(string path, long start)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Seek(start, SeekOrigin.Begin);
                    string text = new StreamReader(stream).ReadToEnd();
                    // Cutting at the last newline drops a half-written final line. For example,
                    // "a\r\nb" becomes "a\r\n" and then ["a"]. Splitting on both characters
                    // handles CRLF endings.
                    return text.Substring(0, text.LastIndexOf('\n') + 1).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (IOException)
            {
                // A missing or busy file gives no lines, so the caller simply polls again.
                return new string[0];
            }
        }
    }
}
