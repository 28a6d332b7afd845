/*
 * Static logging facade. The static constructor reads LogConfig, creates the configured appender
 * by reflection and falls back to the console appender if anything fails. Each public method
 * substitutes a placeholder for a null source, composes one message from format, values and
 * optional data, and writes it to the current appender. If that appender throws, or console
 * logging is enabled, the message also goes to the console. Trace methods write only when tracing
 * is enabled, while Error, Admin and Audit always write. Log4NetAdapter is a separate ILogger that
 * forwards lines to log4net and raises an event for each line.
 */
using System;
using System.Reflection;

using Util;
using AldeVex.Util;

namespace AldeVex.Logging
{
    public class Log
    {
        /// <summary>
        /// Writes to Console.Out. Because the base class's Writer setter only assigns once, this
        /// assignment is the one that sticks.
        /// </summary>
        public class ConsoleAppender : TextWriterLogAppender
        {
            public ConsoleAppender()
            {
                this.Writer = Console.Out;
            }
        }

        public enum ErrorSeverity { None, Warning, Error, Fatal }

        private const string mNull = "<null>";

        /// <summary>
        /// Private so the class is never instantiated; all state is static.
        /// </summary>
        private Log()
        {
            /* Logging is statically defined */
        }

        /// <summary>
        /// Stands in for a null source so that the appender's source.ToString() never sees null; it
        /// prints as System.Object.
        /// </summary>
        private static readonly object mNullSource = new object();
        /// <summary>
        /// Created before the configured appender and kept separately, so it is available both as
        /// the fallback and for console copies.
        /// </summary>
        private static readonly ILogAppender mConsole = new ConsoleAppender();
        private static ILogAppender mAppender = null;
        private static bool mEnableTrace = false;
        private static bool mEnableConsole = false;		// Determines if Console Log should be created even if other appender is used

        /// <summary>
        /// The trace and console flags are assigned before the appender is created, so a failing
        /// appender type still leaves them as configured. The unload handler is registered only
        /// when every step succeeds.
        /// </summary>
        static Log()
        {
            try
            {
                LogConfig cfg = new LogConfig();
                cfg.Load();

                mEnableTrace = cfg.EnableTrace;
                mEnableConsole = cfg.EnableConsole;

                mAppender = (ILogAppender)ReflectionUtil.NewInstance(cfg.LogAppenderType);

                AppDomain.CurrentDomain.DomainUnload += new EventHandler(OnAppDomainUnload);
            }
            catch (Exception)
            {
                // Any failure here, including a bad appender type name or a failed cast to
                // ILogAppender, leaves logging on the console.
                mAppender = mConsole;
            }
        }

        /// <summary>
        /// Closes whichever appender is current at unload time, which may be one set later through
        /// LogAppender.
        /// </summary>
        private static void OnAppDomainUnload(object source, EventArgs e)
        {
            mAppender.Close();
        }

        /// <summary>
        /// Does nothing unless tracing is enabled, and formatting happens only after that check.
        /// </summary>
        public static void Trace(object source, string format, params object[] values)
        {
            if (mEnableTrace)
            {
                // Set when the appender throws. The exception is swallowed and the message is sent
                // to the console instead.
                bool logToConsole = false;
                // Make sure the data is kosher.
                source = ValidSource(source);
                string message = ComposeMessage(null, format, values);
                try
                {
                    mAppender.Trace(source, message);
                }
                catch
                {
                    // If the logger fails for some reason, try console.
                    logToConsole = true;
                }

                if (ShouldLogToConsole(logToConsole))
                {
                    mConsole.Trace(source, message);
                }
            }
        }

        /// <summary>
        /// Same as Trace, except that data is rendered into the message by ComposeMessage.
        /// </summary>
        public static void TraceWithData(object source, object data, string format,
            params object[] values)
        {
            if (mEnableTrace)
            {
                bool logToConsole = false;
                // Make sure the data is kosher.
                source = ValidSource(source);
                string message = ComposeMessage(data, format, values);
                try
                {
                    mAppender.Trace(source, message);
                }
                catch
                {
                    // If the logger fails for some reason, try console.
                    logToConsole = true;
                }

                if (ShouldLogToConsole(logToConsole))
                {
                    mConsole.Trace(source, message);
                }
            }
        }

        /// <summary>
        /// Unlike the trace methods, runs regardless of TraceEnabled. The severity is passed
        /// through to both appenders.
        /// </summary>
        public static void Error(object source, ErrorSeverity severity, string format, params object[] values)
        {
            bool logToConsole = false;
            // Make sure the data is kosher.
            source = ValidSource(source);
            string message = ComposeMessage(null, format, values);
            try
            {
                mAppender.Error(source, severity, message);
            }
            catch
            {
                // If the logger fails for some reason, try console.
                logToConsole = true;
            }

            if (ShouldLogToConsole(logToConsole))
            {
                mConsole.Error(source, severity, message);
            }
        }

        public static void ErrorWithData(object source, ErrorSeverity severity, object data,
            string format, params object[] values)
        {
            bool logToConsole = false;
            // Make sure the data is kosher.
            source = ValidSource(source);
            string message = ComposeMessage(data, format, values);
            try
            {
                mAppender.Error(source, severity, message);
            }
            catch
            {
                // If the logger fails for some reason, try console.
                logToConsole = true;
            }

            if (ShouldLogToConsole(logToConsole))
            {
                mConsole.Error(source, severity, message);
            }
        }

        /// <summary>
        /// Admin and Audit follow the same pattern as Error, routed to the appender's Admin or
        /// Audit entry.
        /// </summary>
        public static void Admin(object source, string format, params object[] values)
        {
            bool logToConsole = false;
            // Make sure the data is kosher.
            source = ValidSource(source);
            string message = ComposeMessage(null, format, values);
            try
            {
                mAppender.Admin(source, message);
            }
            catch
            {
                // If the logger fails for some reason, try console.
                logToConsole = true;
            }

            if (ShouldLogToConsole(logToConsole))
            {
                mConsole.Admin(source, message);
            }
        }

        public static void Audit(object source, string format, params object[] values)
        {
            bool logToConsole = false;
            // Make sure the data is kosher.
            source = ValidSource(source);
            string message = ComposeMessage(null, format, values);
            try
            {
                mAppender.Audit(source, message);
            }
            catch
            {
                // If the logger fails for some reason, try console.
                logToConsole = true;
            }

            if (ShouldLogToConsole(logToConsole))
            {
                mConsole.Audit(source, message);
            }
        }

        /// <summary>
        /// Setting null installs the console appender and writes a trace entry straight to it,
        /// bypassing TraceEnabled.
        /// </summary>
        public static ILogAppender LogAppender
        {
            get
            {
                return Log.mAppender;
            }
            set
            {
                if (value != null)
                {
                    Log.mAppender = value;
                }
                else
                {
                    Log.mAppender = Log.mConsole;
                    Log.mAppender.Trace("", "Using console log appender");
                }
            }
        }

        /// <summary>
        /// Lets tracing be switched at run time, overriding the value read from LogConfig.
        /// </summary>
        public static bool TraceEnabled
        {
            get { return mEnableTrace; }
            set { mEnableTrace = value; }
        }

        /// <summary>
        /// Determines whether to log to the console.
        /// </summary>
        /// <param name="error">if set to <c>true</c> [error].</param>
        private static bool ShouldLogToConsole(bool error)
        {
            // True when the appender failed or when console logging is enabled in config; in the
            // second case each message goes to both.
            return error || Log.mEnableConsole;
        }

        /// <summary>
        /// Properties to string.
        /// </summary>
        /// <param name="data">The data.</param>
        private static string PropertiesToString(object data)
        {
            // Strings are used as they are. Other objects are rendered through
            // PropertyStringReflector with ", " between entries.
            if (data is String)
                return (string)data;

            string s;
            if (data != null)
            {
                try
                {
                    s = string.Format("{0}", PropertyStringReflector.PropertiesToStrings(data, "", ", "));
                }
                catch
                {
                    // A reflection failure is replaced by a note naming the data's type, so
                    // logging continues.
                    s = string.Format("properties of {0} are unavailable", data.GetType().FullName);
                }
            }
            else
            {
                // Null data gives empty text, though ComposeMessage only calls this method for
                // non-null data.
                return string.Empty;
            }
            return s;
        }

        /// <summary>
        /// Composes the message.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="format">The format.</param>
        /// <param name="values">The values.</param>
        private static string ComposeMessage(object data, string format, params object[] values)
        {
            // A null format becomes empty so the later Replace calls in CleanLineBreaks have a
            // string to work on.
            if (format == null)
            {
                format = String.Empty;
            }

            // If there aren't any format variables, don't bother with
            // string.Format - exception risk and performance gain
            if (values == null || values.Length == 0)
            {
                return ComposeMessage(data, format);
            }
            else
            {
                // If Format throws, e.g. with format "a {1}" and one value, the raw format "a {1}"
                // is logged instead.
                try
                {
                    return ComposeMessage(data, string.Format(format, values));
                }
                catch
                {
                    return ComposeMessage(data, format);
                }
            }
        }

        /// <summary>
        /// Composes the message.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="message">The message.</param>
        private static string ComposeMessage(object data, string message)
        {
            // With data, the result is the message plus "; Data = '...'", e.g. "saved" with data
            // "id=5" gives "saved; Data = 'id=5'".
            if (data == null)
            {
                return CleanLineBreaks(message);
            }
            else
            {
                return CleanLineBreaks(string.Format("{0}; Data = '{1}'", message, PropertiesToString(data)));
            }
        }

        /// <summary>
        /// valids the source.
        /// </summary>
        /// <param name="source">The source.</param>
        private static object ValidSource(object source)
        {
            if (source == null)
            {
                return mNullSource;
            }
            else
            {
                return source;
            }
        }

        /// <summary>
        /// Turns every line break into \r\n. For example, "a\nb" becomes "a\r\nb", while an
        /// existing "a\r\nb" first becomes "a\r\r\nb" and the second Replace collapses it back to
        /// "a\r\nb".
        /// </summary>
        private static string CleanLineBreaks(string line)
        {
            return line.Replace("\n", "\r\n")
                .Replace("\r\r", "\r");
        }
    }

    /// <summary>
    /// A simple adapter for log4net
    /// </summary>
    public class Log4NetAdapter : ILogger
    {
        private static readonly log4net.ILog DefaultLog = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private log4net.ILog mLog = null;
		private bool mEnableXmlDump = false;

        public event NewLogEntryHandler NewLogEntry;

        public Log4NetAdapter() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AldeVex.Logging.Log4NetAdapter"/> class.
        /// </summary>
        /// <param name="logToWrap">An instantiated log4net log to which we will write the log entries.</param>
        public Log4NetAdapter(log4net.ILog logToWrap)
        {
            mLog = logToWrap;
        }

        #region ILogger Members

        /// <summary>
        /// Formats only when values are given, so a plain format containing braces is logged as it
        /// is. The log4net logger is the wrapped one if supplied, otherwise one named by a string
        /// source, otherwise one for the source's type. Each line is written at Info level.
        /// </summary>
        public void WriteLine(object source, string format, params object[] values)
        {
            string message = string.Empty;
            if(values != null && values.Length > 0)
            {
                message = string.Format(format, values);
            }
            else
            {
                message = format;
            }

            log4net.ILog log = null;
            if(mLog != null)
            {
                log = mLog;
            }
            else if(source is string)
            {
                log = log4net.LogManager.GetLogger(source as string);
            }
            else
            {
                log = log4net.LogManager.GetLogger(source.GetType());
            }

            log.Info(message);

            // Subscribers get the source's ToString(), or the logger name when source is null,
            // together with the message.
            if (NewLogEntry != null)
            {
                NewLogEntry((source != null) ? source.ToString() : log.Logger.Name, message);
            }

        }

        public bool EnableXmlDump
        {
            get
            {
                return mEnableXmlDump;
            }
            set
            {
                mEnableXmlDump = value;
            }
        }

        public void DumpXml(string filename)
        {
        }

        #endregion
    }
}
