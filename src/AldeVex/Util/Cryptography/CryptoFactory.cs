using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;

namespace AldeVex.Util.Cryptography
{
    /// <summary>
    /// This class creates CryptoStream Encryptor or Decryptors using named algorithm
    /// </summary>
    /// <example>
    /// ICryptoTransform encryptor = CryptoFactory.Encryptor( "TripleDES" )
    /// </example>
    public class CryptoFactory
    {
        /// <summary>
        /// Provide global access to the currently configured encryptor or decryptor
        /// </summary>
        public static CryptoFactoryConfig Config = new CryptoFactoryConfig();

        /// <summary>
        /// Returns an encryptor according to the current CryptoScheme implementation
        /// </summary>
        /// <returns>Symmetric key encryptor</returns>
        public static ICryptoTransform FactoryDefaultEncryptor()
        {
            // The scheme and key provider type names are read from Config on every call, so
            // configuration changes apply to later calls.
            return FactoryEncryptor( Config.CryptoSchemeTypeString );
        }

        public static ICryptoTransform FactoryDefaultEncryptorWithKey( string encryptKey )
        {
            // The supplied key is used directly, with no key provider and no null check.
            ICryptoScheme scheme = (ICryptoScheme)ReflectionUtil.NewInstance( Config.CryptoSchemeTypeString );
            return FactoryEncryptor( scheme, encryptKey );
        }

        /// <summary>
        /// Returns Encryptor according to supplied CryptoScheme name.  This will use the
        /// default key provider.
        /// Note that this method provides dynamic linking so that the method will work
        /// in the presence of a client customizing the symmetric encryption key and algorithm.
        /// </summary>
        /// <returns>Symmetric key encryptor</returns>
        public static ICryptoTransform FactoryEncryptor( string cryptoSchemeTypeString )
        {
            // Both types are created by assembly-qualified name on each call.
            ICryptoKeyProvider keyProvider = (ICryptoKeyProvider)ReflectionUtil.NewInstance( Config.KeyProviderTypeString );
            ICryptoScheme      scheme      = (ICryptoScheme)ReflectionUtil.NewInstance( cryptoSchemeTypeString );

            // A null key is reported as KeyUnavailableException, which is a
            // CryptographicException.
            string key     = keyProvider.GetKey( scheme.SymmetricAlgorithmName );
            if( key == null )
            {
                throw new KeyUnavailableException();
            }
            return FactoryEncryptor( scheme, key );
        }

        /// <summary>
        /// Returns a decryptor according to the current CryptoScheme implementation
        /// </summary>
        /// <returns>Symmetric key decryptor</returns>
        public static ICryptoTransform FactoryDefaultDecryptor()
        {
            return FactoryDecryptor( Config.CryptoSchemeTypeString );
        }

        /// <summary>
        /// Returns Descryptor according to supplied CryptoScheme name.  This will use the
        /// default key provider.
        /// </summary>
        /// <returns>Symmetric key decryptor</returns>
        public static ICryptoTransform FactoryDecryptor( string cryptoSchemeTypeString )
        {
            ICryptoKeyProvider keyProvider = (ICryptoKeyProvider)ReflectionUtil.NewInstance( Config.KeyProviderTypeString );
            ICryptoScheme      scheme      = (ICryptoScheme)ReflectionUtil.NewInstance( cryptoSchemeTypeString );

            string key     = keyProvider.GetKey( scheme.SymmetricAlgorithmName );
            if( key == null )
            {
                throw new KeyUnavailableException();
            }
            return FactoryDecryptor( scheme, key );
        }

        /// <summary>
        /// Returns an Encryptor using the underlying algorithm, key, and IV 
        /// provided by the supplied crypto scheme.
        /// </summary>
        /// <param name="scheme">Crypto scheme (algorithm, Iv, hash)</param>
        /// <param name="key">symmetric key</param>
        /// <returns>Symmetric key encryptor</returns>
        private static ICryptoTransform FactoryEncryptor( ICryptoScheme scheme, string key )
        {
            // The scheme's string is used as UTF-8 bytes both as the derivation salt and as the
            // IV. With the default scheme that is 8 bytes, matching TripleDES's 64-bit block.
            // Encryption and decryption must use the same scheme string and key, or decryption
            // fails.
            byte[] tmpIV = Encoding.UTF8.GetBytes( scheme.InitializationVector );
            byte[] bKey     = GenerateKey( key,
                tmpIV,
                scheme.SymmetricAlgorithmName,
                scheme.HashAlgorithmName );

            return FactoryEncryptor( scheme.SymmetricAlgorithmName, bKey, tmpIV );
        }

        /// <summary>
        /// Returns a Decryptor using the underlying algorithm, key, and IV 
        /// provided by the supplied crypto scheme.
        /// </summary>
        /// <param name="scheme">Crypto scheme (algorithm, Iv, hash)</param>
        /// <param name="key">symmetric key</param>
        /// <returns>Symmetric key decryptor</returns>
        private static ICryptoTransform FactoryDecryptor( ICryptoScheme scheme, string key )
        {
            byte[] tmpIV = Encoding.UTF8.GetBytes( scheme.InitializationVector );
            byte[] bKey     = GenerateKey( key,
                tmpIV,
                scheme.SymmetricAlgorithmName,
                scheme.HashAlgorithmName );

            return FactoryDecryptor( scheme.SymmetricAlgorithmName, bKey, tmpIV );
        }

        /// <summary>
        /// Just apply PBRKF1 to byte[] (Perform conversion from UTF8 to ByteArray here)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <param name="symmetricAlgorithm"></param>
        /// <param name="hashAlgorithm"></param>
        /// <returns></returns>
        private static byte[] GenerateKey( string key, byte[] iv, string symmetricAlgorithm, string hashAlgorithm )
        {
            // Passing 0 as the key size asks for the algorithm's default key length. The key
            // derivation depends on every scheme value.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes( key, iv );
            return pdb.CryptDeriveKey( symmetricAlgorithm, hashAlgorithm, 0, iv );

        }
        
        /// <summary>
        /// Returns an Encryptor using the designated algorithm, key, and IV
        /// </summary>
        /// <param name="algorithmName">Name of a symmetric key encryption algorithm</param>
        /// <param name="key">Byte array to be used as a symmetric key</param>
        /// <returns>Symmetric key encryptor</returns>
        private static ICryptoTransform FactoryEncryptor( string algorithmName, byte[] key, byte[] IV )
        {
            // The algorithm is created by name through the framework's crypto configuration.
            SymmetricAlgorithm alg = SymmetricAlgorithm.Create( algorithmName );
            return alg.CreateEncryptor( key, IV );
        }

        /// <summary>
        /// Returns a Decryptor using the designated algorithm, key, and IV
        /// </summary>
        /// <param name="algorithmName">Name of a symmetric key encryption algorithm</param>
        /// <param name="key">Byte array to be used as a symmetric key</param>
        /// <returns>Symmetric key decryptor</returns>
        private static ICryptoTransform FactoryDecryptor( string algorithmName, byte[] key, byte[] IV )
        {
            SymmetricAlgorithm alg = SymmetricAlgorithm.Create( algorithmName );
            return alg.CreateDecryptor( key, IV );
        }
    }
}
