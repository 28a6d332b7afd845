using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace AldeVex.Util
{
	/// <summary>
	/// Easy description generation mechanism
	/// </summary>
	public class Description
	{
        /// <summary>
        /// Describe an object in terms of its field names and field values
        /// </summary>
        /// <param name="obj">The object to interrogate</param>
        /// <returns>Returns a string representing the object as keys and key values</returns>
        public static string DescribeFields( object obj )
        {
            // Covers public fields only, static ones included. Properties are not listed, and
            // fields whose read throws are left out.
            return JoinEntries( GetFieldValues( obj, true ), " " );
        }

        /// <summary>
        /// Get a String value from an object, never throws exception
        /// </summary>
        /// <param name="obj">The target object</param>
        /// <returns>The object's string description, or if unavailable a constructed marker of the object's name</returns>
        public static string SafeToString( object obj )
        {
            if( obj == null )
                return "<null>";

            try
            {
                return obj.ToString();
            }
            catch
            {
                // If the object's own ToString throws, the result is the type name in angle
                // brackets.
                return "<" + obj.GetType().Name + ">";
            }
        }

        /// <summary>
        /// Get a hashtable of field values
        /// </summary>
        /// <param name="obj">The object to interrogate</param>
        /// <param name="omitUnavailable">True to omit unavailable fields</param>
        /// <returns>Returns an IDictionary of fields as keys and field values as values</returns>
        public static IDictionary GetFieldValues( object obj, bool omitUnavailable )
        {
            IDictionary result = new Hashtable();
            if( obj == null )
                return result;

            Type type = obj.GetType();
            FieldInfo[] fields = type.GetFields();

            foreach( FieldInfo fi in fields )
            {
                try
                {
                    // The raw value is stored; it is turned into a string only in JoinEntries.
                    result[ fi.Name ] = fi.GetValue( obj );
                }
                catch
                {
                    if( !omitUnavailable )
                    {
                        result[ fi.Name ] = "<unavailable>";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Joins the dictionary's keys and values into an easy to read string
        /// </summary>
        /// <param name="dict">An IDictionary</param>
        /// <param name="fieldDelim">A String representing the delimiter.  
        /// Note that the strings '=' &amp; '{', '}' have special meaning</param>
        /// <returns>A formatted string</returns>
        public static string JoinEntries( IDictionary dict, string fieldDelim )
        {
            StringBuilder result = new StringBuilder( "{" );
            // Order follows the dictionary, not field declaration order. The delimiter follows
            // every entry, including the last, for example "{a=1 b=2 }". An empty dictionary gives
            // "{}".
            foreach( string key in dict.Keys )
            {
                result.Append( key + "=" + SafeToString( dict[key] ) );
                result.Append( fieldDelim );
            }

            return result.ToString() + "}";
        }
	}
}
