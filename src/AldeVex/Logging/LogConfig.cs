/*
 * Holds logging settings: an appender type name, plus trace and console switches.
 */
using AldeVex.Configuration;

namespace AldeVex.Logging {
  public class LogConfig : Config {
    public string LogAppenderType = string.Empty;
    public bool EnableTrace = false;
    public bool EnableConsole = false;
  }
}
