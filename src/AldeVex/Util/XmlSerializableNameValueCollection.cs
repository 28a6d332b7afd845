using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace AldeVex.Util
{
	/// <summary>
	/// Name-value collection that can be written to and read from xml.
	/// </summary>
	public class XmlSerializableNameValueCollection : NameValueCollection, IXmlSerializable
	{
		#region constructors

		public XmlSerializableNameValueCollection()
		{
		}

		public XmlSerializableNameValueCollection(int capacity) : base(capacity) 
		{
		}

		public XmlSerializableNameValueCollection(NameValueCollection col) : base(col) 
		{
		}

		public XmlSerializableNameValueCollection(IHashCodeProvider hashProvider, IComparer comparer) : base(hashProvider, comparer) 
		{
		}

		public XmlSerializableNameValueCollection(int capacity, NameValueCollection col) : base(capacity, col) 
		{
		}
		#endregion

		private const string EntryName = "Entry";
		private const string NameAttributeName = "Name";

		#region IXmlSerializable Members
		#region Write
		/// <summary>
		/// writes this object as xml
		/// </summary>
		/// <param name="writer"></param>
		public void WriteXml(XmlWriter writer)
		{
			// Each key is written once as one Entry element holding all of its values as a string
			// array.
			foreach(string key in this.Keys)
			{
				// A key added only with null has no values here, and the serializer then writes a
				// nil array. ReadXml turns that back into a key with no values.
				string[] values = this.GetValues(key);

				writer.WriteStartElement(EntryName);
				
				writer.WriteAttributeString(NameAttributeName, key);
				// pull out data
				XmlSerializer xserializer = new XmlSerializer(typeof(string[]));
				
				// Only the content is written. The wrapping element is written by whoever
				// serializes this object, and ReadXml consumes it.
				xserializer.Serialize(writer, values);

				writer.WriteEndElement();
			}
		}
		#endregion

		#region Read
        public void ReadXml(XmlReader reader)
        {
            // A self-closing wrapper has no end tag, so step past it and stop. The loop below
            // would otherwise read into the caller's next node.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            
            while(reader.Read())
			{
				// find  entries
				if (reader.Name == EntryName && reader.NodeType == XmlNodeType.Element)
				{
					#region Get attributes
					// pull out name
					string name = reader.GetAttribute(NameAttributeName);

					#endregion
					
					#region Read data in
					// get ready to deserialize this array
					XmlSerializer xserializer = new XmlSerializer(typeof(string[]));

					// move next to data -- must be necessary to properly get past Entry data
					// and to the element proper
					reader.ReadStartElement();

					string[] data = (string[]) xserializer.Deserialize(reader);

					// add all these; a key written with no values (nil) comes back with none
					foreach(string val in data ?? new string[] { null })
					{
						// Add appends, so repeated Entry names merge into one key holding all of
						// their values.
						base.Add(name, val);
					}
					#endregion
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					// The first end tag not consumed by an entry is the wrapper's. Step past it so
					// the caller continues at the next node.
					reader.Read();
					return;
				}
			}
        }
		#endregion

		#region GetSchema
		/// <summary>
		/// Null is the usual return here for IXmlSerializable types.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}
		#endregion
		#endregion
	}
}
