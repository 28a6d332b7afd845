namespace AldeVex.Logging
{
    /// <summary>
    /// Interface to be implemented for the Log component class
    /// </summary>
    public interface ILogAppender
    {
        /// <summary>
        /// The interface sets no rule for calls made to an appender after Close.
        /// </summary>
        void Trace(object source, string message);
        void Error(object source, Log.ErrorSeverity severity, string message);
        void Admin(object source, string message);
        void Audit(object source, string message);
        void Close();
    }

    /// <summary>
    /// Applies a setting to an appender of a log
    /// </summary>
    public interface ILogSpecializer
    {
        /// <summary>
        /// Takes both the log name and the appender name, so one setting can target a single
        /// appender of one log.
        /// </summary>
        void Specialize(string logName, string appenderName, string value);
    }
}
