namespace Util
{
	/// <summary>
	/// Values follow declaration order from zero, so add new ones at the end.
	/// </summary>
	public enum AppenderType {CONSOLE, SYSTEM_EVENT, FILE, TRACE, DEBUG}

	/// <summary>
	/// Target that log lines are appended to.
	/// </summary>
	public interface ILogAppender
	{
		void Initialize(string name);

		void WriteLine(object source, string format, params object[] values);
	}
}
