/*
 * Applies a list of specializations. Each one creates an ILogSpecializer from a type name and sets
 * one appender value, formatted from caller-supplied values when any are given. Config and Values
 * are static and shared, so each Specialize call replaces them for later runs. The static
 * constructor subscribes to the log4net hierarchy's events, so a configuration change or reset
 * reapplies the last config and values, and a shutdown stops all further runs.
 */
using System;
using log4net;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using log4net.Config;
using AldeVex.Logging;

namespace AldeVex.Logging {
  public class LogSpecializer {
    /// <summary>
    /// Created on first use of the class; its constructor tries to load the stored settings.
    /// </summary>
    public static LogSpecializerConfig Config = new LogSpecializerConfig();
    public static object[] Values;

    private static Hierarchy rootHierarchy = Log4NetConfigurator.GetHierarchy();
    private static bool shutdown = false;

    public static void Specialize(LogSpecializerConfig config, params object[] values) {
      Config = config;
      Values = values;
      Specialize();
    }

    public static void Specialize(params object[] values) {
      Values = values;
      Specialize();
    }

    protected static void Specialize() {
      // Once the hierarchy has shut down, nothing is applied, whether the call comes from a caller
      // or from a configuration event.
      if (shutdown)
        return;
      foreach (LogSpecializerConfig.Specialization spec in Config.Specializations) {
        // A type name that cannot be resolved makes Type.GetType return null, and
        // Activator.CreateInstance then throws.
        ILogSpecializer specializer = (ILogSpecializer) Activator.CreateInstance(Type.GetType(spec.LogSpecializerTypeString));
        // With no values the format string is passed as is; for example "{0}.log" with the values
        // ("app") gives "app.log".
        specializer.Specialize(spec.LogName, spec.AppenderName, (Values != null && Values.Length > 0) ? string.Format(spec.ValueFormatString, Values) : spec.ValueFormatString);
      }
    }

    static LogSpecializer() {
      HookupConfigurationEvents();
    }

    private static void HookupConfigurationEvents() {
      rootHierarchy.ShutdownEvent += rootHierarchy_ShutdownEvent;
      rootHierarchy.ConfigurationChanged += rootHierarchy_ConfigurationChangedEvent;
      rootHierarchy.ConfigurationReset += rootHierarchy_ConfigurationResetEvent;
    }

    private static void UnhookConfigurationEvents() {
      rootHierarchy.ConfigurationChanged -= rootHierarchy_ConfigurationChangedEvent;
      rootHierarchy.ConfigurationReset -= rootHierarchy_ConfigurationResetEvent;
    }

    private static void rootHierarchy_ConfigurationChangedEvent(object sender, EventArgs e) {
      Specialize();
    }

    private static void rootHierarchy_ConfigurationResetEvent(object sender, EventArgs e) {
      Specialize();
    }

    private static void rootHierarchy_ShutdownEvent(object sender, EventArgs e) {
      // The flag is never cleared, so every later Specialize call returns at once.
      shutdown = true;
    }

  }
}
