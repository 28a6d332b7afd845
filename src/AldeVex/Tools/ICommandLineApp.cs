using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace AldeVex.Tools
{
	/// <summary>
	/// Application that runs from the command line with its own reader and writer.
	/// </summary>
	public interface ICommandLineApp : IUsageProvider
	{
		/// <summary>
		/// Reader and Writer are settable, so Run can work against any text streams, not only the
		/// console.
		/// </summary>
		TextWriter Writer { get; set; }
		TextReader Reader { get; set; }
		/// <summary>
		/// The int result can serve as the process exit code.
		/// </summary>
		int Run(string[] args);
	}

	/// <summary>
	/// Something that provides command line usage statements
	/// </summary>
	public interface IUsageProvider
	{
		string DisplayName { get; }
		IDictionary Usage { get; }
	}
}
