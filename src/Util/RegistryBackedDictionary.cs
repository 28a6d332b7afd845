using System;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Win32;

namespace Util
{
	/// <summary>
	/// A RegistryBackedDictionary implements the
	/// <see cref="IDictionary" /> interface by
	/// storing a dictionary in the registry under
	/// HKLM\&lt;registryKey&gt;.
	/// </summary>
	public class RegistryBackedDictionary : System.Collections.IDictionary
	{
		/// <summary>
		/// Creates and adds defaults to registry dictionary for
		/// machine name.
		/// </summary>
		public RegistryBackedDictionary( string machineName,
		                                 string registryKey, IDictionary defaults )
		{
			mDictKeyName = registryKey;
			// An empty machine name opens the local machine's HKEY_LOCAL_MACHINE.
			mLocalKey = RegistryKey.OpenRemoteBaseKey( RegistryHive.LocalMachine, machineName );
			mDictKey = mLocalKey.CreateSubKey( mDictKeyName );
			if ( mDictKey != null )
			{
				// Existing values are left alone; only keys that are missing receive their default
				// values.
				PopulateDefaults( defaults );
			}
			else
			{
				throw new ApplicationException( String.Format( "Unable to create or open registry key {0}", registryKey ) );
			}
		}
		/// <summary>
		/// Creates a dictionary in the registry for machine name.
		/// </summary>
		public RegistryBackedDictionary( string machineName,
		                                 string registryKey )
			: this( machineName, registryKey, mEmptyDict )
		{ }
		/// <summary>
		/// Creates a registry backed dictionary for a local machine.
		/// </summary>
		public RegistryBackedDictionary( string registryKey, IDictionary defaults )
			: this( String.Empty, registryKey, defaults )
		{ }
		/// <summary>
		/// Creates a registry backed dictionary for a local machine.
		/// </summary>
		public RegistryBackedDictionary( string registryKey )
			: this( String.Empty, registryKey, mEmptyDict )
		{ }

		/// <summary>
		/// Deletes the dictionary and all its entries from
		/// HKLM\&lt;RegistryKey&gt;.
		/// </summary>
		public void DeleteKey()
		{
			// The same lock object guards every member, and Monitor locks are reentrant, so
			// members can call each other while holding it.
			lock ( SyncRoot )
			{
				mLocalKey.DeleteSubKey( mDictKeyName, false );
			}
		}

		public bool IsFixedSize
		{
			get { return false; }
		}
		public bool IsReadOnly
		{
			get { return false; }
		}
		public bool IsSynchronized
		{
			get { return true; }
		}
		public object SyncRoot
		{
			get { return mSyncRoot; }
		}
		public int Count
		{
			get
			{
				int count;
				lock ( SyncRoot )
				{
					// The entry count is the number of named values directly under the key;
					// subkeys are not counted.
					count = mDictKey.ValueCount;
				}
				return count;
			}
		}
		/// <summary>
		/// Returns all key names in the dictionary.
		/// </summary>
		public ICollection Keys
		{
			get
			{
				string[] keys;
				ArrayList keyList;
				lock ( SyncRoot )
				{
					// This returns a copy of the names, so callers cannot change the registry
					// through the returned collection.
					keys = mDictKey.GetValueNames();
					keyList = new ArrayList( keys.Length );
					foreach ( string key in keys )
					{
						keyList.Add( key );
					}
				}
				return keyList;
			}
		}
		public ICollection Values
		{
			get
			{
				lock ( SyncRoot )
				{
					ArrayList values = new ArrayList( Keys.Count );
					foreach ( string key in Keys )
					{
						// Values come back in the same order as the names returned by Keys.
						values.Add( mDictKey.GetValue( key ) );
					}
					return values;
				}
			}
		}
		public bool Contains( object key )
		{
			ValidateKey( key );
			lock ( SyncRoot )
			{
				return mDictKey.GetValue( key.ToString() ) != null;
			}
		}
		public void Clear()
		{
			lock ( SyncRoot )
			{
				// Keys returns a copy, so deleting values while iterating over it is allowed.
				foreach ( string key in Keys )
				{
					mDictKey.DeleteValue( key, false );
				}
			}
		}
		public void Remove( object key )
		{
			ValidateKey( key );
			lock ( SyncRoot )
			{
				// Deleting a missing key is silently ignored because throwOnMissingValue is false.
				mDictKey.DeleteValue( key.ToString() , false );
			}
		}
		/// <summary>
		/// Adds a value; raises <see cref="ArgumentException" /> if
		/// the key already exists.
		/// </summary>
		public void Add( object key, object val )
		{
			ValidateKey( key );
			lock ( SyncRoot )
			{
				// The existence check and the write both happen under one lock, so concurrent Adds
				// of the same key cannot both succeed.
				if ( mDictKey.GetValue( key.ToString() ) == null )
				{
					this[key] = val;
				}
				else
				{
					throw new ArgumentException( "Already exists", "key" );
				}
			}
		}
		/// <summary>
		/// Gets or sets value in dictionary by its key.
		/// </summary>
		public object this[object key]
		{
			get
			{
				ValidateKey( key );
				object result;
				lock ( SyncRoot )
				{
					// Returns null for a key that is not present, rather than throwing.
					result = mDictKey.GetValue( key.ToString() );
				}
				return result;
			}
			set
			{
				ValidateKey( key );
				lock ( SyncRoot )
				{
					// Both key and value are stored as strings, so reading a value back always
					// yields its ToString text rather than the original type.
					mDictKey.SetValue( key.ToString(), Convert.ToString( value ) );
				}
			}
		}
		/// <summary>
		/// Gets dictionary enumerator of current state of dictionary.
		/// Note: modifications to enumerator will not change, or
		/// raise exceptions in, the registry dictionary.
		/// </summary>
		public IDictionaryEnumerator GetEnumerator()
		{
			IDictionaryEnumerator result;
			lock ( SyncRoot )
			{
				// The snapshot is taken under the lock so the enumerator reflects a single
				// consistent state.
				Hashtable clone = new Hashtable();
				foreach ( string key in Keys )
				{
					clone.Add( key, this[key] );
				}
				result = clone.GetEnumerator();
			}
			return result;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ( ( IDictionary )this ).GetEnumerator();
		}
		public void CopyTo( Array array, int index )
		{
			lock ( SyncRoot )
			{
				new Hashtable( this ).CopyTo( array, index );
			}
		}
		private void ValidateKey( object key )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}
		}
		private void PopulateDefaults( IDictionary defaults )
		{
			foreach( object key in defaults.Keys )
			{
				if ( !Contains( key ) )
				{
					Add( key, defaults[key] );
				}
			}
		}

		private static readonly IDictionary mEmptyDict = new ListDictionary();
		private RegistryKey mLocalKey;
		private RegistryKey mDictKey;
		private string mDictKeyName;
		private object mSyncRoot = new object();
	}
}
