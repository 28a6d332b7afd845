/*
 * Wraps a Hashtable in a synchronized view and exposes it as a non-generic dictionary that accepts
 * only string keys. Every operation goes through the synchronized wrapper. Each IDictionary entry
 * point that takes an object key, except Contains, checks the key's runtime type before passing it
 * on. XML serialization is handed to an XmlSerializableDictionary built around this instance on
 * each call.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Util;


namespace AldeVex.Util
{
	/// <summary>
	/// Summary description for StringKeyDictionary.
	/// </summary>
	public class StringKeyDictionary : IDictionary, ICollection, IEnumerable, IXmlSerializable
	{
		#region Private Variables
		/// <summary>
		/// The underlying store; after construction it is reached only through m_SyncDictionary.
		/// </summary>
		Hashtable m_Dictionary = null;

		Hashtable m_SyncDictionary = null;
		#endregion Private Variables

		#region Constructors
		public StringKeyDictionary()
		{
			m_Dictionary = new Hashtable();
			// The synchronized wrapper serializes writes to the shared table. Enumerating Keys,
			// Values or GetEnumerator is not covered by it, so a caller that iterates while others
			// write should lock SyncRoot.
			m_SyncDictionary = Hashtable.Synchronized( m_Dictionary ); 
		}
		#endregion Constructors

		#region Indexers
		public object this[string key]
		{
			get
			{ 
				// A missing key yields null rather than throwing, as with any Hashtable.
				return m_SyncDictionary[key];
			}

			set
			{ 
				m_SyncDictionary[key] = value;
			}
		}
		#endregion Indexers

		#region Methods
		/// <summary>
		/// Remove the specified key from the dictionary
		/// </summary>
		/// <param name="key">the key to be removed</param>
		public void Remove( string key )
		{
			m_SyncDictionary.Remove( key );
		}
		#endregion Methods

		#region IDictionary Members

		public bool IsFixedSize
		{
			get { return m_SyncDictionary.IsFixedSize; }
		}

		public bool IsReadOnly
		{
			get { return m_SyncDictionary.IsReadOnly; }
		}

		object IDictionary.this[object key]
		{
			get
			{
				// The check compares exact types, so only string keys get through; any other key
				// type throws ApplicationException.
				if( key.GetType() != typeof( string ) )
				{
					throw new ApplicationException( "StringDictionary keys must be strings" );
				}
				return m_SyncDictionary[key];
			}
			set
			{
				if( key.GetType() != typeof( string ) )
				{
					throw new ApplicationException( "StringDictionary keys must be strings" );
				}
				m_SyncDictionary[key as string] = value;
			}
		}

		public ICollection Keys
		{
			get { return m_SyncDictionary.Keys; }
		}

		public ICollection Values
		{
			get { return m_SyncDictionary.Values; }
		}

		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add( object key, object value )
		{
			if( key.GetType() != typeof( string ) )
			{
				throw new ApplicationException( "StringDictionary keys must be strings" );
			}
			// Hashtable.Add throws ArgumentException if the key is already present, whereas the
			// indexer setter overwrites the existing value.
			m_SyncDictionary.Add( key as string, value );
		}

		public void Clear()
		{
			m_SyncDictionary.Clear();
		}

		/// <param name="key"></param>
		public bool Contains( object key )
		{
			// Unlike Add and the object indexer, Contains does no type check; a non-string key is
			// simply not found.
			return m_SyncDictionary.Contains( key );
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return m_SyncDictionary.GetEnumerator();
		}

		/// <param name="key"></param>
		void IDictionary.Remove( object key )
		{
			if( key.GetType() != typeof( string ) )
			{
				throw new ApplicationException( "StringDictionary keys must be strings" );
			}
			Remove( key as string );
		}
		#endregion

		#region ICollection Members


		public int Count
		{
			get { return m_SyncDictionary.Count; }
		}

		public bool IsSynchronized
		{
			get { return m_SyncDictionary.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return m_SyncDictionary.SyncRoot; }
		}

		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo( Array array, int index )
		{
			m_SyncDictionary.CopyTo( array, index );
		}
		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_SyncDictionary.GetEnumerator();
		}
		#endregion

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			// A fresh XmlSerializableDictionary wraps this instance on each call, so this class
			// keeps no serialization state between GetSchema, ReadXml and WriteXml.
			XmlSerializableDictionary serializableDictionary = new XmlSerializableDictionary( this );

			return serializableDictionary.GetSchema();
		}

		/// <param name="reader"></param>
		public void ReadXml( XmlReader reader )
		{
			XmlSerializableDictionary serializableDictionary = new XmlSerializableDictionary( this );

			serializableDictionary.ReadXml( reader );
		}

		/// <param name="writer"></param>
		public void WriteXml( XmlWriter writer )
		{
			XmlSerializableDictionary serializableDictionary = new XmlSerializableDictionary( this );	

			serializableDictionary.WriteXml( writer );
		}
		#endregion
	}
}
