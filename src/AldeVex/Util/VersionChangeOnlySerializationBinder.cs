using System;
using System.Runtime.Serialization;


namespace AldeVex.Util
{
	/// <summary>
    ///  Implementation of SerializationBinder class that binds only to types
    ///  whose assemblies differ only by version number! This is necessary 
    ///  (as opposed to the built-in feature of the BinaryFormatter) so that 
    ///  we can use relaxed version numbering rather than having to increment
    ///  the version number of every assembly on every build.
	/// </summary>
	public class VersionChangeOnlySerializationBinder : SerializationBinder
	{

		/// <summary>
        /// Constructor -- take no action.
		/// </summary>
		public VersionChangeOnlySerializationBinder()
		{
		}


        /// <summary>
        /// BindToType -- find a type compatible with the given one to use for deserialization.
        /// </summary>
        /// <param name="assemblyName">full name of assembly</param>
        /// <param name="typeName">full name of type</param>
        /// <returns>Type that is compatible on this machine</returns>
        public override Type BindToType(string assemblyName, string typeName)
		{
			Type result = null;

			// The exact recorded name is tried first. Type.GetType returns null rather than
			// throwing when nothing matches.
			result = Type.GetType(string.Format("{0}, {1}",typeName,assemblyName));
			if (result == null)
			{
				// Remaps to a loaded assembly with the same simple name and company attribute,
				// whatever its version.
				string curAssemblyName = SerializationBinderHelper.GetCurrentAssemblyName(assemblyName);
				if (curAssemblyName != null)
				{
					result = Type.GetType(string.Format("{0}, {1}",typeName,curAssemblyName));
				}
			}

			// This is null when neither lookup finds the type.
			return result;
		}

	}
}
