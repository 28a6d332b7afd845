/*
 * Copies an object by serializing it to XML with a serializer for its runtime type and
 * deserializing a new instance, so only the state XmlSerializer writes carries over.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace Util
{
	public class CloneUtility
	{
		public static object CloneWithXmlSerialization(Object obj)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
			StringWriter swData = new StringWriter();
			xmlSerializer.Serialize(swData, obj);
			StringReader srData = new StringReader(swData.ToString());
			swData.Close();
			return xmlSerializer.Deserialize(srData);
		}
	}
}
