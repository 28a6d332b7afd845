/*
 * Exercises the logging layers: the static Log facade with a file or console appender, the log4net
 * adapter and configurator, LogSpecializer retargeting appenders, and SystemLog outputs to
 * console, trace, files, event logs and an XML dump. Much of this is process-wide state: Log's
 * static configuration, Config.ExternalFile, the log4net repository, Console.Out, Trace.Listeners
 * and an environment variable. Each test sets what it needs and puts it back in a finally block,
 * and names its files with a Guid so a glob or read finds only its own output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using AldeVex.Configuration;
using AldeVex.Logging;
using AldeVex.Logging.Provider;
using log4net;
using log4net.Appender;
using log4net.Config;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// GetTempPath ends with a separator, so file names below are formed by appending to it.
        /// </summary>
        static readonly string Tmp = Path.GetTempPath();

        // Log reads <LogConfig> in its static constructor; running that constructor again lets each
        // test give its own config whatever ran before it in this process.
        static void InitLog(string appenderType, bool trace, string file)
        {
            // The first touch runs it with the config of the moment; have that done beforehand.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Log).TypeHandle);
            // The config names the appender type and whether Log.Trace writes anything.
            File.WriteAllText(file, "<configuration><LogConfig type=\"AldeVex.Logging.LogConfig, Foundation\"><LogAppenderType>"
                + appenderType + "</LogAppenderType><EnableTrace>" + (trace ? "true" : "false") + "</EnableTrace></LogConfig></configuration>");
            Config.ExternalFile = file;
            // Invoking the type initializer reruns Log's static constructor, now reading the file
            // that Config.ExternalFile points at.
            typeof(Log).TypeInitializer.Invoke(null, null);
        }

        static void ResetLog()
        {
            // Clearing the external file and rerunning the constructor returns Log to its default
            // config for later tests.
            Config.ExternalFile = null;
            typeof(Log).TypeInitializer.Invoke(null, null);
        }

        [Fact]
        public void LogWritesEachKindToTheConfiguredFileAppender()
        {
            string cfg = Tmp + Guid.NewGuid() + ".config";
            string path = null;
            try
            {
                InitLog("AldeVex.Logging.Provider.FileLogAppender, Foundation", true, cfg);
                FileLogAppender appender = Assert.IsType<FileLogAppender>(Log.LogAppender);
                path = appender.FilePath;
                // A null source is logged as System.Object, as the first line shows.
                Log.Trace(null, "t {0}", 1);
                // The format string is malformed, so the message is written as given: bad {0.
                Log.Error("src", Log.ErrorSeverity.Fatal, "bad {0", 2);
                // The newline splits this entry over two file lines, the second just b and the
                // closing quote.
                Log.Admin("src", "a\nb");
                Log.Audit("src", "audit");
                // Data is appended as ; Data = '...' using the value's ToString.
                Log.TraceWithData("src", new System.Drawing.Point(3, 4), "with");
                Log.ErrorWithData("src", Log.ErrorSeverity.Warning, "text", "ewd");
                appender.Close();

                // The file lands under the temp path with no backslash in its name.
                Assert.StartsWith(Tmp, path);
                Assert.DoesNotContain("\\", Path.GetFileName(path));
                // Either line ending splits the text, and empty pieces are dropped.
                string[] lines = File.ReadAllText(path).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.StartsWith("Log.Trace ", lines[0]);
                Assert.EndsWith("Source=\"System.Object\"; Message=\"t 1\"", lines[0]);
                Assert.EndsWith("Severity=\"Fatal\"; Source=\"src\"; Message=\"bad {0\"", lines[1]);
                Assert.StartsWith("Log.Admin", lines[2]);
                Assert.Equal("b\"", lines[3]);
                Assert.StartsWith("Log.Audit", lines[4]);
                Assert.EndsWith("Message=\"with; Data = 'IsEmpty=False, X=3, Y=4'\"", lines[5]);
                Assert.EndsWith("Severity=\"Warning\"; Source=\"src\"; Message=\"ewd; Data = 'text'\"", lines[6]);
            }
            finally
            {
                ResetLog();
                File.Delete(cfg);
                if (path != null) File.Delete(path);
            }
        }

        [Fact]
        public void UnknownAppenderTypeFallsBackToConsole()
        {
            string cfg = Tmp + Guid.NewGuid() + ".config";
            TextWriter stdout = Console.Out;
            try
            {
                StringWriter sw = new StringWriter();
                Console.SetOut(sw);
                // An appender type that can't be loaded falls back to Log.ConsoleAppender; with
                // trace off, Trace writes nothing while Audit still prints.
                InitLog("No.Such.Appender, Foundation", false, cfg);
                Assert.IsType<Log.ConsoleAppender>(Log.LogAppender);
                Log.Trace("src", "hidden");
                Log.Audit("src", "shown");
                Assert.DoesNotContain("hidden", sw.ToString());
                Assert.Contains("Log.Audit", sw.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                ResetLog();
                File.Delete(cfg);
            }
        }

        /// <summary>
        /// Builds a log4net config with the given appender XML and a root logger at level ALL that
        /// refers to each named appender, then applies it to the default repository.
        /// </summary>
        internal static void ConfigureLog4Net(string appenders, params string[] refs)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<log4net>" + appenders + "<root><level value='ALL'/>"
                + string.Concat(refs.Select(r => "<appender-ref ref='" + r + "'/>")) + "</root></log4net>");
            XmlConfigurator.Configure(doc.DocumentElement);
        }

        /// <summary>
        /// Appender F writes each event as the logger name, a space and the message on its own
        /// line.
        /// </summary>
        static string FileAppenderXml(string file)
        {
            return "<appender name='F' type='log4net.Appender.FileAppender'><file value='" + file
                + "'/><layout type='log4net.Layout.PatternLayout'><conversionPattern value='%logger %message%newline'/></layout></appender>";
        }

        static string ReadShared(string file)
        {
            // A missing file reads as empty; FileShare.ReadWrite lets the test read a file a
            // log4net appender still holds open.
            if (!File.Exists(file)) return "";
            using (StreamReader r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return r.ReadToEnd();
        }

        [Fact]
        public void Log4NetAdapterWritesAndSetLogFileNameRetargets()
        {
            string a = Tmp + Guid.NewGuid() + ".log", b = Tmp + Guid.NewGuid() + ".log";
            try
            {
                ConfigureLog4Net(FileAppenderXml(a) + "<appender name='M' type='log4net.Appender.MemoryAppender'/>", "F", "M");
                Log4NetAdapter adapter = new Log4NetAdapter();
                string entry = null;
                // NewLogEntry hands the handler the source and the formatted message.
                adapter.NewLogEntry += (s, m) => entry = s + "|" + m;
                adapter.WriteLine("my.logger", "hello {0}", 5);
                Assert.Equal("my.logger|hello 5", entry);
                // A non-string source names the logger after its type, here System.Version.
                adapter.WriteLine(new System.Version(1, 2), "typed", null);
                MemoryAppender memory = (MemoryAppender)LogManager.GetRepository().GetAppenders().First(x => x.Name == "M");
                Assert.Equal(new[] { "my.logger hello 5", "System.Version typed" },
                    memory.GetEvents().Select(e => e.LoggerName + " " + e.RenderedMessage).ToArray());
                // With no values the format is the message as it stands.
                adapter.WriteLine("my.logger", "braces {0}");
                Assert.Equal("my.logger|braces {0}", entry);

                // SetLogFileName moves appender F to b, so later events skip a; an appender name
                // not configured throws ApplicationException.
                Log4NetConfigurator.SetLogFileName("", "F", b);
                new Log4NetAdapter(LogManager.GetLogger("wrapped")).WriteLine(null, "to b", null);
                Assert.DoesNotContain("to b", ReadShared(a));
                Assert.Contains("wrapped to b", ReadShared(b));
                Assert.Throws<ApplicationException>(() => Log4NetConfigurator.SetLogFileName("", "nope", b));
            }
            finally
            {
                // Resetting the repository keeps these appenders out of later tests.
                LogManager.GetRepository().ResetConfiguration();
                File.Delete(a);
                File.Delete(b);
            }
        }

        [Fact]
        public void LogSpecializerSetsFileNameAndAppliesItAgainOnReconfigure()
        {
            string cfg = Tmp + Guid.NewGuid() + ".config", a = Tmp + Guid.NewGuid() + ".log";
            // spec is the file name the format gives for 7; literal is the format itself.
            string stem = Tmp + Guid.NewGuid(), spec = stem + "-7.log", literal = stem + "-{0}.log";
            LogSpecializerConfig config = null;
            try
            {
                File.WriteAllText(cfg, "<configuration><LogSpecializerConfig type='AldeVex.Logging.LogSpecializerConfig, Foundation'><Specializations><Specialization>"
                    + "<LogName></LogName><AppenderName>F</AppenderName><LogSpecializerTypeString>AldeVex.Logging.FileAppenderSpecializer, Foundation</LogSpecializerTypeString>"
                    + "<ValueFormatString>" + stem + "-{0}.log</ValueFormatString></Specialization></Specializations></LogSpecializerConfig></configuration>");
                Config.ExternalFile = cfg;
                ConfigureLog4Net(FileAppenderXml(a), "F");
                config = new LogSpecializerConfig();
                // Specialize sets appender F's file to stem-7.log.
                LogSpecializer.Specialize(config, 7);
                LogManager.GetLogger("s").Info("one");

                // Configuring log4net again would point F back at a, yet two still lands in spec,
                // so the specialization is applied again on reconfigure.
                ConfigureLog4Net(FileAppenderXml(a), "F");
                LogManager.GetLogger("s").Info("two");

                Assert.Equal("s one" + Environment.NewLine + "s two" + Environment.NewLine, ReadShared(spec));
                Assert.Equal("", ReadShared(a));

                // With no values the format is the file name as it stands.
                LogSpecializer.Specialize();
                LogManager.GetLogger("s").Info("three");
                Assert.Equal("s three" + Environment.NewLine, ReadShared(literal));
            }
            finally
            {
                // Emptying the specializations before the reset leaves nothing to reapply when
                // another test configures log4net.
                if (config != null) config.Specializations = new LogSpecializerConfig.Specialization[0];
                Config.ExternalFile = null;
                LogManager.GetRepository().ResetConfiguration();
                foreach (string f in new[] { cfg, a, spec, literal }) File.Delete(f);
            }
        }

        [Fact]
        public void SystemLogWritesTimeSourceMessageAndRaisesNewLogEntry()
        {
            string name = "SystemLogTest" + Guid.NewGuid().ToString("N");
            TextWriter stdout = Console.Out;
            StringWriter console = new StringWriter(), trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            // The listener captures what Trace-based logs write, and is removed again in finally.
            Trace.Listeners.Add(listener);
            try
            {
                Console.SetOut(console);
                ILogger log = SystemLog.Console();
                string entry = null;
                NewLogEntryHandler handler = (s, m) => entry = s + "|" + m;
                log.NewLogEntry += handler;
                log.WriteLine(null, "n {0}", 1);
                log.NewLogEntry -= handler;
                Assert.Equal("(source unknown)|n 1", entry);
                // Console lines are tab-separated and end in \r\n, and a null source reads (source
                // unknown).
                Assert.EndsWith("\t(source unknown)\tn 1\r\n", console.ToString());

                // Trace writes source: message and, with no values, leaves {x} as written; Debug
                // output doesn't reach the listener here.
                SystemLog.Trace().WriteLine("tsrc", "t {x}");
                SystemLog.Debug().WriteLine("dsrc", "d");
                listener.Flush();
                Assert.Contains("tsrc: t {x}", trace.ToString());
                Assert.DoesNotContain("dsrc", trace.ToString());

                // File and Custom logs create files named after the log under the temp path; the
                // Custom log writes the same line to the console too.
                SystemLog.File(name + "F").WriteLine("fsrc", "f {0}", 2);
                SystemLog.Custom(name + "C", AppenderType.CONSOLE, AppenderType.FILE).WriteLine("csrc", "c");
                Assert.EndsWith("\tfsrc\tf 2\r\n", ReadShared(Directory.GetFiles(Tmp, name + "F-*.log").Single()));
                Assert.EndsWith("\tcsrc\tc\r\n", ReadShared(Directory.GetFiles(Tmp, name + "C-*.log").Single()));
                Assert.EndsWith("\tcsrc\tc\r\n", console.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Trace.Listeners.Remove(listener);
                foreach (string f in Directory.GetFiles(Tmp, name + "*.log")) File.Delete(f);
            }
        }

        [Fact]
        public void EventLogOutputsWriteUnderTheirNames()
        {
            string store = Tmp + Guid.NewGuid(), name = "Sys" + Guid.NewGuid().ToString("N"), app = "App" + Guid.NewGuid().ToString("N");
            // Mono's local event log type keeps entries as files under store instead of a system
            // log.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
            try
            {
                // A system-event log writes source: message to an event log of its own name.
                SystemLog.Custom(name, AppenderType.SYSTEM_EVENT).WriteLine("src", "m {0}", 1);
                Assert.Equal("src: m 1", new EventLog(name).Entries.Cast<EventLogEntry>().Single().Message);

                ConfigureLog4Net("<appender name='E' type='log4net.Appender.EventLogAppender'><layout type='log4net.Layout.PatternLayout'><conversionPattern value='%message'/></layout></appender>", "E");
                // The specializer sets appender E's application name to app, so its entries appear
                // in the Application log under source app.
                new EventLogAppenderSpecializer().Specialize("", "E", app);
                LogManager.GetLogger("s").Info("hi");
                Assert.Equal("hi", new EventLog("Application").Entries.Cast<EventLogEntry>().Single(e => e.Source == app).Message);
            }
            finally
            {
                LogManager.GetRepository().ResetConfiguration();
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(store)) Directory.Delete(store, true);
            }
        }

        [Fact]
        public void SystemLogDumpsKeptLinesAsXmlOnlyWhenEnabled()
        {
            string name = "Dump" + Guid.NewGuid().ToString("N"), xml = Tmp + name + ".xml";
            try
            {
                ILogger log = SystemLog.Custom(name, AppenderType.DEBUG);
                log.WriteLine("s", "before");
                // Nothing is kept while EnableXmlDump is off, so no file is written and before is
                // missing from the later dump.
                log.DumpXml(xml);
                Assert.False(File.Exists(xml));

                log.EnableXmlDump = true;
                log.WriteLine("s1", "m {0}", 1);
                log.WriteLine(null, "m2");
                log.DumpXml(xml);
                XmlDocument doc = new XmlDocument();
                doc.Load(xml);
                // Each kept line becomes an element named after the log, with Source and Message
                // children.
                XmlNodeList rows = doc.DocumentElement.SelectNodes(name);
                Assert.Equal(2, rows.Count);
                Assert.Equal("s1", rows[0]["Source"].InnerText);
                Assert.Equal("m 1", rows[0]["Message"].InnerText);
                Assert.Equal("(source unknown)", rows[1]["Source"].InnerText);

                // Dumping clears the kept lines, so a second dump has no rows.
                log.DumpXml(xml);
                doc.Load(xml);
                Assert.Equal(0, doc.DocumentElement.SelectNodes(name).Count);
            }
            finally
            {
                File.Delete(xml);
            }
        }
    }
}
