/*
 * NUnit tests that point the log folder at a fresh temporary directory and then check
 * FoldrLogging's output file. One test checks that each level's entry appears once, with its
 * prefix, in call order. The other checks that an entry which cannot be written is dropped while
 * later ones still arrive. waitForLines polls the file for lines carrying a unique GUID, checks
 * each line's timestamp prefix and strips it. The setup must run before any logging, and Order(1)
 * makes the concurrent Kick test the run's first use.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DokanNet.Logging;
using NUnit.Framework;

namespace DokanNet.Tests
{
    public class FoldrLoggingTests
    {
        private string logPath;

        [OneTimeSetUp]
        public void UseANewDataFolder()
        {
            // Under Mono LocalApplicationData is XDG_DATA_HOME; FoldrLogging reads it once, on first use.
            string dataHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A new GUID folder means the log starts empty, and no earlier run's entries can
            // match.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            logPath = Path.Combine(dataHome, "Foldr", "dokan-net.log");
        }

        [Test, Order(1)]
        public void EachLevelIsWrittenOnceInOrder()
        {
            // This is the run's first Kick, from several threads at once: only one loop may start.
            int go = 0;
            // Each thread spins on go until released, so the Kick calls overlap as closely as
            // possible. VolatileRead makes the spinning threads see the change to 1.
            var threads = Enumerable.Range(0, 8).Select(n => new Thread(() => { while (Thread.VolatileRead(ref go) == 0) { } FoldrLogging.Kick(); })).ToList();
            threads.ForEach(thread => thread.Start());
            go = 1;
            threads.ForEach(thread => thread.Join());

            // The first entry then has under 100 ms, which shows whether milliseconds are padded.
            while (DateTime.Now.Millisecond >= 50)
                Thread.Sleep(1);
            string id = Guid.NewGuid().ToString();
            FoldrLogging.d1(id + " d1");
            FoldrLogging.d2(id + " d2");
            FoldrLogging.d3(id + " d3");
            FoldrLogging.i(id + " i");
            FoldrLogging.w(id + " w");
            FoldrLogging.e(id + " e");
            FoldrLogging.special(id + " special");

            string[] lines = waitForLines(id, 7);
            // Exact array equality checks both that each entry appears once and the order. d1, d2
            // and d3 all share the Debug prefix.
            Assert.That(lines, Is.EqualTo(new[] {
                "Debug: " + id + " d1", "Debug: " + id + " d2", "Debug: " + id + " d3", "Info: " + id + " i",
                "Warn: " + id + " w", "Error: " + id + " e", "Special: " + id + " special" }));
        }

        [Test]
        public void AnEntryThatCannotBeWrittenIsDropped()
        {
            FoldrLogging.Kick();
            if (File.Exists(logPath))
                File.Delete(logPath);
            // A directory at the log path makes the file impossible to open for writing.
            Directory.CreateDirectory(logPath);
            string id = Guid.NewGuid().ToString();
            FoldrLogging.i(id + " dropped");
            // The pause lets the logger try the entry while the path is still a directory.
            Thread.Sleep(1500);

            Directory.Delete(logPath);
            FoldrLogging.i(id + " written");
            // Only the "written" line may contain id, showing the dropped entry never turns up
            // later.
            Assert.That(waitForLines(id, 1), Is.EqualTo(new[] { "Info: " + id + " written" }));
        }

        // The lines holding id, each checked for "<time>:<three-digit ms> : " and returned without it.
        private string[] waitForLines(string id, int count)
        {
            string[] lines = new string[0];
            // Polls up to 50 times at 200 ms intervals, stopping once count matching lines exist.
            // An IOException just waits for the next try.
            for (int tries = 0; tries < 50 && lines.Length < count; tries++)
            {
                Thread.Sleep(200);
                try
                {
                    using (var reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        lines = reader.ReadToEnd().Split('\n').Where(line => line.Contains(id)).ToArray();
                }
                catch (IOException)
                {
                }
            }
            foreach (string line in lines)
                StringAssert.IsMatch(@"^.+:\d{3} : \w+: ", line);
            return lines.Select(line => Regex.Replace(line, @"^.+:\d{3} : ", "")).ToArray();
        }
    }
}
