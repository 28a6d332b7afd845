using System;
using System.Reflection;

namespace AldeVex.Util
{
	/// <summary>
	/// ComJavaObjectProxy provides a IDispatch "proxy" for 
	/// representing a Java-based object through COM.  "Java-COM"
	/// behaves much differently than standard COM, and thus
	/// the supporting extensions in this class.
	/// 
	/// Since Java ignores Automation parameters in COM methods,
	/// difficult data types must be "wrapped" in a Structure,
	/// and the value set on the structure (with all detemrined 
	/// types in a structure, e.g. a String, int, etc.).
	/// 
	/// Furthermore, this object adheres to the java-bean convention
	/// of implementing "get" and "set" methods around class 
	/// properties (e.g. "public void setName( Object o)" and 
	/// "public Object getName()")
	/// 
	/// Subclasses are responsible for supporting methods-specific 
	/// conventions, and providing methods as "best practice".
	/// </summary>
	public abstract class ComJavaObjectProxy
	{
		/// <summary>
		/// The type is resolved from the ProgID and the instance is created once per proxy. All
		/// later calls go to that single instance.
		/// </summary>
		private Type comType;
		private Object comInstance;

		public ComJavaObjectProxy( string progId )
		{
			// GetTypeFromProgID returns null rather than throwing when the ProgID is not
			// registered.
			comType = Type.GetTypeFromProgID( progId );
			if (comType == null)
			{
				throw new ApplicationException( string.Format("COM component {0} not registered",
					progId) );
			}

			// Creating the COM object can still throw if the component is registered but fails to
			// start.
			comInstance = Activator.CreateInstance( comType );
		}

		// No args convenience structure
		private static readonly object[] NoArgs = new object[] {};

		/// <summary>
		/// Returns the string representation provided by the Java object.
		/// </summary>
		/// <returns>String representing the object.</returns>
		public override String ToString()
		{
			return (String)InvokeMethod( "toString", NoArgs );
		}

		/// <summary>
		/// InvokeMethod provides a general-purpose interface for 
		/// any method exposed by the Com/Java object.
		/// </summary>
		/// <param name="method">name of the method to invoke</param>
		/// <param name="args">method arguments (Java ignores arguments, so use Structures (or Variants for basic types)</param>
		/// <returns>Object result of invoked method.</returns>
		protected Object InvokeMethod( string method, params object[] args )
		{
			// This is a late-bound call by name. An unknown method or a failure on the COM side
			// surfaces as an exception from InvokeMember.
			return comType.InvokeMember( method, BindingFlags.InvokeMethod, null, comInstance, args );
		}

		/// <summary>
		/// Overidden InvokeMethod with no args for convenience.
		/// </summary>
		/// <param name="method"></param>
		/// <returns></returns>
		protected Object InvokeMethod( string method )
		{
			return InvokeMethod( method, NoArgs );
		}

		/// <summary>
		/// SetBeanProperty is a "java-bean" convention-style method around calling the corresponding
		/// "set" method for a bean property on the com/java object.
		/// 
		/// Beans must have a "set"-mehtod of the form "public void setX(args)", which can
		/// be invoked in this method with a "set" prepended to the property name (case-sensitive).
		/// </summary>
		/// <param name="property">property name to treat as a bean</param>
		/// <param name="value">named argument for the method</param>
		protected void SetBeanProperty( string property, object value)
		{
			string methodName = "set" + property;
			// Through params, a single value becomes a one-element argument array. If value is
			// itself an object[], it is passed as the whole argument list.
			InvokeMethod( methodName, value );
		}

		/// <summary>
		/// GetBeanProperty is a "java-bean" convention-style method around calling the corresponding
		/// "get" method for a bean property on the com/java object.
		/// 
		/// Beans must have a "get"-mehtod of the form "public Object get X()", which can
		/// be invoked in this method with a "get" prepended to the property name (case-sensitive).
		/// </summary>
		/// <param name="property">named bean property</param>
		/// <returns>Object of type specified by the bean</returns>
		protected Object GetBeanProperty( string property )
		{
			// For example, the property "Name" calls "getName". The name is case-sensitive and no
			// arguments are passed.
			string methodName = "get" + property;
			return InvokeMethod( methodName, NoArgs );
		}
	}
}
