/*
 * Holds the assembly-qualified type names that CryptoFactory creates by reflection for its scheme
 * and key provider, each matching its declared configuration default; the constructor calls
 * TryLoad, so loading happens when CryptoFactory.Config initialises.
 */
using AldeVex.Configuration;

namespace AldeVex.Util.Cryptography
{
    public class CryptoFactoryConfig : Config
    {
        [ ConfigurationValue( Default="AldeVex.Util.Cryptography.DefaultCryptoScheme, Foundation" ) ]
        public string CryptoSchemeTypeString = @"AldeVex.Util.Cryptography.DefaultCryptoScheme, Foundation";
        [ ConfigurationValue( Default="AldeVex.Util.Cryptography.DefaultCryptoKeyProvider, Foundation" ) ]
        public string KeyProviderTypeString  = @"AldeVex.Util.Cryptography.DefaultCryptoKeyProvider, Foundation";

        public CryptoFactoryConfig()
            : base( false )
        {
            TryLoad();
        }
    }
}
