/*
 * Tests the cryptography and signed-configuration code: EncryptedFile picking its key provider
 * from an external config file and its scheme from the encrypted file itself, InstallationKey
 * generation and checking, DataEncryption round trips for every algorithm, and
 * SignedConfigurationHandler parsing. Each test gets its own temporary directory, created in the
 * constructor and deleted in Dispose. The static CryptoFactory.Config and Config.ExternalFile are
 * saved and restored in a finally block, so that later tests see the original settings.
 * NoKeyProvider records the algorithm name it was asked for in a static field and always returns
 * no key.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using AldeVex.Configuration;
using AldeVex.IO;
using AldeVex.Util;
using AldeVex.Util.Cryptography;
using SystemInfrastructure;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class SecurityTests : IDisposable
    {
        public class NoKeyProvider : ICryptoKeyProvider
        {
            public static string Asked;
            /// <summary>
            /// Storing the requested algorithm name lets the test see which scheme the code chose;
            /// returning null is what leads to KeyUnavailableException.
            /// </summary>
            public string GetKey(string symmetricAlgorithmName) { Asked = symmetricAlgorithmName; return null; }
        }

        public class RijndaelScheme : ICryptoScheme
        {
            public string SymmetricAlgorithmName { get { return "Rijndael"; } }
            public string InitializationVector { get { return "0123456789abcdef"; } }
            public string HashAlgorithmName { get { return "SHA1"; } }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "SecurityTests" + Guid.NewGuid().ToString("N"));

        public SecurityTests() { Directory.CreateDirectory(mDir); }

        public void Dispose() { Directory.Delete(mDir, true); }

        // The key provider comes from CryptoFactoryConfig loaded from a file, the scheme from the
        // EncryptedData file's CryptoSchemeTypeString; no key gives KeyUnavailableException.
        [Fact]
        public void EncryptedFile_ConfiguredProviderAndFileScheme_MissingKeyThrows()
        {
            string cfg = Path.Combine(mDir, "app.config");
            File.WriteAllText(cfg, "<configuration><CryptoFactoryConfig type=\"AldeVex.Util.Cryptography.CryptoFactoryConfig, Foundation\">"
                + "<KeyProviderTypeString>" + typeof(NoKeyProvider).AssemblyQualifiedName + "</KeyProviderTypeString>"
                + "</CryptoFactoryConfig></configuration>");
            CryptoFactoryConfig oldConfig = CryptoFactory.Config;
            string oldFile = Config.ExternalFile;
            try
            {
                Config.ExternalFile = cfg;
                // A fresh CryptoFactoryConfig is created after ExternalFile points at the test
                // file.
                CryptoFactory.Config = new CryptoFactoryConfig();

                string enc = Path.Combine(mDir, "data.enc");
                NoKeyProvider.Asked = null;
                Assert.Throws<KeyUnavailableException>(() => EncryptedFile.Write(enc, "text", new BinaryFormatter()));
                // With no scheme configured, writing asks for TripleDES.
                Assert.Equal("TripleDES", NoKeyProvider.Asked);
                // A failed write leaves no file behind.
                Assert.False(File.Exists(enc));

                File.WriteAllText(enc, "<EncryptedData><Data>AQID</Data>"
                    + "<DataTypeString>" + typeof(string).AssemblyQualifiedName + "</DataTypeString>"
                    + "<DataSerializerTypeString>" + typeof(BinaryFormatter).AssemblyQualifiedName + "</DataSerializerTypeString>"
                    + "<CryptoSchemeTypeString>" + typeof(RijndaelScheme).AssemblyQualifiedName + "</CryptoSchemeTypeString></EncryptedData>");
                Assert.Throws<KeyUnavailableException>(() => EncryptedFile.Read(enc));
                // Reading takes the scheme named in the file, so Rijndael is requested instead of
                // the default.
                Assert.Equal("Rijndael", NoKeyProvider.Asked);
            }
            finally
            {
                Config.ExternalFile = oldFile;
                CryptoFactory.Config = oldConfig;
            }
        }

        [Fact]
        public void InstallationKey_GeneratedKeyValidates_AlteredKeyRefused()
        {
            string key = InstallationKey.Generate();
            Assert.Equal(24, key.Length);
            Assert.True(InstallationKey.Validate(key));
            // Validation ignores case and a dash inserted after the twelfth character.
            Assert.True(InstallationKey.Validate(key.Substring(0, 12).ToUpper() + "-" + key.Substring(12)));

            // position 1 holds the last digit of the hash part after the swap
            char[] altered = key.ToCharArray();
            altered[1] = altered[1] == '0' ? '1' : '0';
            Assert.False(InstallationKey.Validate(new string(altered)));
            // Dropping the first character, or replacing the first two, must also fail.
            Assert.False(InstallationKey.Validate(key.Substring(1)));
            Assert.False(InstallationKey.Validate("zz" + key.Substring(2)));
        }

        [Fact]
        public void DataEncryption_PassesThroughWhenOffAndHashes()
        {
            // With encryption turned off, both directions return the input unchanged.
            DataEncryption plain = new DataEncryption("s3cret!pw") { PerformEncryption = false };
            Assert.Equal("Some text", plain.EncryptData("Some text"));
            Assert.Equal("Some text", plain.DecryptData("Some text"));

            // The hash is reversible: UnHashSystemPassword recovers the original, including its
            // non-ASCII character.
            string hashed = DataEncryption.HashSystemPassword("Pässw0rd");
            Assert.NotEqual("Pässw0rd", hashed);
            Assert.Equal("Pässw0rd", DataEncryption.UnHashSystemPassword(hashed));
        }

        // Keys between two legal sizes were not padded (17-23 chars threw for TripleDES),
        // keys with non-ASCII characters had more bytes than a legal size,
        // and EncryptionType set by the caller was ignored.
        [Fact]
        public void DataEncryption_EveryAlgorithmAndPasswordLength_RoundTrips()
        {
            const string chars = "Kq7#mZ2!vR9xLw4$Tb8&Hn3*Pd6Yc1Gf5Js0Ue";
            System.Collections.Generic.List<string> seen = new System.Collections.Generic.List<string>();
            foreach (SymmCrypto.SymmProvEnum alg in Enum.GetValues(typeof(SymmCrypto.SymmProvEnum)))
            {
                // Every prefix of the constant, from one character to its full length, is used as
                // a password.
                for (int n = 1; n <= chars.Length; n++)
                {
                    DataEncryption de = new DataEncryption(chars.Substring(0, n)) { EncryptionType = alg };
                    string enc = de.EncryptData("round trip");
                    Assert.Equal("round trip", de.DecryptData(enc));
                    // At length 20, every algorithm must give a different ciphertext, which shows
                    // that EncryptionType is applied.
                    if (n == 20)
                    {
                        Assert.DoesNotContain(enc, seen);
                        seen.Add(enc);
                    }
                }
            }
            // A password with non-ASCII characters must still round-trip.
            DataEncryption umlauts = new DataEncryption("Pässwörter");
            Assert.Equal("round trip", umlauts.DecryptData(umlauts.EncryptData("round trip")));
        }

        /// <summary>
        /// Rebuilds the signature the handler checks. For each line that is not a comment and has
        /// an '=', it appends the key, a counter starting at 32, the value, and the counter again;
        /// so a first pair host=cam1 adds "host32cam133". The SHA1 hash of that string as UTF-8 is
        /// appended as a ~hashcode line. The ~configurationType line is included, and the empty
        /// string after the last newline is skipped because it has no '='.
        /// </summary>
        private static string Sign(string body)
        {
            StringBuilder secure = new StringBuilder();
            int obscure = 32;
            foreach (string line in body.Split('\n'))
            {
                string[] kv = line.Split(new char[] { '=' }, 2);
                if (!line.StartsWith("#") && kv.Length == 2)
                    secure.Append(kv[0]).Append(obscure++).Append(kv[1]).Append(obscure++);
            }
            return body + "~hashcode=" + Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(secure.ToString()))) + "\n";
        }

        // encrypted with the handler's own encryption
        private string WriteSignedConfig(string text)
        {
            // Reaches the handler's private static EncryptConfig through reflection, so the file
            // is written in the same form that Parse reads.
            MethodInfo encrypt = typeof(SignedConfigurationHandler).GetMethod("EncryptConfig", BindingFlags.NonPublic | BindingFlags.Static);
            string file = Path.Combine(mDir, Guid.NewGuid().ToString("N") + ".cfg");
            File.WriteAllBytes(file, (byte[])encrypt.Invoke(null, new object[] { text }));
            return file;
        }

        [Fact]
        public void SignedConfiguration_Parse_GivesSettingsAndType()
        {
            SignedConfigurationHandler handler = new SignedConfigurationHandler();
            IDictionary settings = handler.Parse(WriteSignedConfig(Sign("# comment\n~configurationType=Sensor\nhost=cam1\nurl=a=b\n")));
            Assert.Equal("Sensor", handler.ConfigurationType);
            Assert.Equal("cam1", settings["host"]);
            // Splitting at the first '=' only, so url keeps "a=b" as its value.
            Assert.Equal("a=b", settings["url"]);
            Assert.Equal(3, settings.Count);
        }

        [Fact]
        public void SignedConfiguration_Parse_RefusesAlteredAndIncompleteFiles()
        {
            SignedConfigurationHandler handler = new SignedConfigurationHandler();
            string body = "~configurationType=Sensor\nhost=cam1\n";
            // A value changed after signing makes Parse return null and reset ConfigurationType to
            // empty.
            Assert.Null(handler.Parse(WriteSignedConfig(Sign(body).Replace("cam1", "cam2"))));
            Assert.Equal(string.Empty, handler.ConfigurationType);
            // An unsigned file throws, and so does a signed file with no ~configurationType line.
            Assert.Throws<ArgumentException>(() => handler.Parse(WriteSignedConfig(body)));
            Assert.Throws<ArgumentException>(() => handler.Parse(WriteSignedConfig(Sign("host=cam1\n"))));
        }
    }
}
