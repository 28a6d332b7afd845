using System;

namespace SystemInfrastructure
{
	/// <summary>
	/// DataEncryption Class
	/// <remarks>
	/// Encrypts and decrypts strings with a password, and scrambles
	/// system passwords that must be stored without an encryption password.
	/// </remarks>
	/// </summary>
	public class DataEncryption
	{

		public DataEncryption(string password)
		{
			mPassword = password;

		}


		/// <summary>
		/// Hashs a password using base64 and a simple system determined int.  This is useful when information
		/// must be saved on the sensor system, but the information is unable to be otherwise encrypted
		/// because of a lack of an encryption password.
		/// </summary>
		/// <param name="password"></param>
		/// <returns></returns>
		public static string HashSystemPassword(string password)
		{
			if (password == null)
				throw new ArgumentNullException("password");

			byte[] hashedBytes = new byte[password.Length];
			int count = 0;
			
			// Random with a fixed seed yields the same sequence on each run. UnHashSystemPassword
			// regenerates the identical sequence, and the XOR undoes itself.
			System.Random r = new Random (mHashInt);
			foreach(var c in password)
			{
				// Characters above 255 throw OverflowException, so only single-byte characters
				// round-trip.
				var b = Convert.ToByte(c);
				hashedBytes[count++] = Convert.ToByte(b ^ (byte)r.Next());
			}
			return Convert.ToBase64String(hashedBytes);
		}

		/// <summary>
		/// Returns original passwrod for sensor if original hashing procedure was used
		/// to scramble the password.
		/// </summary>
		/// <param name="HashedPasswordString"></param>
		/// <returns></returns>
		public static string UnHashSystemPassword(string HashedPasswordString)
		{
			byte[] HashedPassword = System.Convert.FromBase64String(HashedPasswordString);

			if (HashedPassword == null)
				throw new ArgumentNullException("HashedPassword");

			int count = 0;
			char[] originalPassword = new char[HashedPassword.Length];
			System.Random r = new Random (mHashInt);
			foreach(var b in HashedPassword)
			{
				// One character per byte, matching the one byte per character written by
				// HashSystemPassword.
				var c = Convert.ToChar(b ^ (byte)r.Next());
				originalPassword[count++] = c;
			}
			return new string(originalPassword);
		}

		/// <summary>
		/// What type of encryption to use
		/// </summary>
		public SymmCrypto.SymmProvEnum EncryptionType = 
			SymmCrypto.SymmProvEnum.TripleDES;

		/// <summary>
		/// Encrypts <paramref name="Source"/> with this DataEncryption's password.  Returns
		/// <paramref name="Source"/> unchanged if encryption is off or yields nothing.
		/// </summary>
		/// <param name="Source"></param>
		public string EncryptData(string Source)
		{
			if (!PerformEncryption)
				return Source;

			string enc = new SymmCrypto(EncryptionType).Encrypting(Source, mPassword);
			
			// If the provider returns an empty string, Source comes back as given.
			if (enc.Length > 0)
				return enc;
			else
				return Source;

		}

		
		public string DecryptData(string Source)
		{
			// With encryption off, data passes through unchanged in both directions.
			if (!PerformEncryption)
				return Source;

			string dec = new SymmCrypto(EncryptionType).Decrypting(Source, mPassword);
			
			if (dec.Length > 0)
				return dec;
			else
				return Source;

		}

		public bool PerformEncryption = true;

			
		private string mPassword;
		static int mHashInt = 0x2d50;
		
	}
}
