/*
 * Tests three things: a FileCompressorTester output round-trips through FileCompressor,
 * Compression.OpenRead refuses an uncompressed file, and Compression.OpenWrite leaves only the new
 * data. xUnit makes one instance per test, so each test gets its own temporary directory. The
 * constructor creates that directory and Dispose deletes it recursively, so files never carry over
 * between tests. Plain writes the same multi-line source file into it.
 */
using System;
using System.IO;
using System.Text;
using SystemInfrastructure;
using Xunit;
using CT = SystemInfrastructure.Compression.CompressionType;

namespace Foundation.Tests
{
    public class CompressionTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so the directory name is unique per
        /// test instance.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fnd-cmp-" + Guid.NewGuid().ToString("N"));

        public CompressionTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        private string Plain()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 5000; i++) sb.Append("line ").Append(i).Append('\n');
            string path = Path.Combine(dir, "src.txt");
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        /// <summary>
        /// The bool only configures the FileCompressor that restores the file, covering gzip with
        /// and without block compression.
        /// </summary>
        [Theory]
        [InlineData(CT.SGzip, ".gz", true)]
        [InlineData(CT.SBzip, ".bz", true)]
        [InlineData(CT.SGzip, ".gz", false)]
        public void TesterCompressesBesideSourceAndCompressorRestoresIt(CT type, string ext, bool block)
        {
            string src = Plain();
            FileCompressorTester tester = new FileCompressorTester("Try", type);
            tester.ProcessFile(src);
            Assert.Equal(Path.Combine(dir, "Try - src.txt" + ext), tester.LastOutputFile);
            Assert.Equal(type, Compression.DetectCompression(tester.LastOutputFile));

            // Converting from the compressed type to Raw decompresses, and the restored bytes must
            // equal the source exactly.
            FileCompressor back = new FileCompressor(type, CT.Raw);
            back.UseBlockCompression = block;
            string restored = Path.Combine(dir, "back.txt");
            back.ProcessFile(tester.LastOutputFile, restored);
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(restored));
        }

        [Fact]
        public void PlainFileIsRefusedAndLeftWritable()
        {
            string src = Plain();
            // Assert.Throws needs the exact type Exception, and the message must name the refused
            // path.
            Exception e = Assert.Throws<Exception>(() => Compression.OpenRead(src));
            Assert.Contains(src, e.Message);
            // detection must not leave the file open
            File.WriteAllText(src, "again");
        }

        [Fact]
        public void OpenWriteOverALongerFileKeepsOnlyTheNewData()
        {
            string path = Plain();
            // OpenRead accepts what this default OpenWrite produced, though the previous test
            // shows it refuses plain text.
            using (StreamWriter w = new StreamWriter(Compression.OpenWrite(path)))
                w.Write("short");
            using (StreamReader r = new StreamReader(Compression.OpenRead(path)))
                Assert.Equal("short", r.ReadToEnd());
            // Under 100 bytes shows the tens of kilobytes were cut off, not partly overwritten.
            Assert.True(new FileInfo(path).Length < 100);

            Plain();
            using (Stream s = Compression.OpenWrite(path, CT.Raw))
                s.WriteByte(7);
            // With Raw exactly one byte remains: no header and no leftover of the longer file.
            Assert.Equal(1, new FileInfo(path).Length);
        }
    }
}
