namespace Util
{
	public delegate void NewLogEntryHandler(string Source, string Message);

	/// <summary>
	/// General purpose logger interface. Reports to target
	/// </summary>
	public interface ILogger
	{
		//instance members
		void WriteLine( object source, string format, params object[] values);
		
		bool EnableXmlDump {
			get;set;
        }
        
		void DumpXml(string filename);

		/// <summary>
		/// Subscribers get only strings, not the source object or format values passed to
		/// WriteLine.
		/// </summary>
		event NewLogEntryHandler NewLogEntry;
	}
}
