/*
 * Text appender that writes to a new file in the user's temp directory, named from the
 * application, the start time and the process id.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace AldeVex.Logging.Provider
{
    public class FileLogAppender : TextWriterLogAppender
    {
        private string mFilePath;

        public FileLogAppender()
        {
            // The entry assembly can be null when the code is not started from a managed
            // executable, and the executing assembly is used then.
            Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                assembly = System.Reflection.Assembly.GetExecutingAssembly();
            }
            string appName = assembly.GetName().Name;
            string pid = "";
            using (Process thisProc = Process.GetCurrentProcess())
            {
                if (thisProc != null)
                {
                    pid = thisProc.Id.ToString();
                }
                else
                {
                    throw new NullReferenceException("Could not retrieve the current process information.");
                }
            }
            // The name is the app name, a yyyyMMdd.HHmmss.fff timestamp and the pid, joined by '-'
            // and ending in .log.
            mFilePath = Path.Combine(Path.GetTempPath(), String.Format("{0}-{1}-{2}.log", appName, System.DateTime.Now.ToString("yyyyMMdd.HHmmss.fff"), pid));

            // OpenOrCreate does not truncate, so an existing file with the same name is
            // overwritten from its start.
            Writer = new StreamWriter(new FileStream(mFilePath, FileMode.OpenOrCreate, FileAccess.Write));
        }

        public string FilePath
        {
            get
            {
                return this.mFilePath;
            }
        }
    }
}
