/*
 * Returns the version of the assembly that contains this Version class.
 */
using System;
using System.Reflection;

namespace Util
{
	public class Version
	{
		public Version()
		{
		}

		public static System.Version CurrentVersion
		{
			get
			{
				return Assembly.GetAssembly(typeof(Version)).GetName().Version;
			}
		}
	}
}
