/*
 * Base appender that formats each entry as one line and writes it to a TextWriter supplied by a
 * subclass, flushing after every line.
 */
using System;
using System.IO;

namespace AldeVex.Logging
{
    public abstract class TextWriterLogAppender : ILogAppender
    {
        private TextWriter mWriter = null;

        protected TextWriterLogAppender() { }

        /// <summary>
        /// Assigns only while no writer is held, so once a non-null writer is set, later sets are
        /// ignored.
        /// </summary>
        protected System.IO.TextWriter Writer
        {
            get
            {
                return this.mWriter;
            }
            set
            {
                if (this.mWriter == null)
                    this.mWriter = value;
            }
        }

        #region implementation ILogAppender

        public void Trace(object source, string message)
        {
            this.WriteEntry("Trace", source, message, Log.ErrorSeverity.None);
        }

        public void Error(object source, Log.ErrorSeverity severity, string message)
        {
            this.WriteEntry("Error", source, message, severity);
        }

        public void Admin(object source, string message)
        {
            this.WriteEntry("Admin", source, message, Log.ErrorSeverity.None);
        }

        public void Audit(object source, string message)
        {
            this.WriteEntry("Audit", source, message, Log.ErrorSeverity.None);
        }

        /// <summary>
        /// Severity is left out for None; for example, an Error at Warning gives: Log.Error
        /// &lt;timestamp&gt;: Severity="Warning"; Source="x"; Message="m". Flushing after each line
        /// makes entries reach the writer even if Close is never called.
        /// </summary>
        protected virtual void WriteEntry(string method, object source, string message, Log.ErrorSeverity errorSeverity)
        {
            DateTime now = DateTime.Now;
            string severity;

            if (errorSeverity == Log.ErrorSeverity.None)
            {
                severity = string.Empty;
            }
            else
            {
                severity = string.Format("Severity=\"{0}\"; ", errorSeverity.ToString());
            }

            string format = "Log.{0} {1}: {2}Source=\"{3}\"; Message=\"{4}\"";
            // source must be non-null here; Log replaces null sources with a placeholder object
            // before they arrive.
            string logString = string.Format(format,
                method,
                now.ToString("yyyyMMdd.HHmmss.fff"),
                severity,
                source.ToString(),
                message);
            mWriter.WriteLine(logString);
            mWriter.Flush();
        }

        /// <summary>
        /// Does nothing when no writer was set.
        /// </summary>
        public void Close()
        {
            if (this.mWriter != null)
            {
                mWriter.Close();
            }
        }

        #endregion
    }
}
