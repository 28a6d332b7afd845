/*
 * Turns a configuration element into an object. It reads the element's type attribute and
 * deserializes the element as that type with XmlSerializer. A null element gives null, and a
 * missing type attribute throws.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace AldeVex.Configuration
{
	public class XmlSerializerSectionHandler : IConfigurationSectionHandler
	{
		public object Create (object parent, object configContext, XmlNode section)
		{
			return Create(section);
		}

		public static object Create(XmlNode section)
		{
			if(section == null)
				return null;
			XPathNavigator nav = section.CreateNavigator ();

			string typename = (string)nav.Evaluate ("string(@type)");
			if (typename.Length == 0)
				throw new Exception ("Could not find the type of " + section.Name + " in configuration");
			
			XmlNodeReader reader = new XmlNodeReader (section);
			try
			{
				// Throws if the type name cannot be resolved. The reader is closed either way.
				Type t = Type.GetType(typename,true);
				XmlSerializer ser = new XmlSerializer(t);
				return ser.Deserialize (reader);
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				reader.Close();
			}
		}
	}
}
