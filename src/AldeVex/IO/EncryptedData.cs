using System;
using System.IO ;
using System.Runtime.Serialization ;
using System.Security.Cryptography; 
using System.Xml.Serialization ;

using AldeVex.Util ;
using AldeVex.Util.Cryptography ;

namespace AldeVex.IO 
{
	/// <summary>
	/// This class contains the data for an encrypted serialized file.  
	/// This has three pieces: 
	/// <li> the encrypted data (as a byte array)
	/// <li> the string name of the data type that was encrypted
	/// <li> the string name of the formatter that was used to serialize the data (for later deserialization).
	/// </summary>
	public class EncryptedData 
	{						
		// members
		private byte[] mData ;
		/// <summary>
		/// EncryptedFile writes this class with XmlSerializer. That needs the public parameterless
		/// constructor and the public read-write properties below, and it stores the byte array as
		/// base64.
		/// </summary>
		private string mDataTypeString ;							
		private string mDataSerializerTypeString ;
		/// <summary>
		/// Decrypt passes this scheme name to CryptoFactory to pick the decryptor. Both Encrypt
		/// overloads fill it from the current config.
		/// </summary>
		private string mCryptoSchemeTypeString ;

		// constructors
		public EncryptedData()
		{
		}

		public EncryptedData( byte[] data, string dataTypeString, 
			string dataSerializerTypeString, string cryptoSchemeTypeString )
		{
			Data = data ;
			DataTypeString = dataTypeString ;
			DataSerializerTypeString = dataSerializerTypeString ;
			CryptoSchemeTypeString = cryptoSchemeTypeString ;
		}

		// public encryption/decryption methods
		/// <summary>
		/// Encrypt a serializable object using the default encryptor (from Config section, 'default' scheme).
		/// The object is serialized using the given formatter, and flushed to a memory stream.  
		/// The encrypted bytes are then wrapped with the EncryptedData class.
		/// Use this method if you only need the file to be secure from unwarranted users viewing, but
		/// also want to be able to send individual serialized objects over a network.
		/// To secure the data with a password use the overloaded Encrypt() with the encryptKey string. Then send the password
		/// out of band to the recipient so they can decrypt it.
		/// </summary>
		/// <param name="o">Object/>reference to the object to encrypt and serialize</param>
		/// <param name="formatter">IFormatter</param>
		/// <returns>EncryptedData obejct.  Contains the byte representation of the encrypted data,
		/// the runtime type name of the plain text data object, and the runtime type name of the serializer.
		/// Can use Decrypt() to decrypt without passing additional arguments.
		/// </returns>
		public static EncryptedData Encrypt( object o, IFormatter formatter )
		{
			// o must not be null, because its runtime type name is recorded after encryption.
			ICryptoTransform encryptor = CryptoFactory.FactoryDefaultEncryptor() ;
			Byte[] data = Encrypt( o, formatter, encryptor ) ;
			// Assembly-qualified names let Decrypt recreate the formatter from the stored string
			// alone, with no caller input.
			return new EncryptedData( data, o.GetType().AssemblyQualifiedName, 
				formatter.GetType().AssemblyQualifiedName,
				CryptoFactory.Config.CryptoSchemeTypeString ) ;
		}

		/// <summary>
		/// Encrypt a serializable object using the default encryptor, but using a password to encrypt the internal key.  
		/// This allows you to secure the data with a password.  
		/// Share the password out of band with the person who is going to decrypt the object.
		/// The object is serialized using the given formatter, and flushed to a memory stream.  
		/// The encrypted bytes are then wrapped with the EncryptedData class.
		/// </summary>
		/// <param name="o">Object/>reference to the object to encrypt and serialize</param>
		/// <param name="formatter">IFormatter</param>
		/// <param name="encryptKey">Password to prepend to the key before encrypting it.</param>
		/// <returns>EncryptedData obejct.  Contains the byte representation of the encrypted data,
		/// the runtime type name of the plain text data object, and the runtime type name of the serializer.
		/// </returns>
		public static EncryptedData Encrypt( object o, IFormatter formatter, string encryptKey )
		{
			// The password only changes the encryptor, while the stored scheme string is the same
			// config value the other overload records.
			ICryptoTransform encryptor = CryptoFactory.FactoryDefaultEncryptorWithKey(encryptKey);
			Byte[] data = Encrypt( o, formatter, encryptor ) ;
			return new EncryptedData( data, o.GetType().AssemblyQualifiedName, 
				formatter.GetType().AssemblyQualifiedName,
				CryptoFactory.Config.CryptoSchemeTypeString ) ;
		}

		/// <summary>
		/// Serialized bytes pass through the transform as they are written, so only ciphertext
		/// reaches ms.
		/// </summary>
		private static Byte[] Encrypt( object o, IFormatter formatter, ICryptoTransform transform )
		{
			MemoryStream ms = new MemoryStream() ;  
			CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write ) ;
			try
			{
				formatter.Serialize( cs, o ) ;
				// Writes the final padded block so ms holds the complete ciphertext before
				// ToArray.
				cs.FlushFinalBlock() ;
			}
			finally
			{
				// Closing cs also closes ms, and ToArray still returns the contents of a closed
				// MemoryStream.
				cs.Close();
			}
			return ms.ToArray() ;	
		}

		/// <summary>
		/// Decrypts an already encrypted serializable object that was encrypted with the Default SymmetricAlgorithm
		/// as defined in the Config section 'default' scheme.  Use this method if you didn't specify a password for encryption.
		/// </summary>
		/// <returns>The deserialized original object</returns>
		public object Decrypt()
		{
			// Both the decryptor and the formatter come only from the stored strings, so all three
			// must be set, whether by the constructor or by XML deserialization.
			ICryptoTransform decryptor = CryptoFactory.FactoryDecryptor(mCryptoSchemeTypeString); 
			IFormatter formatter = (IFormatter) ReflectionUtil.NewInstance( mDataSerializerTypeString ) ;
			return Decrypt( mData, formatter, decryptor ) ;			
		}

		/// <summary>
		/// Decrypts an already encrypted serializable object that was encrypted with the Default SymmetricAlgorithm
		/// as defined in the Config section 'default' scheme.  Use this method if you didn't specify a password for encryption.
		/// </summary>
		/// <param name="binder">An existing SerializationBinder that will resolve the deserialized types.</param>
		/// <param name="selector">A SurrogateSelector to use on the deserialization.</param>
		/// <returns>The deserialized original object</returns>
		public object Decrypt( SerializationBinder binder, ISurrogateSelector selector )
		{
			ICryptoTransform decryptor = CryptoFactory.FactoryDecryptor(mCryptoSchemeTypeString); 
			IFormatter formatter = (IFormatter) ReflectionUtil.NewInstance( mDataSerializerTypeString ) ;
			// A null argument leaves the formatter's own default in place.
			if ( binder != null ) { formatter.Binder = binder; }
			if ( selector != null ) { formatter.SurrogateSelector = selector; }
			return Decrypt( mData, formatter, decryptor ) ;			
		}

		/// <summary>
		/// Deserialize reads through the transform. A key or scheme that doesn't match usually
		/// fails here with a CryptographicException on padding, or with a SerializationException on
		/// garbled bytes.
		/// </summary>
		private static object Decrypt( byte[] data, IFormatter formatter, ICryptoTransform transform )
		{
            object o = null;
            
            using( MemoryStream inStream = new MemoryStream( data ) )
			{
				// Disposing cs also disposes inStream, so the outer using only matters if this
				// constructor throws.
				using( CryptoStream cs = new CryptoStream( inStream, transform, CryptoStreamMode.Read ) )
				{
					o = formatter.Deserialize( cs ) ;					
				}
			}
            return o;
		}

		// accessors
		public byte[] Data
		{
			get { return mData ; }
			set { mData = value ; }
		}

		public string DataTypeString
		{
			get { return mDataTypeString ; }
			set { mDataTypeString = value ; }
		}

		public string DataSerializerTypeString
		{
			get { return mDataSerializerTypeString ; }
			set { mDataSerializerTypeString = value ; }
		}

		public string CryptoSchemeTypeString
		{
			get { return mCryptoSchemeTypeString ; }
			set { mCryptoSchemeTypeString = value ; }
		}	
	}
}
