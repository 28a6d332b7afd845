/*
 * Reads and changes environment variables, mainly to put a directory, such as the folder of the
 * executing assembly, at the front of PATH.
 */
namespace Util
{
	using System;
	using System.Runtime.InteropServices;
	using System.Reflection;
	using System.IO;
	/// <summary>
	/// Control environment variables
	/// </summary>
	public class EnvironmentVariables
	{
		/// <summary>
		/// Calls the Win32 SetEnvironmentVariable directly; it returns false on failure, and
		/// SetLastError lets the error code be read afterwards.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint="SetEnvironmentVariable", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool Set(string name, string value);

		public static string Get(string name)
		{			
			return Environment.GetEnvironmentVariable(name);
		}

		public static string GetPath()
		{			
			return Environment.GetEnvironmentVariable("PATH");
		}

		public static bool AddToPath(string path)
		{			
			// Prepending makes the new directory searched before the existing entries; the
			// semicolon is the Windows PATH separator.
			string newPath = path + ";" + GetPath();
			return EnvironmentVariables.Set("PATH", newPath);
		}

		public static bool AddExecutingAssemblyPathToPath() 
		{			
			// CodeBase is a URI, so it is parsed to get a local file path before taking its
			// directory.
			Uri codeBaseURI = new Uri(Assembly.GetExecutingAssembly().CodeBase);			
			return AddToPath(Path.GetDirectoryName(codeBaseURI.LocalPath));
		}
	}
}
