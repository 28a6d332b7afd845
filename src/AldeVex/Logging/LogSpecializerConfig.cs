/*
 * Holds the stored list of appender specializations that LogSpecializer applies. Each entry names
 * a logger, an appender, an ILogSpecializer type and a value format string.
 */
using log4net;
using AldeVex.Configuration;

namespace AldeVex.Logging {
  public class LogSpecializerConfig : Config {

    public class Specialization {
      public string LogName;
      public string AppenderName;
      public string LogSpecializerTypeString;
      public string ValueFormatString;

      public Specialization() {
      }

      public Specialization(string log, string appender, string specializer, string format) {
        LogName = log;
        AppenderName = appender;
        LogSpecializerTypeString = specializer;
        ValueFormatString = format;
      }
    }

    /// <summary>
    /// Starts empty, so a config that loads nothing applies no specializations.
    /// </summary>
    public Specialization[] Specializations = new Specialization[0];

    public LogSpecializerConfig() : base(false) {
      TryLoad();
    }

  }
}
