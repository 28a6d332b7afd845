using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Drawing;

namespace Util
{
	/// <summary>
	/// Dictionary wrapper that can be written to and read from xml.
	/// </summary>
	public class XmlSerializableDictionary: IXmlSerializable
	{
		protected IDictionary mDictionary;
		protected XmlSchema mSchema = new XmlSchema();

		/// <summary>
		/// ReadXml and WriteXml both rely on these names, so they must stay in step.
		/// </summary>
		private string SchemaName = "Dictionary";
		private string EntryName = "Entry";
		private string NameAttributeName = "Name";
		private string KeyTypeAttributeName = "KeyType";
		private string DataTypeAttributeName = "DataType";

		public XmlSerializableDictionary()
		{
			// GetSchema returns this schema, which has only its Id set.
			mSchema.Id = this.SchemaName;
		}

        public XmlSerializableDictionary(IDictionary dictionary)
            : this()
        {
			mDictionary = dictionary;
		}

		public IDictionary DictionaryContents
		{
			get
			{
				return mDictionary;
			}
		}

		/// <summary>
		/// Color and TimeSpan are swapped for wrapper types so XmlSerializer can round-trip them.
		/// When overriding, handle any added type in RecoverFromSerializable as well.
		/// </summary>
		public virtual object TranslateToSerializable(object data)
		{
			if (data is Color)
			{
				return new XmlSerializableColor((Color)data);
			}
			else if (data is TimeSpan)
			{
				return new XmlSerializableTimeSpan((TimeSpan) data);
			}
            
			// simply return the data as-is
			return data;
		}

		public virtual object RecoverFromSerializable(object data)
		{
			if (data is XmlSerializableColor)
			{
				return ((XmlSerializableColor)data).ToColor();
			}
            else if (data is XmlSerializableTimeSpan)
            {
                return ((XmlSerializableTimeSpan)data).ToTimeSpan();
            }
			// simply return the data as-is
			return data;
		}

		#region IXmlSerializable Members

		/// <summary>
		/// reads xml into this XmlSerializableDictionary
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(XmlReader reader)
		{
			// Entries read are merged into any existing dictionary, and a repeated key overwrites
			// the earlier value.
			if (mDictionary == null)
			{
				mDictionary = new Hashtable();
			}
			
			while(reader.Read())
			{
				// find  entries
				if (reader.Name == this.EntryName && reader.NodeType == XmlNodeType.Element)
				{
					#region Get attributes
					// pull out name, key type and data types
					string name = reader.GetAttribute(this.NameAttributeName);
					string dataTypeString = reader.GetAttribute(this.DataTypeAttributeName);
					string keyTypeString = reader.GetAttribute(this.KeyTypeAttributeName);

					// With throwOnError true, an unknown type name throws instead of yielding
					// null.
					Type keyType = Type.GetType(keyTypeString, true);
					object keyObject;

					// try an enum
					try {
						// Enum.Parse throws for non-enum key types, and the catch then converts
						// instead. For example, KeyType Int32 with Name "5" becomes 5.
						keyObject = Enum.Parse(keyType, name);
					}
					catch { // otherwise, try a straight conversion
						keyObject = Convert.ChangeType(name, keyType);
					}
					#endregion
					
					#region Read data in
					Type dataType = Type.GetType(dataTypeString, true);
					XmlSerializer xserializer = new XmlSerializer(dataType);
					
					// move next to data -- must be necessary to properly get past Entry data
					// and to the element proper
					reader.ReadStartElement();
					// Deserialize consumes the whole data element.
					object data = xserializer.Deserialize(reader);
					#endregion

					// fix it up if it is serialized
					mDictionary[keyObject] = RecoverFromSerializable(data);
				}
				else if (reader.Name == this.SchemaName)
				{
					// Two reads are needed: one passes the Dictionary element, and the other
					// passes the wrapping element the caller's serializer wrote.
					if (reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement)
					{
						// skip this
						reader.Read();
						reader.Read();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Writes this XmlSerializableDictionary as xml text
		/// </summary>
		/// <param name="writer"></param>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(this.SchemaName);
			
			// mDictionary must be set, since the default constructor leaves it null. Every value
			// must also be non-null, because GetType is called on it.
			foreach(object key in mDictionary.Keys)
			{
				// create an entry element
				writer.WriteStartElement(this.EntryName);
				// Keys must parse back from ToString through Enum.Parse or Convert.ChangeType, or
				// reading fails.
				writer.WriteAttributeString(this.NameAttributeName, key.ToString());
				
				// pull out data
				object data = TranslateToSerializable(mDictionary[key]);
				
				// add attributes
				writer.WriteAttributeString(this.DataTypeAttributeName, data.GetType().AssemblyQualifiedName);
				// Names are assembly-qualified so that Type.GetType can resolve types from other
				// assemblies on read.
				writer.WriteAttributeString(this.KeyTypeAttributeName, key.GetType().AssemblyQualifiedName);

				// take care of data itself
				XmlSerializer xserializer = new XmlSerializer(data.GetType());
				xserializer.Serialize(writer, data);

				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		#endregion

		#region IXmlSerializable Members


		public XmlSchema GetSchema()
		{			
			return mSchema;
		}

		#endregion

		public override string ToString()
		{
			if (mDictionary == null)
			{
				return "null";
			}
			string toString = "XmlSerializableDictionary\n{\n";
			foreach(object key in mDictionary.Keys)
			{
				// Each value's ToString is called, so values must be non-null here.
				toString += string.Format("\t{0}={1}\n", key.ToString(), mDictionary[key].ToString());
			}
			toString += "}\n";
			return toString;
		}
	}
}
