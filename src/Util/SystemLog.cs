/*
 * Fans each log message out to a list of appenders writing to the console, the Trace stream, a
 * temp file, the Windows event log or an in-memory DataSet. Factories map AppenderType values to
 * appender classes and build them by reflection. Console, Trace and Debug each cache one shared
 * logger, while File and Custom build a new one per call. WriteLine holds the logger's lock while
 * it writes to the DataSet, each appender in order and the NewLogEntry handlers; any exception
 * there sends the line to a new TraceAppender instead. EnableXmlDump starts the DataSet, and
 * DumpXml writes it out and clears it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;

namespace Util
{
    #region Log Handler
    #pragma warning disable 618

    public class SystemLog : ILogger
    {
        #region private data members
        private ArrayList mAppenders;
        private string mLogName;
        /// <summary>
        /// Non-null only while mXmlDump is true; both change together under the lock in
        /// EnableXmlDump.
        /// </summary>
        private DataSetAppender mDataAppender;
        #endregion

        #region Public interfaces
        #region Select the type of Log to use
        #region Predefined logging mechanism
        /// <summary>
        /// Built on the first call to Console, Trace or Debug and returned on every later call.
        /// </summary>
        private static ILogger mConsoleLog = null;
        private static ILogger mTraceLog = null;
        private static ILogger mDebugLog = null;
        
        public static ILogger Default()
        {
            return Console();
        }

        /// <summary>
        /// Each call opens a new temp file, since FileAppender names it from logName and the
        /// current time to the millisecond.
        /// </summary>
        public static ILogger File(string logName)
        {
            ArrayList appenders =
                ConstructLogAppenders(new AppenderType[] {
                    AppenderType.FILE });

            return new SystemLog(logName, appenders);
        }

        public static ILogger Console()
        {
            if (mConsoleLog == null)
            {
                ArrayList appenders =
                    ConstructLogAppenders(new AppenderType[] {
                        AppenderType.CONSOLE });

                mConsoleLog = new SystemLog("Console", appenders);
            }
            
            return mConsoleLog;
        }

        #endregion

        #region Custom logging mechanism
        /// <summary>
        /// Creates one appender per array entry, in order, so a repeated type writes each line
        /// twice. A type missing from mAppenderMap gives a null Type, and the constructor lookup
        /// then throws.
        /// </summary>
        public static ILogger Custom(
            string logName,
            params AppenderType[] appenders)
        {
            ArrayList appenderList =
                ConstructLogAppenders(appenders);

            return new SystemLog(logName, appenderList);
        }
        #endregion

        #region common log outputs: Trace and Debug
        public static ILogger Trace()
        {
            if (mTraceLog == null)
            {
                mTraceLog = new SystemLog("Trace",
                                          ConstructLogAppenders(
                                              new AppenderType[] {AppenderType.TRACE}));
            }
            
            return mTraceLog;
        }

        public static ILogger Debug()
        {
            if (mDebugLog == null)
            {
                mDebugLog = new SystemLog("Debug",
                                          ConstructLogAppenders(
                                              new AppenderType[] {AppenderType.DEBUG}));
            }

            return mDebugLog;
        }
        #endregion
        #endregion

        #region append to an output
        private static Hashtable mAppenderMap = new Hashtable();
        /// <summary>
        /// The map is filled once, on the first call, under its lock. Every call creates fresh
        /// appender instances, which stay uninitialized until the SystemLog constructor names them.
        /// </summary>
        private static ArrayList ConstructLogAppenders(AppenderType[] types)
        {
            lock (mAppenderMap)
            {
                if (mAppenderMap.Count == 0)
                {
                    mAppenderMap.Add(AppenderType.CONSOLE, typeof(ConsoleAppender));
                    mAppenderMap.Add(AppenderType.TRACE, typeof(TraceAppender));
                    mAppenderMap.Add(AppenderType.DEBUG, typeof(DebugAppender));
                    mAppenderMap.Add(AppenderType.SYSTEM_EVENT, typeof(EventLogAppender));
                    mAppenderMap.Add(AppenderType.FILE, typeof(FileAppender));
                }
            }

            ArrayList rtn = new ArrayList();
            for(int i = 0; i < types.Length; i++)
            {
				Type t = (Type) mAppenderMap[types[i]];
                rtn.Add(t.GetConstructor(Type.EmptyTypes).Invoke(new object[0]));
            }

            return rtn;
        }
        #endregion
        #endregion

        #region Construction
        private bool mXmlDump = false;

        /// <summary>
        /// Initialize runs here, so a file that cannot be opened or an event source that cannot be
        /// created throws out of the factory method.
        /// </summary>
        private SystemLog(string logName, ArrayList appenders)
        {
            mLogName = logName;
            mAppenders = appenders;
            foreach (ILogAppender appender in mAppenders)
            {
                appender.Initialize(mLogName);
            }
        }
        #endregion

        #region ILogger implementation

        /// <summary>
        /// Setting true always creates a new DataSetAppender, dropping rows not yet dumped even if
        /// dumping was already on. Setting false discards them too.
        /// </summary>
        public bool EnableXmlDump
		{
			get {return mXmlDump;}
			set
			{
				lock(this)
				{
					mXmlDump = value;
					if (mXmlDump)
					{
						mDataAppender = new DataSetAppender();
						mDataAppender.Initialize(mLogName);
					}
					else
					{
						mDataAppender = null;
					}
				}
			}
		}

        #region write Log
        /// <summary>
        /// The lock serializes all writes through one logger, so lines from different threads do
        /// not interleave across appenders.
        /// </summary>
        public void WriteLine(
            object source,
            string format,
            params object[] values)
        {
            try
            {
                lock (this)
                {
                    if (mXmlDump)
                    {
                        mDataAppender.WriteLine(source, format, values);
                    }

                    foreach(ILogAppender appender in mAppenders)
                    {
                        appender.WriteLine(source, format, values);
                    }

                    // Handlers run inside the lock and receive the same source and message text
                    // the appenders compose. An exception from a handler also triggers the
                    // fallback below.
                    if (NewLogEntry != null)
                    {
                        NewLogEntry(AbstractAppender.ComposeSource(source), AbstractAppender.ComposeMessage(format, values));
                    }
                }
            }
            catch (Exception)
            {
                // we failed on the default logging - shouldn't hang this 
                // as we'll always have Trace as the fallback
                ILogAppender appender = new TraceAppender();
                // The fallback runs outside the lock, and appenders before the failing one have
                // already written the line.
                appender.Initialize(mLogName);
                appender.WriteLine(source, format, values);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing while dumping is off.
        /// </summary>
        public void DumpXml(string filename)
        {
            lock (this)
            {
                if(mXmlDump)
                {
                    mDataAppender.DumpXml(filename);
                }
            }
        }

		#region event definitions
		public event NewLogEntryHandler NewLogEntry;
		#endregion
	
		#endregion
    }
	#endregion

	#region Log Appender
	//controller interface
	// AbstractAppender is the default implementation of
	// ILogAppender
    internal abstract class AbstractAppender : ILogAppender
    {
    #region ILogAppender implementation
        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// Subclasses call this first because they use Name in their own setup.
        /// </summary>
        public virtual void Initialize(string name)
        {
            mName = name;
        }

        public abstract void WriteLine(object source, string format, params object[] values);

        /// <summary>
        /// A null source becomes "(source unknown)"; anything else uses its ToString.
        /// </summary>
        public static string ComposeSource(object source)
        {
            string sourceStr;
			if (source == null)
			{
				sourceStr = "(source unknown)";
			}
			else 
			{
				sourceStr = source.ToString();
			}

			return sourceStr;
        }

        /// <summary>
        /// With no values the format is returned verbatim, so braces in a plain message are kept as
        /// they are. With values, string.Format throws FormatException on a malformed placeholder.
        /// </summary>
        public static string ComposeMessage(string format, params object[] values)
        {
            string messageStr;
            if (values == null || values.Length == 0)
            {
                messageStr = format;
            }
            else
            {
                messageStr = string.Format(format, values);
            }

            return messageStr;
        }

        /// <summary>
        /// Produces local time, source and message separated by tabs and ending in CRLF, for
        /// example "&lt;time&gt;\tsrc\tmsg\r\n".
        /// </summary>
        public static string ComposeLine(string source, string message)
        {
            return string.Format("{0}\t{1}\t{2}\r\n", DateTime.Now.ToString(), source, message);
        }
    #endregion
        
        #region members
        string mName = "Unnamed";
        #endregion
    }

    // console appender
    // writes Log data to console (stdout)
    internal class ConsoleAppender : AbstractAppender
    {
        /// <summary>
        /// No newline is added because ComposeLine already ends each line with CRLF.
        /// </summary>
        public override void WriteLine(object source, string format, params object[] values)
        {
            Console.Write(ComposeLine(ComposeSource(source), ComposeMessage(format, values)));
        }
    }

    // Trace appender
    // writes Log data to trace stream
    internal class TraceAppender : AbstractAppender
    {
        /// <summary>
        /// The source goes to Trace as the category argument.
        /// </summary>
        public override void WriteLine(object source, string format, params object[] values)
        {
            Trace.WriteLine(ComposeMessage(format, values), ComposeSource(source));
        }
    }

    // Debug appender
    internal class DebugAppender : AbstractAppender
    {
        public override void WriteLine(object source, string format, params object[] values)
        {
            // It does NOT do anything now - as C#'s trace refuse to work
        }
    }

    // file appender: used to dump logging data to some composed file
    internal class FileAppender : AbstractAppender
    {
        /// <summary>
        /// The file sits in the temp directory as "&lt;Name&gt;-yyyyMMdd.HHmmss.fff.log".
        /// OpenOrCreate starts at offset zero, so an existing file of that name is written over
        /// from its start.
        /// </summary>
        public override void Initialize(string name)
        {
            base.Initialize(name);

            string fileName = Path.Combine(Path.GetTempPath(),
                                           string.Format("{0}-{1}.log",
                                                         Name,
                                                         DateTime.Now.ToString("yyyyMMdd.HHmmss.fff")));

            mFileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }

        public override void WriteLine(object source, string format, params object[] values)
        {
            string formattedLine = ComposeLine(ComposeSource(source), ComposeMessage(format, values));
            // Flushing after every line puts each entry in the file as soon as it is written.
            mFileStream.Write(Encoding.ASCII.GetBytes(formattedLine), 0, formattedLine.Length);
            mFileStream.Flush();
        }

        private Stream mFileStream;
    }

    // dataset appender: used to dump logging data to an in-memory database "DataSet"
    internal class DataSetAppender : AbstractAppender
    {
        private DataSet mDataSet;

        public override void Initialize(string name)
        {
            base.Initialize(name);

            //DataSet operations
            mDataSet = new DataSet();
            // The table is named after the log and is found by that name in WriteLine and
            // ClearDatabase.
            DataTable dt = new DataTable(Name);
            
            dt.Columns.Add("Date");
            dt.Columns.Add("Source");
            dt.Columns.Add("Message");

            mDataSet.Tables.Add(dt);

        }

        public override void WriteLine(object source, string format, params object[] values)
        {
            // The array order matches the Date, Source and Message columns.
            string[] row = new string[3] {
                System.DateTime.Now.ToString(),
                ComposeSource(source),
                ComposeMessage(format, values)};

            mDataSet.Tables[Name].Rows.Add(row);
        }

        /// <summary>
        /// Rows are cleared after writing, so each dump holds only the entries since the previous
        /// one.
        /// </summary>
        public void DumpXml(string filename)
        {
            mDataSet.WriteXml(filename);
            ClearDatabase();
        }

        private void ClearDatabase()
        {
            mDataSet.Tables[Name].Rows.Clear();
        }
    }

    // event log appender: used to send logging events to windows event log 
    internal class EventLogAppender : AbstractAppender
    {
        public override void Initialize(string name)
        {
            base.Initialize(name);

            // When the source is missing, it is registered with the log name as both source and
            // log name.
            if (! EventLog.SourceExists(Name))
            {
                EventLog.CreateEventSource(Name, Name);
            }

            mEventLogger = new EventLog(Name, ".", Name);
        }

        /// <summary>
        /// Each entry is written as "source: message" with type Information.
        /// </summary>
        public override void WriteLine(object source, string format, params object[] values)
        {
            // Event Logs always write out every action - although some of them is never console/output in Events UI
            // Please check MsDn @http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfSystemDiagnosticsEventLogClassWriteEntryTopic.asp
            mEventLogger.WriteEntry(ComposeSource(source) + ": " + ComposeMessage(format, values), EventLogEntryType.Information);
        }

        private EventLog mEventLogger;
    }
    #endregion
}
