using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Util;

namespace SystemInfrastructure
{
	/// <summary>
	/// Symmetric encryption and decryption of strings.
	/// </summary>
	public class SymmCrypto {

		/// <summary>
		/// Wrap up the supported Symmetric Crypto Service Providers
		/// </summary>
		public enum SymmProvEnum:int {DES, RC2, Rijndael, TripleDES};


		private SymmetricAlgorithm mobjCryptoService;
		private string msystemIV="lkjgsdsgzvcednd";
		public SymmCrypto(SymmProvEnum NetSelected) {
			CspParameters cspP = new CspParameters();
			cspP.Flags=CspProviderFlags.UseMachineKeyStore;
            switch(NetSelected) {
						
				case SymmProvEnum.DES:

					mobjCryptoService = new DESCryptoServiceProvider();	   
					break;

				case SymmProvEnum.RC2:

					mobjCryptoService = new RC2CryptoServiceProvider();	   
					break;

				case SymmProvEnum.Rijndael:

					mobjCryptoService = new RijndaelManaged();	   
					break;

				case SymmProvEnum.TripleDES:

					mobjCryptoService = new TripleDESCryptoServiceProvider();	   
					break;
						
			}
		}
		// If a specific CryptoServiceProvider is needed, allow it to be passed in.
		public SymmCrypto( SymmetricAlgorithm ServiceProvider ) {
			mobjCryptoService = ServiceProvider;
		}

		
		// Legal key sizes count bytes, so the key's bytes are sized as Latin-1 characters, one to a byte.
		private static readonly Encoding mByteChars = Encoding.GetEncoding("iso-8859-1");

		private byte[] GetLegalKey(string Key) {
			Key = mByteChars.GetString(EncodingUtility.PreferredCommEncoding.GetBytes(Key));
			string sTemp = Key;
			if( mobjCryptoService.LegalKeySizes.Length > 0)
			{
				int lessSize=mobjCryptoService.LegalKeySizes[0].MinSize;
				int moreSize = mobjCryptoService.LegalKeySizes[0].MaxSize;
				int sLength = Key.Length;
				int bitLength = sLength*8;
				// A key at or over the maximum is cut to MaxSize/8 characters. With a 256-bit
				// maximum, a 40-character key keeps its first 32.
				if (bitLength>=moreSize) 
				{  //key is too much longer, just return the legal max.
					sTemp=Key.Substring(0,mobjCryptoService.LegalKeySizes[0].MaxSize/8);

				}
				else
				{     //key is shorter than the max, pad it up to the next legal size.
					// SkipSize 0 means only one key size is legal, so a short key is padded with
					// spaces to MinSize/8 characters. For DES that is 8.
					if (mobjCryptoService.LegalKeySizes[0].SkipSize==0) 
					{
						sTemp = Key.PadRight(lessSize/8, ' ');
					}
					else
					{
						// This stops at the smallest legal size not shorter than the key. For
						// 128..256 in steps of 64, a 20-character key (160 bits) grows 128 → 192
						// and is padded to 24 characters.
						while (bitLength > lessSize)
						{  //key is too short, pad it up to next legal size that is longer than the key.
							lessSize+= mobjCryptoService.LegalKeySizes[0].SkipSize;
						}
						sTemp = Key.PadRight(lessSize/8, ' ');
					}
				}
			}

			// Latin-1 maps each character back to exactly one byte, so the byte count equals the
			// padded length.
			return mByteChars.GetBytes(sTemp);
		}


		private byte[] GetLegalIV(string Key) {
			string sTemp = Key;
			if( mobjCryptoService.LegalBlockSizes.Length > 0)
			{
				int lessSize=mobjCryptoService.LegalBlockSizes[0].MinSize;
				if (Key.Length*8 > mobjCryptoService.LegalBlockSizes[0].MaxSize)
				{  //key is too much longer, just return the legal max.
					sTemp=Key.Substring(0,mobjCryptoService.LegalBlockSizes[0].MaxSize/8);
				}
				else
				{     //key is shorter than the max, pad it up to the next legal size.
					if (mobjCryptoService.LegalBlockSizes[0].SkipSize==0) 
					{
						sTemp = Key.PadRight(lessSize/8, ' ');
					}
					else
					{
						while (Key.Length*8 > lessSize)
						{  //key is too short, pad it up to next legal size that is longer than the key.
							lessSize+= mobjCryptoService.LegalBlockSizes[0].SkipSize;
						}
						sTemp = Key.PadRight(lessSize/8, ' ');
					}

				}
			}
			return EncodingUtility.PreferredCommEncoding.GetBytes(sTemp);

		}


		
		public string Encrypting(string Source, string Key) {

			byte[] bIn = EncodingUtility.PreferredCommEncoding.GetBytes(Source);
			MemoryStream msOut = new MemoryStream();
		
			byte[] bKey = GetLegalKey(Key);
			// The IV is always derived from msystemIV, so Decrypting rebuilds the same IV and
			// needs only the key.
			byte[] bIV  = GetLegalIV(msystemIV);

			mobjCryptoService.Key = bKey;
			mobjCryptoService.IV = bIV;

			ICryptoTransform transform = mobjCryptoService.CreateEncryptor();
			CryptoStream cs  = new CryptoStream(msOut, transform, CryptoStreamMode.Write);
			cs.Write(bIn, 0, bIn.Length);
			// Writes the final padded block. Without it msOut would lack the last block.
			cs.FlushFinalBlock();
			cs.Close();
			msOut.Close();
			// ToArray still returns the buffer after the MemoryStream is closed.
			byte[] bOut = msOut.ToArray();
			return  Convert.ToBase64String(bOut, 0, bOut.Length);
			
		}
		/// <summary>
		/// Source must be base64 produced by Encrypting with the same provider and key. Otherwise
		/// FromBase64String throws FormatException, or Close throws CryptographicException on bad
		/// padding.
		/// </summary>
		public string Decrypting(string Source, string Key) {
			
			byte[] bIn = Convert.FromBase64String(Source);
            MemoryStream msOut = new MemoryStream();
			byte[] bKey = GetLegalKey(Key);
			byte[] bIV  = GetLegalIV(msystemIV);

			mobjCryptoService.Key = bKey;
			mobjCryptoService.IV = bIV;

			ICryptoTransform transform = mobjCryptoService.CreateDecryptor();
			CryptoStream cs  = new CryptoStream(msOut, transform, CryptoStreamMode.Write);
			cs.Write(bIn, 0, bIn.Length);
			// Closing a write-mode CryptoStream flushes the final block and strips padding before
			// msOut is read.
			cs.Close();
			msOut.Close();
			byte[] bOut = msOut.ToArray();
            return EncodingUtility.PreferredCommEncoding.GetString(bOut, 0, bOut.Length);
		}
	}
}
