/*
 * Sets the named event-log appender's application name to the given value through
 * Log4NetConfigurator.
 */
using log4net.Appender;

namespace AldeVex.Logging {
  public class EventLogAppenderSpecializer : ILogSpecializer {
    public void Specialize(string logName, string appenderName, string value) {
      Log4NetConfigurator.SetEventLogApplicationName(logName, appenderName, value);
    }
  }
}
