/*
 * CryptoFactory's default scheme: TripleDES, MD5 for key derivation, and a constant string whose
 * UTF-8 bytes serve as both IV and salt.
 */
using AldeVex.Util;
using AldeVex.Util.Cryptography;

namespace AldeVex.Util.Cryptography
{
    public class DefaultCryptoScheme : ICryptoScheme
    {
        public string SymmetricAlgorithmName
        {
            get {return "TripleDES";}
        }

        public string InitializationVector
        {
            get  {return "manifest";}
        }

        public string HashAlgorithmName
        {
            get  {return "MD5";}
        }
    }
}
