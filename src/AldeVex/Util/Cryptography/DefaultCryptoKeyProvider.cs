/*
 * CryptoFactory's default key provider: ignores the algorithm name and returns
 * InstallationKey.LocalKey, throwing KeyUnavailableException when that is null.
 */
using AldeVex.Util;
using Util;

namespace AldeVex.Util.Cryptography
{
    public class DefaultCryptoKeyProvider : ICryptoKeyProvider
    {
        public string GetKey( string symmetricAlgorithmName )
        {
            string localKey = InstallationKey.LocalKey;
            if( localKey == null )
            {
                throw new KeyUnavailableException();
            }
            return localKey;
        }
    }
}
