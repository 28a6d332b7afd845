using System.Collections;
using AldeVex.Util;

namespace AldeVex.Util
{
	/// <summary>
	/// Describes methods for parsing signed configuration xml files.
	/// </summary>
	public interface ISignedConfigurationHandler
	{
		/// <summary>
		/// Returns a non-generic IDictionary, so callers cast keys and values themselves.
		/// </summary>
		IDictionary Parse(string file);

		string ConfigurationType {get;}
	}
}
