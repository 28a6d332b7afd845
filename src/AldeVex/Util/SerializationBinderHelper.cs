using System;
using System.Collections;
using System.Reflection;

namespace AldeVex.Util
{
	/// <summary>
	/// SerializationBinderHelper is a class of static helper functions
    /// useful for implementing custom ISerializationBinders.
	/// </summary>
	public class SerializationBinderHelper
	{
		/// <summary>
		/// Maps the full assembly name given to the binder to the FullName of the loaded match.
		/// Only hits are stored, so a name with no match is searched for again on every call.
		/// </summary>
		private static Hashtable assemblyNameMap = new Hashtable();

		private const string COMPANY_NAME = "AldeVex";


        /// <summary>
        /// This class is static and has no constructors.
        /// </summary>
		private SerializationBinderHelper() { }


        /// <summary>
        /// Get the full assembly name of the matching assembly that 
        /// exists in the current assembly load path.
        /// </summary>
        /// <param name="fullAssemblyName">The full assembly name as provided to the binder type.</param>
        /// <returns>The full assembly name of the assembly we need to load.</returns>
        public static string GetCurrentAssemblyName(string fullAssemblyName)
		{
			string result = null;

			// A null name throws here, because Hashtable rejects null keys, before
			// FindCurrentAssembly's own null check is reached.
			result = assemblyNameMap[fullAssemblyName] as string;
			if (result == null)
			{
				Assembly assembly = FindCurrentAssembly(fullAssemblyName);
				if (assembly != null)
				{
					// The cache is filled only after a match is found.
					assemblyNameMap[fullAssemblyName] = assembly.FullName;
					result = assemblyNameMap[fullAssemblyName] as string;
				}
			}
			return result;
		}


        /// <summary>
        /// Get the full type string of the matching type that exists
        /// in the current assembly load path.
        /// </summary>
        /// <param name="fullTypeString">The full type string as provided to the binder type.</param>
        /// <returns>The full type string with the assembly name pointing to the current assembly.</returns>
        public static string GetCurrentTypeString(string fullTypeString)
		{
			string result = null;

			string[] typeAssembly = fullTypeString.Split(new Char[]{','},2);
			string typeName = typeAssembly.Length > 0 ? typeAssembly[0] : null;
			if (typeName != null)
			{
				string assemblyName = typeAssembly.Length > 1 ? typeAssembly[1] : null;
				if (assemblyName != null)
				{
					assemblyName = assemblyName.Trim();
					string curAssemblyName = GetCurrentAssemblyName(assemblyName);
					if (curAssemblyName != null)
					{
						// The result stays null when the string has no assembly part or no loaded
						// assembly matches it.
						result = string.Format("{0}, {1}", typeName, curAssemblyName);
					}
				}
			}

			return (result);
		}


        /// <summary>
        /// Returns a reference to a loaded assembly as specified
        /// by its full assembly name.
        /// </summary>
        /// <remarks>
        ///  This method is designed to examine assemblies in the current application domain
        ///  in order to find an older version of an assembly.  If a version update of that
        ///  assembly exists in the current application domain, it will be returned as
        ///  a match.
        /// </remarks>
        /// <param name="fullAssemblyName">The full assembly name as provided to the binder type.</param>
        /// <returns>The assembly object that is compatible with the remote object or null if none can be found.</returns>
        public static Assembly FindCurrentAssembly(string fullAssemblyName)
		{
			Assembly result = null;

			if (fullAssemblyName != null)
			{
				// Only the simple name before the first comma is compared. Version, culture and
				// public key token are ignored.
				string[] assemblyNameParts = fullAssemblyName.Split(new Char[]{','},2);
				string name = assemblyNameParts.Length > 0 ? assemblyNameParts[0] : null;
				if (name != null)
				{
					name = name.Trim();
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					foreach (Assembly asem in assemblies)
					{
						AssemblyCompanyAttribute attr = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(asem, typeof(AssemblyCompanyAttribute));
						AssemblyName aname = asem.GetName();
						// A match needs a company attribute exactly equal to COMPANY_NAME and a
						// FullName that starts with the name plus a comma, so "Foo" does not match
						// "Foo.Bar, ...". The first match in GetAssemblies order wins.
						if ((attr != null) && (aname != null) && attr.Company.Equals(COMPANY_NAME) && asem.FullName.StartsWith(string.Format("{0},", name)))
						{
							result = asem;
							break;
						}
					}
				}
			}
			return result;
		}


		/// <summary>
		/// Retrieves the version number of the given assembly.
		/// </summary>
		/// <param name="a">Assembly to inspect</param>
		/// <returns>Version string, or null if no assembly is given</returns>
		public static string GetVersion(Assembly a)
		{
			string value = null;
			if (a != null)
			{
				Version version = a.GetName().Version;
				value = version.ToString();
			}

			return (value);
		}

	}
}
