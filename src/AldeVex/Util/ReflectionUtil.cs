using System;

namespace AldeVex.Util
{
	/// <summary>
	/// Creates objects from the type strings that configuration files hold.
	/// </summary>
	public class ReflectionUtil
	{
		/// <summary>
		/// Creates an instance of the type named by an assembly qualified name through its
		/// parameterless constructor; throws when the type cannot be found.
		/// </summary>
		public static object NewInstance(string typeName)
		{
			return Activator.CreateInstance(Type.GetType(typeName, true));
		}
	}
}
