/*
 * Points the named file appender at the given file name through Log4NetConfigurator.
 */
using log4net.Appender;

namespace AldeVex.Logging {
  public class FileAppenderSpecializer : ILogSpecializer {
    public void Specialize(string logName, string appenderName, string value) {
      Log4NetConfigurator.SetLogFileName(logName, appenderName, value);
    }
  }
}
