/*
 * Holds the three encoding property names read by EncodingUtility, each defaulting to "UTF8". The
 * constructor calls TryLoad after those defaults are set, so loaded values can replace them.
 */
using AldeVex.Configuration;


namespace Util
{
	public class EncodingUtilityConfig : AldeVex.Configuration.Config
	{
		#region Variables
		public string PreferredCommEncodingProperty = "UTF8";
		public string PreferredSMTPEncodingProperty = "UTF8";
		public string PreferredTemplateEncodingProperty = "UTF8";
		#endregion

		#region Construction & Initialization
		/// <summary>
		/// Default constructor. It loads the configuration.
		/// </summary>
		public EncodingUtilityConfig() : base(false)
		{
			this.TryLoad();
		}
		#endregion
	}
}
