using System.IO ;
using System.Runtime.Serialization ;
using System.Xml.Serialization ;

using AldeVex.Util ;

namespace AldeVex.IO 
{
	/// <summary>
	/// This is a static class for managing writing an encrypted object to a file and reading it back.
	/// 
	/// The example below shows how to write an encrypted file, then read it back using the default
	/// encryptor.  
	/// 
	/// <code>
	/// EncryptedFile.Write( "d:\\junkfiles\\foo.enc" , mBq, new BinaryFormatter() ) ;
	/// BinaryQuaternions bq = (BinaryQuaternions) EncryptedFile.Read( "d:\\junkfiles\\foo.enc" ) ;
	/// </code>
	/// 
	/// If you want to encrypt with a password instead of the encryptKey provided by the default encryptor, 
	/// then use the overloaded Write( string filename, object o, IFormatter formatter, string encryptKey) method.
	/// 
	/// <code>
	/// EncryptedFile.Write( "d:\\junkfiles\\foo.enc" , mBq, new BinaryFormatter(), "mySecretCode" ) ;
	/// </code>
	/// 
	/// </summary>
	public class EncryptedFile
	{		
		/// <summary>
		/// Write an encrypted serialized object to a file with the Default Symmetric Encryptor
		/// as specified in the Config section 'default' scheme.  
		/// 
		/// This is the simplest use of the EncryptedFile IO facility:
		/// 
		/// <code>
		/// EncryptedFile.Write( "d:\\junkfiles\\foo.enc" , mBq, new BinaryFormatter() ) ;
		/// BinaryQuaternions bq = (BinaryQuaternions) EncryptedFile.Read( "d:\\junkfiles\\foo.enc" ) ;
		/// </code>
		/// 
		/// </summary>
		/// <param name="filename">Name of the file to create.</param>
		/// <param name="o">The object to encrypt</param>
		/// <param name="formatter">The serializer to use</param>
		public static void Write( string filename, object o, IFormatter formatter )
		{
			// The file holds the XML form of EncryptedData, and the formatter's type name travels
			// inside it. So Read needs no formatter argument.
			EncryptedData encData = EncryptedData.Encrypt( o, formatter ) ;		
			WriteEncryptedData( filename, encData ) ;
		}

		/// <summary>
		/// Write an encrypted serialized object to a file with the Default Symmetric Encryptor
		/// as specified in the Config section 'default' scheme, but uses a password to encrypt the key.
		/// You can share the encrypted file with known recipients, and then send them the password out of band.  
		/// 
		/// <code>
		/// EncryptedFile.Write( "d:\\junkfiles\\foo.enc" , mBq, new BinaryFormatter(), "mySecretCode" ) ;
		/// </code>
		/// 
		/// </summary>
		/// <param name="filename">Name of the file to create.</param>
		/// <param name="o">The object to encrypt</param>
		/// <param name="formatter">The serializer to use</param>
		/// <param name="encryptKey">Password to prepend to the key before encrypting it.</param>
		public static void Write( string filename, object o, IFormatter formatter,
			string encryptKey )
		{
			EncryptedData encData = EncryptedData.Encrypt( o, formatter, encryptKey ) ;		
			WriteEncryptedData( filename, encData ) ;
		}

		/// <summary>
		/// FileMode.Create truncates an existing file. If serialization throws partway, a partial
		/// file is left behind, and finally still closes the stream.
		/// </summary>
		private static void WriteEncryptedData( string filename, EncryptedData data )
		{
			FileStream fs = new FileStream( filename, FileMode.Create ) ;
			try
			{
				XmlSerializer xs = new XmlSerializer( typeof(EncryptedData) ) ;
				xs.Serialize( fs, data ) ;
			}
			finally
			{
				fs.Close() ;
			}			
		}

		/// <summary>
		/// Read an encrypted serialized object from a file expecting decryption with the Default Symmetric Encryptor
		/// as specified in the Config section 'default' scheme.  
		/// 
		/// This is the simplest use of the EncryptedFile IO facility:
		/// 
		/// <code>
		/// EncryptedFile.Write( "d:\\junkfiles\\foo.enc" , mBq, new BinaryFormatter() ) ;
		/// BinaryQuaternions bq = (BinaryQuaternions) EncryptedFile.Read( "d:\\junkfiles\\foo.enc" ) ;
		/// </code>
		/// 
		/// </summary>
		/// <param name="filename">Name of the file to read.</param>
		/// <returns>The object contained in the file.</returns>
		public static object Read( string filename )
		{	
			object o = null ;	
			// FileMode.Open throws FileNotFoundException when the file is absent. The stream stays
			// open through Decrypt and is closed even when decryption throws.
			FileStream readStream = new FileStream(filename, FileMode.Open);
			try
			{
				XmlSerializer xs = new XmlSerializer( typeof(EncryptedData) ) ;
				EncryptedData encryptedData = (EncryptedData) xs.Deserialize( readStream ) ;		
				// Decryption uses the scheme recorded in the file and takes no password.
				o = encryptedData.Decrypt() ;
			}
			finally
			{
				readStream.Close();
			}
			return o ;
		}

		/// <summary>
		/// Read an encrypted serialized object from a file expecting decryption with the Default Symmetric Encryptor
		/// as specified in the Config section 'default' scheme, resolving the deserialized types with the given
		/// binder and surrogate selector.
		/// </summary>
		/// <param name="filename">Name of the file to read.</param>
		/// <param name="binder">An existing SerializationBinder that will resolve the deserialized types.</param>
		/// <param name="selector">A SurrogateSelector to use on the deserialization.</param>
		/// <returns>The object contained in the file.</returns>
		public static object Read( string filename, System.Runtime.Serialization.SerializationBinder binder, System.Runtime.Serialization.ISurrogateSelector selector )
		{	
			object o = null ;	
			// using closes the file on every exit, including a failed XML read or decryption.
			using(FileStream readStream = new FileStream(filename, FileMode.Open)){
				XmlSerializer xs = new XmlSerializer( typeof(EncryptedData) ) ;
				EncryptedData encryptedData = (EncryptedData) xs.Deserialize( readStream ) ;	
				// The binder decides the path. A selector passed with a null binder is ignored,
				// because the plain Decrypt is used then.
				if(binder != null) {
					o = encryptedData.Decrypt( binder, selector) ;
				} else {
					o = encryptedData.Decrypt() ;
				}
			}
			return o ;
		}
	}

}
