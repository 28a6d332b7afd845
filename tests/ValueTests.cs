/*
 * Checks the parsing, comparison, formatting and unit helpers with fixed inputs and expected
 * outputs. Each test groups one helper class's accepted forms with the inputs it must reject,
 * shown by the exception type thrown or by a null or sentinel result.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Text;
using AldeVex.Util;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class ValueTests
    {
        public class Sample { public object X = null; }

        [Fact]
        public void StringParserReadsEachForm()
        {
            Assert.True(StringParser.ParseBool(" True "));
            Assert.Equal(42, StringParser.ParseInt(" 42 "));
            // 9000000000 is beyond the int range, so this needs the long parser.
            Assert.Equal(9000000000L, StringParser.ParseLong("9000000000"));
            Assert.Equal(1.5f, StringParser.ParseFloat("1.5 "));
            Assert.Equal(2.25, StringParser.ParseDouble(" 2.25"));
            // The third argument is the required count, and two values against 3 throw
            // ArgumentException.
            Assert.Equal(new[] { 1, 2, 3 }, StringParser.ParseInts("1, 2,3", ',', 3));
            Assert.Throws<ArgumentException>(() => StringParser.ParseInts("1,2", ',', 3));
            // 01:02:03 is 1*3600 + 2*60 + 3 = 3723 seconds.
            Assert.Equal(TimeSpan.FromSeconds(3723), StringParser.ParseTimeSpan("01:02:03"));

            Color argb = Color.FromArgb(1, 2, 3, 4);
            // ParseColor takes the Color.ToString form of both ARGB and named colors, a bare name,
            // or exactly three comma-separated components. Two components are rejected.
            Assert.Equal(argb, StringParser.ParseColor(argb.ToString()));
            Assert.Equal(Color.Red, StringParser.ParseColor(Color.Red.ToString()));
            Assert.Equal(Color.Red, StringParser.ParseColor("red"));
            Assert.Equal(Color.FromArgb(1, 2, 3), StringParser.ParseColor("1,2,3"));
            Assert.Throws<ArgumentException>(() => StringParser.ParseColor("1,2"));

            Assert.Equal(new Size(3, 4), StringParser.ParseSize(new Size(3, 4).ToString()));
            Assert.Equal(new Size(5, 6), StringParser.ParseSize("5,6"));
            RectangleF r = new RectangleF(1.5f, 2, 3, 4);
            Assert.Equal(r, StringParser.ParseRectangleF(r.ToString()));
            Assert.Equal(new PointF(1.5f, 2.5f), StringParser.ParsePointF(new PointF(1.5f, 2.5f).ToString()));
            // ParsePointF takes the PointF.ToString form, and a bare "1,2" is rejected.
            Assert.Throws<ArgumentException>(() => StringParser.ParsePointF("1,2"));

            // The name comes first, then each trimmed argument. Empty parentheses give the name
            // alone, and no parentheses give null.
            Assert.Equal(new[] { "Func", "a", "b" }, StringParser.ParseSpecificationWithParen("Func( a, b )"));
            Assert.Equal(new[] { "Func" }, StringParser.ParseSpecificationWithParen("Func()"));
            Assert.Null(StringParser.ParseSpecificationWithParen("Func"));
        }

        [Fact]
        public void HelperReadsAndCompares()
        {
            Assert.Equal(new[] { "a", "b" }, Helper.SplitAndTrim(" a , b ", ','));
            Assert.Equal(new[] { 1, 2, 3 }, Helper.ReadInts("1, 2 ,3", 3));
            // Unlike StringParser, these Helper readers throw the base Exception type, which
            // Assert.Throws matches exactly.
            Assert.Throws<Exception>(() => Helper.ReadInts("1,2", 3));
            Assert.Equal(new[] { 1.5, 2 }, Helper.ReadDoubles("1.5, 2", 2));
            Assert.True(Helper.ReadBool("TRUE"));
            Assert.Throws<Exception>(() => Helper.ReadBool("yes"));

            // The comment line and the blank line are skipped, and the first real line yields its
            // trimmed key and value. "bad line" throws, and the end of the stream gives null.
            using (StreamReader sr = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("# c\n\n key : value \nbad line\n"))))
            {
                Assert.Equal(new[] { "key", "value" }, Helper.ReadLineFromFile(sr));
                Assert.Throws<Exception>(() => Helper.ReadLineFromFile(sr));
                Assert.Null(Helper.ReadLineFromFile(sr));
            }

            // With the last argument true, each part keeps its # prefix, as the joined result
            // shows.
            StringCollection parts = Helper.SplitByPrefix("#a#bb#c", "#", true);
            Assert.Equal("#a, #bb, #c", Helper.ConvertStringCollectionToString(parts));
            Hashtable d = new Hashtable();
            d["k"] = null;
            Assert.Equal("k=<null>", Helper.Join(",", d));
            Assert.Equal("1,<null>,x", Helper.Join(",", new ArrayList { 1, null, "x" }));

            // A difference of 1e-8 counts as equal and 1e-6 does not, so the tolerance lies
            // between them. Jagged and rectangular arrays are compared element by element.
            Assert.True(Helper.IsEqual(1.0, 1.0 + 1e-8));
            Assert.False(Helper.IsEqual(1.0, 1.0 + 1e-6));
            Assert.True(Helper.IsEqual(new[] { new[] { 1.0, 2 } }, new[] { new[] { 1.0, 2 + 1e-8 } }));
            Assert.False(Helper.IsEqual(new double[,] { { 1, 2 }, { 3, 4 } }, new double[,] { { 1, 2 }, { 3, 4.1 } }));
            Assert.True(Helper.IsEqual(new object[] { 1, null }, new object[] { 1, null }));
            Assert.False(Helper.IsEqual(new object[] { null }, new object[] { 1 }));

            // An extension is added only when the name has none. RemoveExtension drops just the
            // last extension, and a name starting with a dot is kept whole.
            Assert.Equal("file.txt", Helper.AddExtension("file", ".txt"));
            Assert.Equal("file.dat", Helper.AddExtension("file.dat", ".txt"));
            Assert.Equal("a.b", Helper.RemoveExtension("a.b.c"));
            Assert.Equal(".hidden", Helper.RemoveExtension(".hidden"));
        }

        [Fact]
        public void BitrateUnitsParseAndDuration()
        {
            // Units are binary: 1.5 Mbps is 1.5 * 1048576 = 1572864 bps, and 1 kBps is 1024 bytes
            // * 8 = 8192 bps.
            Assert.Equal(1572864UL, Bitrate.FromMegabitsPerSecond(1.5).BitsPerSecond);
            Assert.Equal(8192UL, Bitrate.FromKilobytesPerSecond(1).BitsPerSecond);
            Bitrate two = Bitrate.Parse("2 Mbps");
            Assert.Equal("2097152 bps", two.ToString());
            Assert.Equal("2 Mbps", two.ToString("Mbps"));
            Assert.Equal("3072 Bps", Bitrate.Parse("3 kBps").ToString("Bps"));
            Assert.True(Bitrate.Parse("1 kbps") < two);
            // A fractional 1.5 Mbps fails, and so does the lowercase unit mbps.
            Assert.Throws<FormatException>(() => Bitrate.Parse("1.5 Mbps"));
            Assert.Throws<FormatException>(() => Bitrate.Parse("1 mbps"));
            Assert.Throws<FormatException>(() => two.ToString("xx"));

            // 1000 bytes over 3 s gives 333 whole bytes per second, times 8 = 2664, not 2666.67.
            Assert.Equal(2664UL, Bitrate.GetBitrate(TimeSpan.FromSeconds(3), 1000).BitsPerSecond);
            // 1000 / 333 is about 3.003 s, yet exactly 3 s is expected, so the duration is not
            // kept to the millisecond.
            Assert.Equal(TimeSpan.FromSeconds(3), Bitrate.FromBytesPerSecond(333).GetDuration(1000));
            Assert.Equal(250UL, Bitrate.FromBytesPerSecond(100).GetTotalBytes(TimeSpan.FromSeconds(2.5)));
        }

        [Fact]
        public void LocalizationParsesAviNames()
        {
            DateTime expected = new DateTime(2024, 1, 2, 3, 4, 5, 678);
            // Both the braced name with a prefix and the bare stamp parse. Any other name yields
            // CommonMinDateTime rather than throwing.
            Assert.Equal(expected, Localization.ParseAviFileName("/cam/cam1_{20240102.030405.678}.avi"));
            Assert.Equal(expected, Localization.ParseAviFileName("/cam/20240102.030405.678.avi"));
            Assert.Equal(Localization.CommonMinDateTime, Localization.ParseAviFileName("/cam/other.avi"));
            Assert.Equal("02:03:04", Localization.TimeSpanToString(new TimeSpan(2, 3, 4), "HH:mm:ss"));
        }

        [Fact]
        public void ComparersAndDescriptions()
        {
            Assert.Equal("{X=<null> }", Description.DescribeFields(new Sample()));
            Assert.Equal("<null>", Description.SafeToString(null));

            // EquivalencyChecker ignores order at both levels here, so {3,2} matches {2,3}.
            // CollectionComparer below keeps order.
            Assert.True(EquivalencyChecker.AreEqual(new ArrayList { 1, new[] { 2, 3 } }, new object[] { new[] { 3, 2 }, 1 }));
            Assert.False(EquivalencyChecker.AreEqual(new[] { 1, 2 }, new[] { 1, 3 }));
            Assert.False(EquivalencyChecker.AreEqual(new[] { 1 }, 1));
            Assert.False(EquivalencyChecker.AreEqual(null, 1));

            Assert.True(CollectionComparer.ContentsEqual((IList)new ArrayList { 1, null }, new ArrayList { 1, null }));
            Assert.False(CollectionComparer.ContentsEqual((IList)new ArrayList { 1, 2 }, new ArrayList { 2, 1 }));
            Assert.False(CollectionComparer.ContentsEqual((IList)null, new ArrayList()));
            Assert.True(CollectionComparer.ContentsEqual(new[] { 1, 2 }, new[] { 1, 2 }));
            Assert.False(CollectionComparer.ContentsEqual(new ArrayList { null }, new ArrayList { 1 }));

            // Flag is set by any assignment to Quantity, null included, and cleared by Reset.
            FlaggedQuantity q = new FlaggedQuantity();
            Assert.False(q.Flag);
            q.Quantity = null;
            Assert.True(q.Flag);
            q.Reset();
            Assert.False(q.Flag);
        }
    }
}
