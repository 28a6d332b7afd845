/*
 * Reads an AES-encrypted key=value configuration file, decrypts it with a key derived from a fixed
 * string, and accepts the settings only if a SHA-1 digest of their contents matches the hash
 * stored in the file. Parse is the entry point. It calls LoadAndDecryptConfigFile, which calls
 * DecryptConfig, which calls GetEncryptionKey; the parsed lines then feed Validate. EncryptConfig
 * performs the inverse transform with the same key, IV, mode and padding, so the two directions
 * must stay in step. The only instance state is the configuration type, which is set when a Parse
 * call succeeds.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

using Microsoft.Win32;

using System.Collections;

namespace AldeVex.Util
{
	public class SignedConfigurationHandler : ISignedConfigurationHandler
	{
        /// <summary>
        /// Key material for GetEncryptionKey; any change to this text changes the derived key, and
        /// existing files can then no longer be decrypted.
        /// </summary>
        private static readonly string mAddress = "42 Example Avenue, Sampleton, Region";
		/// <summary>
		/// Holds the type from the last successful Parse; it stays empty until then and is not
		/// changed by a parse that throws or returns null.
		/// </summary>
		private string mConfigurationType = string.Empty;

		#region Public Interface

		public SignedConfigurationHandler()
		{
		}

        /// <summary>
        /// The format of the verified Address info must be fixed
        /// </summary>
        private static byte[] GetEncryptionKey()
        {
            // Key derivation walks the string from its last character toward the start in steps of
            // two, UTF-8 encodes the result, then fits it into exactly 16 bytes. For a
            // 10-character string the indices taken are 9, 7, 5, 3 and 1, giving 5 characters.
            StringBuilder sb = new StringBuilder();

            // reverse the address, taking every other character
            for (int i = mAddress.Length - 1; i >= 0; i--, i--)
            {
                sb.Append(mAddress[i]);
            }

            string encryptionKey = sb.ToString();

            // convert this to bytes
            byte[] keyBytes = UnicodeEncoding.UTF8.GetBytes(encryptionKey);
            // AES-128 needs a 16-byte key. A longer encoding is cut to its first 16 bytes, and a
            // shorter one is left zero-padded at the end, so 5 bytes of text are followed by 11
            // zero bytes.
            byte[] reconstitutedKeyBytes = new byte[16];
            int numBytes = keyBytes.Length;
            if (numBytes > reconstitutedKeyBytes.Length)
            {
                numBytes = reconstitutedKeyBytes.Length;
            }
            Array.Copy(keyBytes, reconstitutedKeyBytes, numBytes);

            return reconstitutedKeyBytes;
        }

        /// <summary>
        /// Encrypt a configuration file
        /// </summary>
        /// <param name="plaintext"></param>
        private static byte[] EncryptConfig(string plaintext)
        {
            // encrypt this data using AES
            RijndaelManaged aes = new RijndaelManaged();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // KeySize and BlockSize are set before Key and IV because changing a size discards any
            // key or IV already assigned; the derived 16-byte key fits both 128-bit sizes.
            aes.KeySize = 128;
            aes.BlockSize = 128;  // NIST AES requirement

            byte[] encryptionKey = GetEncryptionKey();

            aes.Key = encryptionKey;
            // Using the key as IV works only because both are 16 bytes; DecryptConfig must use
            // this same IV, mode and padding to reverse the transform.
            aes.IV = encryptionKey;    // this could be anything, just use a fixed string

            // Encrypt the plaintext string   
            ICryptoTransform encryptor = aes.CreateEncryptor();
            byte[] plaintextBytes = UnicodeEncoding.UTF8.GetBytes(plaintext);
            // PKCS7 always adds 1 to 16 padding bytes, so the output is the input rounded up to
            // the next multiple of 16: 20 bytes of UTF-8 become 32, and exactly 16 bytes also
            // become 32.
            byte[] ciphertextBytes = encryptor.TransformFinalBlock(plaintextBytes, 0, plaintextBytes.Length);        

            return ciphertextBytes;
        }

        /// <summary>
        /// Decrypt a configuration file
        /// </summary>
        /// <param name="ciphertext"></param>
        private static string DecryptConfig(byte[] ciphertext)
        {
            // decrypt this data using AES
            RijndaelManaged aes = new RijndaelManaged();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = 128;
            aes.BlockSize = 128;  // NIST AES requirement

            byte[] encryptionKey = GetEncryptionKey();

            aes.Key = encryptionKey;
            aes.IV = encryptionKey;    // this could be anything, just use a fixed string

            ICryptoTransform decryptor = aes.CreateDecryptor();
            // The ciphertext length must be a multiple of 16, and the final block must carry valid
            // PKCS7 padding; a wrong key or an altered file normally makes this call throw a
            // CryptographicException rather than return garbage.
            byte[] plaintextBytes = decryptor.TransformFinalBlock(ciphertext, 0, ciphertext.Length);

            return UnicodeEncoding.UTF8.GetString(plaintextBytes);
        }

        /// <summary>
        /// Load and decrypt a signed configuration file from the local file system
        /// </summary>
        /// <param name="filename"></param>
        private static string LoadAndDecryptConfigFile(string filename)
        {
            // load encrypted file
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            // Reads the whole file in one call; the cast to int limits this to files under 2 GB.
            byte[] encryptedBytes = br.ReadBytes((int)fs.Length);
            br.Close();
            fs.Close();
            return DecryptConfig(encryptedBytes);
        }


        /// <summary>
        /// Parse the configuration file
        /// </summary>
        /// <param name="configFile"></param>
        public IDictionary Parse(string configFile)
        {
            // secureBuilder collects the exact text that the stored hash covers, so its layout
            // must match whatever produced the file's ~hashcode value.
            StringBuilder secureBuilder = new StringBuilder();
            IDictionary settings = new Hashtable();
            string configurationType = string.Empty;
            string hashCode = string.Empty;

            string decryptedText = LoadAndDecryptConfigFile(configFile);
            using (StringReader strReader = new StringReader(decryptedText))
            {
                string lineRead;
                // A counter is woven between keys and values: each setting appends key, counter,
                // value, counter+1. With settings a=b then c=d the hashed text is "a32b33c34d35".
                // After the pair 122,123 the counter passes 123 and restarts at 32, so entry 47
                // reuses 32 and 33.
                int obscureNum = 32;
                while ((lineRead = strReader.ReadLine()) != null)
                {
                    // Lines beginning with '#' are comments and are neither stored nor hashed;
                    // lines without '=' are skipped by the length check below.
                    if (false == lineRead.StartsWith("#"))
                    {
                        // Splitting with a count of 2 keeps any further '=' in the value, so
                        // "k=a=b" gives key "k" and value "a=b".
                        string[] values = lineRead.Split(new char[] { '=' }, 2);
                        if (2 == values.Length)
                        {
                            // retrieve the hash
                            if (lineRead.StartsWith("~hashcode"))
                            {
                                // The hash line is kept out of both the settings and the hashed
                                // text; if several hash lines appear, the last one wins.
                                hashCode = values[1];
                            }
                            else
                            {
                                // Every other key=value line, including the ~configurationType
                                // line, is stored and hashed in file order. Hashtable.Add throws
                                // ArgumentException on a repeated key, so duplicate keys abort the
                                // parse.
                                settings.Add(values[0], values[1]);
                                secureBuilder.Append(values[0]);
                                secureBuilder.Append(obscureNum++);
                                secureBuilder.Append(values[1]);
                                secureBuilder.Append(obscureNum++);
                                if (obscureNum > 123)
                                {
                                    obscureNum = 32;
                                }
                            }
                        }

                        // retrieve the configuration type
                        if (lineRead.StartsWith("~configurationType"))
                        {
                            // The type is the text after the first '='; this check is separate
                            // from the hash branch, so the same line is also stored and hashed as
                            // a setting above.
                            configurationType = values[1];
                        }
                    }
                }
            }

            // A missing hash or type throws, while a hash that is present but does not match
            // returns null instead, so callers must handle both outcomes.
            if ((hashCode == null) || (string.Empty == hashCode))
            {
                throw new ArgumentException("Hash for configuration not found or invalid!");
            }

            if (string.Empty == configurationType)
            {
                throw new ArgumentException("Configuration type not found or invalid!");
            }

            if (false == Validate(secureBuilder.ToString(), hashCode))
            {
                return null;
            }
            else
            {
                // The type is recorded only after validation passes.
                mConfigurationType = configurationType;
                return settings;
            }
        }



        /// <summary>
        /// Hashes the UTF-8 bytes of hashText with SHA-1 and compares the Base64 text of the digest
        /// with hashMatch as an exact, case-sensitive string. A 20-byte SHA-1 digest encodes to 28
        /// Base64 characters.
        /// </summary>
        private static bool Validate(string hashText, string hashMatch)
        {
            HashAlgorithm hasher = new SHA1CryptoServiceProvider();
            UTF8Encoding enc = new UTF8Encoding();
            int len = enc.GetByteCount(hashText.ToCharArray(), 0, hashText.Length);
            byte[] inputBytes = new byte[len];
            enc.GetBytes(hashText, 0, hashText.Length, inputBytes, 0);
            
            byte[] hashedBytes = hasher.ComputeHash(inputBytes);
            string hashedText = System.Convert.ToBase64String(hashedBytes, 0, hashedBytes.Length);

            // Clear sensitive data  
            inputBytes = new byte[1];
            hashedBytes = new byte[1];

            return hashMatch.Equals(hashedText);
        }


        #endregion

        #region Properties

        public string ConfigurationType
        {
            get { return mConfigurationType; }
        }

        #endregion

    }
}
