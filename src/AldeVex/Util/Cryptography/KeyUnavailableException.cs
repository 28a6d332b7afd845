/*
 * Signals a missing key; thrown by DefaultCryptoKeyProvider and CryptoFactory.
 */
using System.Security.Cryptography;

namespace AldeVex.Util.Cryptography
{
	public class KeyUnavailableException : CryptographicException
	{
        public KeyUnavailableException()
        {}
    }
}
