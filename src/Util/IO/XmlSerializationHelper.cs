using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using AldeVex.Configuration;

namespace Util.IO
{
    public class XmlSerializationHelper
    {
        /// <summary>
        /// The setting is read once at type load; "True" and "False" parse in any case.
        /// </summary>
        private static bool CacheXmlSerializers = bool.Parse(AppSettings.GetSetting("XmlSerializationHelper.CacheXmlSerializers", true.ToString()));
        
        /// <summary>
        /// Keyed by assembly-qualified name so same-named types from different assemblies get
        /// separate serializers. Access is locked on the list, so concurrent first use of a type
        /// makes one serializer.
        /// </summary>
        private static System.Collections.IDictionary xmlSerializers = new System.Collections.SortedList();

		protected static XmlSerializer GetSerializer(Type type)
		{
            if (CacheXmlSerializers)
            {
                lock (xmlSerializers.SyncRoot)
                {
                    XmlSerializer s = (XmlSerializer)xmlSerializers[type.AssemblyQualifiedName];
                    if (s == null)
                    {
                        // Each new XmlSerializer(Type) generates code, so reusing one instance per
                        // type avoids repeating that cost on every call.
                        s = new XmlSerializer(type);
                        xmlSerializers.Add(type.AssemblyQualifiedName, s);
                    }
                    return s;
                }
            }
            else
                return new XmlSerializer(type);
		}
		
        /// <summary>
        /// A null obj throws NullReferenceException on GetType.
        /// </summary>
        public static string SerializeObject(object obj)
		{
			//get object type..
			Type type = obj.GetType();
			//StringWriter to use w/ serializer..
			using (StringWriter sw = new StringWriter())
			{
                XmlSerializer serializer = GetSerializer(type);
				//write xml to StringWriter
				serializer.Serialize(sw, obj);
                return sw.ToString();
			}
		}

		public static Object DeserializeObject(string sourceXml, Type type)
		{
            XmlSerializer serializer = GetSerializer(type);
			using (StringReader sr = new StringReader(sourceXml))
			{
				return serializer.Deserialize(sr);
			}
		}
	}
}
