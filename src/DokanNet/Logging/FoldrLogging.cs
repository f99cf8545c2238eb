/*
 * Collects log messages from any thread into an in-memory queue, and one background task writes
 * them to dokan-net.log in a Foldr folder under local application data. Callers only enqueue
 * through the level methods. Kick starts the writer task once, and until it runs, entries just
 * accumulate. The task polls every half second and appends each batch oldest first. Two locks are
 * used: lockObject guards the running flag, and the list itself guards the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DokanNet.Logging
{
    internal class FoldrLogging
    {
        private static readonly string LocalAppDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string BaseDirectory = Path.Combine(LocalAppDataDirectory, "Foldr");
        private static readonly string LoggingFilename = Path.Combine(BaseDirectory, "dokan-net.log");

        /// <summary>
        /// Producer threads and the writer share this list, and every access locks on it. Entries
        /// are taken from index 0, so output keeps arrival order.
        /// </summary>
        private static List<LogEntry> queuedEntries = new List<LogEntry>();

        private static object lockObject = new object();
        private static bool _running = false;
        public static bool Running
        {
            get
            {
                lock (lockObject)
                {
                    return _running;
                }
            }
            private set
            {
                lock (lockObject)
                {
                    _running = value;
                }
            }
        }

        /// <summary>
        /// The check and the set are one step under lockObject, so threads calling Kick together
        /// start one loop.
        /// </summary>
        public static void Kick()
        {
            // Monitor locks are reentrant, so taking lockObject again inside the Running accessors
            // does not block here.
            lock (lockObject)
            {
                if (!Running)
                {
                    Running = true;
                    Task.Factory.StartNew(() =>
                    {
                        loggingLoop();
                        Running = false;
                    });
                }
            }
        }

        /// <summary>
        /// Each level method only builds an entry stamped with the current time and queues it, with
        /// no file I/O on the caller's thread; d1, d2 and d3 all record Debug.
        /// </summary>
        public static void d1(string message) => addEntryToQueue(new LogEntry(LogLevel.Debug, message));
        public static void d2(string message) => addEntryToQueue(new LogEntry(LogLevel.Debug, message));
        public static void d3(string message) => addEntryToQueue(new LogEntry(LogLevel.Debug, message));
        public static void i(string message)  => addEntryToQueue(new LogEntry(LogLevel.Info, message));
        public static void w(string message)  => addEntryToQueue(new LogEntry(LogLevel.Warn, message));
        public static void e(string message)  => addEntryToQueue(new LogEntry(LogLevel.Error, message));
        public static void special(string message) => addEntryToQueue(new LogEntry(LogLevel.Special, message));

        private static void loggingLoop()
        {
            while (true)
            {
                if (countQueuedEntries() > 0)
                {
                    if (LoggingFilename != null)
                        logBatchOfQueuedEntriesToFile();
                    else
                        logBatchOfQueuedEntries(null);
                }

                try
                {
                    System.Threading.Thread.Sleep(500);
                }
                catch (Exception)
                {

                }
            }
        }

        private static void addEntryToQueue(LogEntry entry)
        {
            lock (queuedEntries)
                queuedEntries.Add(entry);
        }

        private static int countQueuedEntries()
        {
            lock (queuedEntries)
            {
                return queuedEntries.Count;
            }
        }

        private static LogEntry getFirstQueuedEntry()
        {
            lock (queuedEntries)
            {
                return queuedEntries.Count > 0 ? queuedEntries[0] : null;
            }
        }

        private static Boolean removeFirstQueuedEntry()
        {
            lock (queuedEntries)
            {
                if (queuedEntries.Count > 0)
                {
                    queuedEntries.RemoveAt(0);
                    return true;
                }
                return false;
            }
        }

        private static void logBatchOfQueuedEntriesToFile()
        {
            try
            {
                Directory.CreateDirectory(BaseDirectory);
                // The file is opened in append mode, so lines from earlier runs are kept, and it
                // is closed and flushed once per batch.
                using (StreamWriter stream = new StreamWriter(LoggingFilename, true))
                    logBatchOfQueuedEntries(stream);
            }
            catch (Exception)
            {
                // If creating the directory or opening the file fails, the batch is still drained
                // with a null writer, so those entries are removed without being written.
                logBatchOfQueuedEntries(null);
            }
        }

        private static void logBatchOfQueuedEntries(StreamWriter writer)
        {
            // The count is rechecked on each pass, so entries queued during a batch are written in
            // that same batch.
            while (countQueuedEntries() > 0)
            {
                // The entry is read, written, and only then removed, so it leaves the queue after
                // log returns; this order depends on there being one writer task.
                log(writer, getFirstQueuedEntry());
                removeFirstQueuedEntry();
                try
                {
                    System.Threading.Thread.Sleep(5);
                }
                catch
                {

                }
            }
        }

        private static void log(StreamWriter streamWriter, LogEntry entry)
        {
            if (entry == null)
                return;

            // Zero-padded milliseconds are appended to the culture-formatted timestamp; for
            // example, millisecond 7 gives the suffix ":007".
            String time = $"{entry.Timestamp}:{entry.Timestamp.Millisecond:D3}";
            String level = entry.Level.ToString();

            // With a null writer the entry is formatted but dropped. Write errors are swallowed so
            // that one failed line does not stop the batch.
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine($"{time} : {level}: {entry.Message}");
                }
                catch (Exception)
                {

                }

            }
        }
    }
}
