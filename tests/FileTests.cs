/*
 * Tests file utilities inside a fresh temporary directory per test, deleted recursively on
 * Dispose. The utilities are XML object streams, TemporaryFileManager, FileReaper's immediate and
 * timed deletion, FileExplorer's sorting and filtering, and directory helpers. Make gives each
 * file a chosen size and a backdated write time, so size and age tests are predictable. ReadAll
 * gathers the objects and progress values that XmlSerializableObjectReader raises through
 * ReadEvent. ReadItemTool is run by LauncherTests.Launch so a read can be checked under a
 * different locale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using AldeVex.IO;
using AldeVex.Util;
using InOut;
using SystemInfrastructure;
using Util;
using Util.IO;
using Xunit;

namespace Foundation.Tests
{
    public class FileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fnd-file-" + Guid.NewGuid().ToString("N"));

        public FileTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// The size 'x' characters become exactly size bytes, since WriteAllText writes UTF-8 with
        /// no byte order mark. DirectoryHelpers relies on this: 9 + 5 = 14.
        /// </summary>
        private string Make(string name, int size, int daysAgo)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, new string('x', size));
            // Subtracting whole days from now sets the age that the date sorts and filters
            // compare.
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysAgo));
            return path;
        }

        /// <summary>
        /// It is public with a public field so XML serialization can write and read it.
        /// </summary>
        public class Item { public string Name; }

        /// <summary>A launcher tool that ends with 0 when the items file it is given reads back as "Zo\u00eb".</summary>
        public class ReadItemTool : AldeVex.Tools.CommandLineAppBase
        {
            /// <summary>
            /// "read" is the tool name later passed to LauncherTests.Launch.
            /// </summary>
            public ReadItemTool() : base("read") { }

            public override int Run(string[] args)
            {
                // args[0] is the items file path. The exit code is 0 on a match and 2 otherwise.
                return ReadAll(args[0], false, new List<double>())[0] == "Zo\u00eb" ? 0 : 2;
            }
        }

        private static List<string> ReadAll(string path, bool compressed, List<double> progress)
        {
            List<string> names = new List<string>();
            XmlSerializableObjectReader reader = new XmlSerializableObjectReader(typeof(Item), path, compressed);
            // The handler runs once per object and records the progress value raised with it.
            reader.ReadEvent += (s, e) => { names.Add(((Item)e.Object).Name); progress.Add(e.ProgressPercentage); };
            reader.Read();
            return names;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void XmlObjectStreamsWriteReadAndOverwrite(bool compressed)
        {
            string path = Path.Combine(dir, "items.xml");
            using (XmlSerializableObjectWriter w = new XmlSerializableObjectWriter(typeof(Item), path, compressed))
                foreach (string n in new[] { "a", "b", "c" }) w.Write(new Item { Name = n });
            List<double> progress = new List<double>();
            Assert.Equal(new[] { "a", "b", "c" }, ReadAll(path, compressed, progress));
            // Progress is the fraction of objects read before the current one: 0, 1/3, 2/3 for
            // three objects.
            Assert.Equal(new[] { 0, 1 / 3.0, 2 / 3.0 }, progress);

            // A second writer on the same path replaces the file, so only "z" is read back.
            using (XmlSerializableObjectWriter w = new XmlSerializableObjectWriter(typeof(Item), path, compressed))
                w.Write(new Item { Name = "z" });
            Assert.Equal(new[] { "z" }, ReadAll(path, compressed, progress));
        }

        [Fact]
        public void XmlObjectReaderReadsUtf8WhateverTheLocale()
        {
            string path = Path.Combine(dir, "items.xml");
            using (XmlSerializableObjectWriter w = new XmlSerializableObjectWriter(typeof(Item), path, false))
                w.Write(new Item { Name = "Zo\u00eb" });
            // The default encoding follows the locale, so the file is read in a launcher run in the C locale.
            int code;
            // An exit code of 0 means the other process read the non-ASCII name back unchanged.
            LauncherTests.Launch(out code, "read", path);
            Assert.Equal(0, code);
        }

        [Fact]
        public void TemporaryFileManagerAddsAndCleansUp()
        {
            TemporaryFileManager m = new TemporaryFileManager();
            m.LocalStorageDirectory = dir;
            string uri = m.AddBitmap(new Bitmap(2, 2), ImageFormat.Png, "app");
            string bmp = TemporaryFileManager.ExtractFilenameFromURI(uri);
            string html = m.AddHtml("<p>hi</p>", "app");
            Assert.StartsWith("file://", uri);
            Assert.True(File.Exists(bmp) && bmp.EndsWith(".Png"));
            Assert.Equal("<p>hi</p>", File.ReadAllText(html));
            // CleanupFileByURI deletes just that file, and CleanupFiles deletes the remaining HTML
            // file.
            m.CleanupFileByURI(uri);
            Assert.False(File.Exists(bmp));
            m.CleanupFiles();
            Assert.False(File.Exists(html));

            // Both a null URI and one that is not a file URI throw ApplicationException.
            Assert.Throws<ApplicationException>(() => TemporaryFileManager.ExtractFilenameFromURI(null));
            Assert.Throws<ApplicationException>(() => TemporaryFileManager.ExtractFilenameFromURI("http://x/y"));

            html = m.AddHtml("x", null);
            // With DeleteOnDispose off, Dispose keeps the file. The next manager shows that the
            // default deletes it.
            m.DeleteOnDispose = false;
            m.Dispose();
            Assert.True(File.Exists(html));
            m = new TemporaryFileManager();
            m.LocalStorageDirectory = dir;
            html = m.AddHtml("x", null);
            m.Dispose();
            Assert.False(File.Exists(html));

            // The finalizer leaves a file it cannot delete (a folder now stands at its path) and does not throw.
            m = new TemporaryFileManager();
            m.LocalStorageDirectory = dir;
            html = m.AddHtml("x", null);
            File.Delete(html);
            Directory.CreateDirectory(html);
            // Suppressing finalization keeps the GC from running the finalizer later. Invoking the
            // protected Finalize by reflection runs it now, and an exception would surface from
            // Invoke.
            GC.SuppressFinalize(m);
            typeof(TemporaryFileManager).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m, null);
            Assert.True(Directory.Exists(html));
        }

        [Fact]
        public void FileReaperCleansMatchingAndReapsAdded()
        {
            Make("a.tmp", 1, 0);
            Make("b.tmp", 1, 0);
            string kept = Make("c.txt", 1, 0);
            FileReaper reaper = new FileReaper(new AldeVex.Logging.Log4NetAdapter());
            try
            {
                // CleanAllFiles returns how many matching files it deleted, and the .txt file must
                // survive.
                Assert.Equal(2, reaper.CleanAllFiles(dir, "*.tmp"));
                Assert.Equal(new[] { kept }, Directory.GetFiles(dir));
                reaper.AddFile(kept);
            }
            finally
            {
                // ReapAllFIles in finally deletes the files that AddFile registered, even if an
                // assertion failed.
                reaper.ReapAllFIles();
            }
            Assert.False(File.Exists(kept));
        }

        [Fact]
        public void FileReaperTimedPassDeletesEveryDueFile()
        {
            // added holds the first pass back until every file is registered, and passed signals
            // that a pass ended.
            ManualResetEvent added = new ManualResetEvent(false), passed = new ManualResetEvent(false);
            AldeVex.Logging.Log4NetAdapter log = new AldeVex.Logging.Log4NetAdapter();
            bool background = false;
            // The first pass waits until the files are in; the "END" line tells that it is over.
            // The reaping thread logs, so it tells whether it would keep the process from ending.
            log.NewLogEntry += (source, message) =>
            {
                // This runs on the reaping thread, so blocking here stops the pass while the files
                // are still being added.
                if (message.StartsWith("BEGIN: Locking")) { background = Thread.CurrentThread.IsBackground; added.WaitOne(); }
                else if (message.StartsWith("END: Done")) passed.Set();
            };
            FileReaper reaper = new FileReaper(log);
            try
            {
                string young = Make("young1", 1, 0);
                // Every file's write time is now, so only the due time given to AddFile decides.
                // The two files due 3 minutes ago go, and the one due in 2 minutes stays.
                reaper.AddFile(Make("old1", 1, 0), DateTime.Now.AddMinutes(-3));
                reaper.AddFile(young, DateTime.Now.AddMinutes(2));
                reaper.AddFile(Make("old3", 1, 0), DateTime.Now.AddMinutes(-3));
                added.Set();
                // The 10-second wait makes a stuck reaper fail the test instead of hanging it.
                Assert.True(passed.WaitOne(10000));
                Assert.Equal(new[] { young }, Directory.GetFiles(dir));
                Assert.True(background);
            }
            finally
            {
                // Setting the event again releases a reaping thread still blocked in WaitOne if
                // the test failed early.
                added.Set();
                reaper.ReapAllFIles();
            }
        }

        private static string Names(FileInfo[] files)
        {
            // Returns null for null input so tests can assert that a result was null.
            return files == null ? null : string.Join(",", Array.ConvertAll(files, f => f.Name));
        }

        [Fact]
        public void FileExplorerSortsAndFilters()
        {
            // a.dat is 9 bytes and 1 day old, b.dat 5 bytes and 2 days old, and c.dat 1 byte and
            // new.
            Make("a.dat", 9, 1);
            Make("b.dat", 5, 2);
            Make("c.dat", 1, 0);
            Assert.Equal("a.dat,b.dat,c.dat", Names(FileExplorer.GetSortBy(FileAttribute.FileName, true).GetSortedFileInfo(dir, "*.dat")));
            Assert.Equal("c.dat,b.dat,a.dat", Names(FileExplorer.GetSortBy(FileAttribute.FileName, false).GetSortedFileInfo(dir, "*.dat")));
            // true means ascending: smallest first by size and oldest first by date. A null
            // pattern takes every file, which are all .dat here.
            Assert.Equal("c.dat,b.dat,a.dat", Names(FileExplorer.GetSortBy(FileAttribute.FileSize, true).GetSortedFileInfo(dir, null)));
            Assert.Equal("a.dat,b.dat,c.dat", Names(FileExplorer.GetSortBy(FileAttribute.FileSize, false).GetSortedFileInfo(dir, null)));
            Assert.Equal("b.dat,a.dat,c.dat", Names(FileExplorer.GetSortBy(FileAttribute.FileDateTime, true).GetSortedFileInfo(dir, null)));
            Assert.Equal("c.dat,a.dat,b.dat", Names(FileExplorer.GetSortBy(FileAttribute.FileDateTime, false).GetSortedFileInfo(dir, null)));

            // The bool picks the side. true keeps values below the one given (names before
            // "b.dat", files older than 36 hours) and false keeps those above (sizes over 4
            // bytes).
            Assert.Equal("a.dat", Names(FileExplorer.GetFilterBy(FileAttribute.FileName).GetFilteredFileInfo(dir, "*.dat", "b.dat", true)));
            Assert.Equal("b.dat,a.dat", Names(FileExplorer.GetFilterBy(FileAttribute.FileSize).GetFilteredFileInfo(dir, "*.dat", 4L, false)));
            Assert.Equal("b.dat", Names(FileExplorer.GetFilterBy(FileAttribute.FileDateTime).GetFilteredFileInfo(dir, "*.dat", DateTime.Now.AddHours(-36), true)));
            // When no file passes, the result is null rather than an empty array.
            Assert.Null(FileExplorer.GetFilterBy(FileAttribute.FileSize).GetFilteredFileInfo(dir, "*.dat", 100L, false));
            // The size filter needs a long, and the int 4 throws ArgumentException.
            Assert.Throws<ArgumentException>(() => FileExplorer.GetFilterBy(FileAttribute.FileSize).GetFilteredFileInfo(dir, "*.dat", 4, true));
        }

        [Fact]
        public void DirectoryHelpers()
        {
            Make("a.dat", 9, 0);
            // CreateDir returns "" on success, creating both nested levels. A path through a file
            // returns ErrMsgBadPath.
            Assert.Equal("", InstallHelper.CreateDir(Path.Combine(dir, "sub", "deep")));
            Make(Path.Combine("sub", "deep", "b.dat"), 5, 0);
            Assert.Equal(InstallHelper.ErrMsgBadPath, InstallHelper.CreateDir(Path.Combine(dir, "a.dat", "x")));

            DiskVolumeBrowser browser = new DiskVolumeBrowser();
            // Without recursion only a.dat's 9 bytes count; with it, sub/deep/b.dat's 5 make 14.
            Assert.Equal(9, browser.DirectorySizeInBytes(dir, false));
            Assert.Equal(14, browser.DirectorySizeInBytes(dir, true));
            Assert.Equal("sub", FileExplorer.GetDirectories(dir)[0].Name);
            // A missing directory gives null rather than throwing.
            Assert.Null(FileExplorer.GetDirectories(Path.Combine(dir, "none")));

            // DeleteFiles returns true after deleting them all, and false for null.
            Assert.True(FileExplorer.DeleteFiles(new DirectoryInfo(dir).GetFiles()));
            Assert.Empty(Directory.GetFiles(dir));
            Assert.False(FileExplorer.DeleteFiles(null));

            // Each of : / \ ? * " < > | becomes '_', and a 200-character name is cut to 120.
            Assert.Equal("a_b_c_d_e_f_g_h_i_j", FileUtility.MakeValidFileName("a:b/c\\d?e*f\"g<h>i|j"));
            Assert.Equal(120, FileUtility.MakeValidFileName(new string('n', 200)).Length);
        }
    }
}
