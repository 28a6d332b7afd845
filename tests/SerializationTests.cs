/*
 * Exercises the XML and binary serialization helpers by writing objects out and reading them back.
 * XmlHolder carries each XML wrapper type as a member, with Last after them, so one round trip
 * checks the wrapped values and also that reading resumes at the right element. Other tests cover
 * concurrent first use of a type, XML cloning, SimpleObjectDeserializer on temporary files,
 * UniversalDateTime tick precision, and the binder helpers that map a type name from another
 * assembly version onto the loaded one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using AldeVex.Util;
using Util;
using Util.IO;
using Xunit;

namespace Foundation.Tests
{
    /// <summary>
    /// The tests assign plain Color and TimeSpan values to these wrappers and cast them back
    /// afterwards, so each wrapper converts both ways. Last comes after all of them, so a wrapper
    /// that reads too much or too little loses it.
    /// </summary>
    public class XmlHolder
    {
        public XmlSerializableColor Color;
        public XmlSerializableTimeSpan Span;
        public XmlSerializableDictionary Dict;
        public StringKeyDictionary Keyed;
        public XmlSerializableNameValueCollection Props;
        public XmlSerializableNameValueCollection[] Many;
        public string Last;
    }

    public class Person
    {
        public string Name;
        /// <summary>
        /// Title never appears in the test XML, so keeping "def" shows that absent elements leave
        /// field initializers alone.
        /// </summary>
        public string Title = "def";
        public string Note;
    }

    /// <summary>
    /// No other test here serializes this type, so its first serialization happens inside the
    /// concurrent test.
    /// </summary>
    public class FirstUse { public string Name = "n"; }

    public class SerializationTests
    {
        [Fact]
        public void TypeFirstSerializedOnSeveralThreadsAtOnce()
        {
            ManualResetEvent go = new ManualResetEvent(false);
            string[] xml = new string[4];
            Thread[] threads = new Thread[xml.Length];
            for (int i = 0; i < threads.Length; i++)
            {
                // Copy of i for the lambda. The threads wait until after the loop, so capturing i
                // itself would give every thread 4 and index past the array.
                int n = i;
                // An exception is stored as its message, which lacks the expected element. A
                // failure on any thread then fails the assertion instead of dying on the thread.
                threads[n] = new Thread(() => { go.WaitOne(); try { xml[n] = XmlSerializationHelper.SerializeObject(new FirstUse()); } catch (Exception e) { xml[n] = e.Message; } });
                threads[n].Start();
            }
            go.Set();
            foreach (Thread t in threads) t.Join();
            Assert.All(xml, x => Assert.Contains("<Name>n</Name>", x));
        }

        [Fact]
        public void XmlWrappersRoundTripAsMembers()
        {
            Hashtable table = new Hashtable();
            table[1] = Color.Red;
            // The keys are an int and an enum, and the values a Color and a TimeSpan. Lookups by
            // typed key after the round trip show that both sides keep their types.
            table[KnownColor.Blue] = TimeSpan.FromMinutes(2);
            XmlHolder h = new XmlHolder { Color = Color.FromArgb(10, 20, 30, 40), Span = TimeSpan.FromSeconds(90),
                Dict = new XmlSerializableDictionary(table), Keyed = new StringKeyDictionary(),
                Props = new XmlSerializableNameValueCollection(), Last = "last" };
            h.Keyed["a"] = 5;
            h.Props.Add("n", "v1");
            h.Props.Add("n", "v2");

            string xml = XmlSerializationHelper.SerializeObject(h);
            XmlHolder b = (XmlHolder)XmlSerializationHelper.DeserializeObject(xml, typeof(XmlHolder));

            Assert.Equal(Color.FromArgb(10, 20, 30, 40), (Color)b.Color);
            Assert.Equal(TimeSpan.FromSeconds(90), (TimeSpan)b.Span);
            Assert.Equal(Color.Red, b.Dict.DictionaryContents[1]);
            Assert.Equal(TimeSpan.FromMinutes(2), b.Dict.DictionaryContents[KnownColor.Blue]);
            Assert.Equal(5, b.Keyed["a"]);
            Assert.Equal(new[] { "v1", "v2" }, b.Props.GetValues("n"));
            Assert.Equal("last", b.Last);
        }

        [Fact]
        public void NameValueKeyWithoutAValueComesBack()
        {
            XmlHolder h = new XmlHolder { Props = new XmlSerializableNameValueCollection(), Last = "last" };
            // This key is added with a null value. After reading, it keeps its place in AllKeys
            // while GetValues returns null.
            h.Props.Add("flag", null);
            h.Props.Add("k", "v");
            XmlHolder b = (XmlHolder)XmlSerializationHelper.DeserializeObject(XmlSerializationHelper.SerializeObject(h), typeof(XmlHolder));
            Assert.Equal(new[] { "flag", "k" }, b.Props.AllKeys);
            Assert.Null(b.Props.GetValues("flag"));
            Assert.Equal("v", b.Props["k"]);
            Assert.Equal("last", b.Last);
        }

        [Fact]
        public void EmptyNameValueCollectionDoesNotStopTheReading()
        {
            XmlHolder h = new XmlHolder { Last = "last",
                Many = new[] { new XmlSerializableNameValueCollection(), new XmlSerializableNameValueCollection() } };
            h.Many[1].Add("a", "b");
            string xml = XmlSerializationHelper.SerializeObject(h);

            // Reading runs as a task with a five-second limit, so a reader that never gets past
            // the empty first collection fails the test instead of hanging it.
            System.Threading.Tasks.Task<object> read = System.Threading.Tasks.Task.Run(() => XmlSerializationHelper.DeserializeObject(xml, typeof(XmlHolder)));
            Assert.True(read.Wait(TimeSpan.FromSeconds(5)), "reading loops on the empty collection");
            XmlHolder b = (XmlHolder)read.Result;
            Assert.Equal(2, b.Many.Length);
            Assert.Equal("b", b.Many[1]["a"]);
            Assert.Equal("last", b.Last);
        }

        [Fact]
        public void StandaloneWrappersClone()
        {
            StringKeyDictionary d = new StringKeyDictionary();
            d["c"] = SystemColors.Control;
            StringKeyDictionary copy = (StringKeyDictionary)CloneUtility.CloneWithXmlSerialization(d);
            // SystemColors.Control must come back as the known color, not just as matching ARGB
            // values.
            Assert.Equal(KnownColor.Control, ((Color)copy["c"]).ToKnownColor());
            // An int key through the IDictionary indexer throws ApplicationException, so only
            // string keys are accepted.
            Assert.Throws<ApplicationException>(() => ((IDictionary)d)[1] = "x");
        }

        [Fact]
        public void SimpleObjectDeserializerFillsStringFields()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // The spaced "< Name >" tag is still read, and the empty Note element yields an
                // empty string rather than null.
                File.WriteAllText(file, "<Person>\n  < Name >Bob Smith</Name>\n  <Note/>\n</Person>");
                Person p;
                using (FileStream fs = new FileStream(file, FileMode.Open))
                {
                    p = (Person)new SimpleObjectDeserializer(typeof(Person)).Deserialize(fs);
                }
                Assert.Equal("Bob Smith", p.Name);
                Assert.Equal("", p.Note);
                Assert.Equal("def", p.Title);

                // Name is never closed before Person ends, and the deserializer reports that as
                // ApplicationException.
                File.WriteAllText(file, "<Person><Name>Bob</Person>");
                using (FileStream fs = new FileStream(file, FileMode.Open))
                {
                    Assert.Throws<ApplicationException>(() => new SimpleObjectDeserializer(typeof(Person)).Deserialize(fs));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UniversalDateTimeKeepsTicksThroughXml()
        {
            // AddTicks(1234567) adds 0.1234567 s, which shows as seven fractional digits in the
            // expected string. Comparing Ticks afterwards checks that nothing is rounded away.
            DateTime utc = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc).AddTicks(1234567);
            UniversalDateTime u = UniversalDateTime.FromUtcTime(utc);
            Assert.Equal("2020-01-02T03:04:05.1234567Z", u.UniversalDateTimeString);

            UniversalDateTime back = (UniversalDateTime)XmlSerializationHelper.DeserializeObject(
                XmlSerializationHelper.SerializeObject(u), typeof(UniversalDateTime));
            Assert.Equal(utc.Ticks, back.UtcDateTime.Ticks);
        }

        [Fact]
        public void SerializerThroughFileAndVersionBinder()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            try
            {
                Serializer.WriteBytesToFile(Serializer.BinarySerialize(new Uid("abc")), file);
                byte[] bytes = Serializer.ReadBytesFromFile(file);
                Assert.Equal(new Uid("abc"), Serializer.BinaryDeserialize(bytes));

                // The same type as written by another version of the assembly.
                string current = typeof(Uid).Assembly.FullName;
                // The replacement changes the name only when the assembly's version text matches.
                // The NotEqual check keeps the test from passing on an unchanged name.
                string older = current.Replace("Version=1.0.0.0", "Version=0.9.0.0");
                Assert.NotEqual(current, older);
                Assert.Equal(typeof(Uid), new VersionChangeOnlySerializationBinder().BindToType(older, "AldeVex.Util.Uid"));

                Assert.Equal("AldeVex.Util.Uid, " + current, SerializationBinderHelper.GetCurrentTypeString("AldeVex.Util.Uid, " + older));
                // Other companies' assemblies are left alone.
                string tests = typeof(SerializationTests).Assembly.GetName().Name;
                // This test assembly is left unmapped and gives null despite the differing
                // version. A name matching no assembly also gives null.
                Assert.Null(SerializationBinderHelper.GetCurrentTypeString("Foundation.Tests.Person, " + tests + ", Version=0.9.0.0"));
                Assert.Null(SerializationBinderHelper.FindCurrentAssembly("Missing, Version=1.0.0.0"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
