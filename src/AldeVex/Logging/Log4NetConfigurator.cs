/*
 * Finds loggers in the default log4net repository and changes settings of their appenders at run
 * time. GetLogger maps an empty name to the root logger. Each setter looks up an appender by name
 * on that logger, casts it to the expected appender type, changes one property and calls
 * ActivateOptions so the change takes effect.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace AldeVex.Logging {
  public class Log4NetConfigurator {
    public static Hierarchy GetHierarchy() {
      return (Hierarchy) LogManager.GetLoggerRepository();
    }

    public static Logger GetLogger(string name) {
      Hierarchy hierarchy = Log4NetConfigurator.GetHierarchy();
      // An empty name selects the root logger; any other name is looked up in the hierarchy, which
      // creates the logger if it does not exist yet.
      if (name == string.Empty)
        return hierarchy.Root;
      else
        return (Logger) hierarchy.GetLogger(name);
    }

    public static void SetEventLogApplicationName(string logName, string eventLogAppenderName, string appName) {
      // A missing appender comes back as null and reaches the check below; an appender of another
      // type fails this cast with InvalidCastException instead.
      EventLogAppender appender = (EventLogAppender) GetLogger(logName).GetAppender(eventLogAppenderName);
      if (appender == null)
        throw new System.ApplicationException("The log appender \"" + eventLogAppenderName + "\" has not been defined.  Check your app.config and make sure you have a static instance of log loaded.");
      appender.ApplicationName = appName;
      // Without ActivateOptions the appender keeps running with its old options.
      appender.ActivateOptions();
    }

    public static void SetLogFileName(string logName, string fileAppenderName, string filename) {
      FileAppender appender = (FileAppender) GetLogger(logName).GetAppender(fileAppenderName);
      if (appender == null)
        throw new System.ApplicationException("The log appender \"" + fileAppenderName + "\" has not been defined.  Check your app.config and make sure you have a static instance of log loaded.");
      appender.File = filename;
      appender.ActivateOptions();
    }
  }
}
