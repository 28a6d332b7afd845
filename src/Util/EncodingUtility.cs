/*
 * Turns the encoding names held in a shared EncodingUtilityConfig into Encoding objects by reading
 * the static property of that name on System.Text.Encoding, so "UTF8" yields Encoding.UTF8.
 */
using System;
using System.Text;
using System.Reflection;

namespace Util
{
	public class EncodingUtility
	{
		#region Properties
		public static Encoding PreferredCommEncoding
		{
			get
			{
				return GetEncoding(Config.PreferredCommEncodingProperty);
			}
		}

		public static Encoding PreferredSMTPEncoding
		{
			get
			{
				return GetEncoding(Config.PreferredSMTPEncodingProperty);
			}
		}

		public static Encoding PreferredTemplateEncoding
		{
			get
			{
				return GetEncoding(Config.PreferredTemplateEncodingProperty);
			}
		}
		#endregion

		#region methods
		/// <summary>
		/// The name must match a public static property exactly. Nothing is cached, so an unknown
		/// name throws ApplicationException on every read.
		/// </summary>
		private static Encoding GetEncoding(string propName)
		{
			Type encodingType = typeof(Encoding);
			PropertyInfo propInfo = encodingType.GetProperty(propName);

			if (propInfo == null)
			{
				throw new ApplicationException(string.Format("Invalid Encoding specified:[{0}]", propName));
			}

			return propInfo.GetValue(typeof(Encoding), new object[]{}) as Encoding;
		}


		#endregion
		
		#region variables
		protected static Util.EncodingUtilityConfig Config = new EncodingUtilityConfig();	
		#endregion


	}
}
