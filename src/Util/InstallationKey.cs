using System;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Util
{
    /// <summary>
    /// Software installation key generation and validation routine.
    /// </summary>
    public class InstallationKey
    {
        /// <summary>
        /// The number of segments in the key.
        /// </summary>
        public const int KeySegments   = 6;

        /// <summary>
        /// The mumber of digits per segment.
        /// </summary>
        public const int DigitsPerSegment = 4;

        private static readonly string[] mWhitespace = new string[]{" ", "-"};

        private static readonly RandomNumberGenerator mRandom = RandomNumberGenerator.Create();

        private static readonly string mRegistryKey = @"Software\AldeVex";
        private static readonly string mRegistryValueName = @"InstallationKey";

        private InstallationKey() {}

        /// <summary>
        /// Generate an installation key.
        /// </summary>
        public static string Generate()
        {
            // use a prime swap matrix into 6 segments
            int[] swap = new int[]{1, 3, 5, 7, 11, 13};

            // 8 random bytes give 16 hex digits, and the first 24 - 16 = 8 hex digits of their MD5
            // hash follow, making 24 characters, that is 6 segments of 4.
            int randomDigits = 16;
            int fixedDigits  = (KeySegments*DigitsPerSegment) - randomDigits;

            // randomDigits must stay even: each byte gives two hex digits, so the random part
            // needs no padding or trimming.
            byte[] random = new byte[randomDigits/2];
            mRandom.GetBytes(random);

            // construct a hasher
            HashAlgorithm hasher = MD5.Create();
            byte[] hashed = hasher.ComputeHash(random);

            // now store each in hex strings
            string fromRandom = ToHexString(random);
            string fromHash   = ToHexString(hashed);
            string pad = PadOrTrimHex(fromRandom, randomDigits) +
                         PadOrTrimHex(fromHash,   fixedDigits);
            // Positions 1, 3, 5, 7, 11 and 13 trade places with 23, 22, 21, 20, 19 and 18. The
            // pairs are disjoint, so swapping again restores the original, which Validate relies
            // on.
            string swapped = Swap(pad, swap);
                         
            // The key is 24 lowercase hex characters with no separators. Validate also accepts it
            // grouped with spaces or dashes.
            return swapped;
        }

        /// <summary>
        /// Validate a software installation key.
        /// </summary>
        public static bool Validate(string key)
        {
            try
            {
                int[] swap = new int[]{1, 3, 5, 7, 11, 13};
                int randomDigits = 16;

                // special nonexpiration key
                if (key == "REPLACE_WITH_MASTER_KEY")
                    return true;

                // A null key throws inside Normalize and is caught, giving false.
                key = Normalize(key);

                // 24 is KeySegments times DigitsPerSegment.
                if (key.Length != 24)
                    return false;

                // unswap the data
                string unswapped = Swap(key, swap);

                // form the pair of hex strings
                string stringA = unswapped.Substring(0, randomDigits);
                string stringB = unswapped.Substring(randomDigits);

                // create byte arrays
                byte[] randomData = FromHexString(stringA);
                // The last 8 hex digits give 4 bytes. A non-hex character throws and is caught,
                // giving false.
                byte[] hashedData = FromHexString(stringB);

                // construct a hasher
                HashAlgorithm hasher = MD5.Create();
                // Only the first 4 of the 16 hash bytes are compared, matching the 8 digits
                // Generate keeps.
                byte[] hashed = hasher.ComputeHash(randomData);

                // only compare as many as we received, exploiting prefix-ability
                return Equals(hashedData, hashed, hashedData.Length);
            }
            catch
            {
                // Any failure while parsing counts as an invalid key rather than an exception.
                return false;
            }
        }

        /// <summary>
        /// Gets the locally stored installation key.
        /// </summary>
        public static string LocalKey
        {
            get 
            { 
                //  retrieve the installation key
                IDictionary dict = new RegistryBackedDictionary(mRegistryKey);                
                return (string) dict[mRegistryValueName];
            }
        }

        /// <summary>
        /// Store the key locally if it is valid.
        /// </summary>
        public static bool StoreLocalKey(string key)
        {
            bool result = Validate(key);
            if (result == true)
            {
                // store the normalized key
                IDictionary dict = new RegistryBackedDictionary(mRegistryKey);
                // Stored with separators removed and in lowercase, the form Validate reads.
                dict[mRegistryValueName] = Normalize(key);
            }

            return result;
        }

        /// <summary>
        /// Delete the local key.
        /// </summary>
        public static void DeleteLocalKey()
        {
            IDictionary dict = new RegistryBackedDictionary(mRegistryKey);
            dict.Remove(mRegistryValueName);
        }

        /// <summary>
        /// Normalizes a key.
        /// </summary>
        private static string Normalize(string str)
        {
            string retval = str;
            foreach (string d in mWhitespace)
            {
                // Replace with null removes each occurrence.
                retval = retval.Replace(d, null);
            }
            return retval.ToLower();
        }

        /// <summary>
        /// Compare 'numToCompare' elements of to byte arrays.
        /// </summary>
        private static bool Equals(byte[] b1, byte[] b2, int numToCompare)
        {
            bool retval = true;
            for (int i = 0; i < numToCompare; i++)
            {
                if (b1[i] != b2[i]) 
                {
                    retval = false;
                    // Setting i ends the loop at the first mismatch. Both arrays need at least
                    // numToCompare elements.
                    i = numToCompare;
                }
            }
            return retval;
        }
        
        /// <summary>
        /// Converts a hex string to a byte array.
        /// </summary>
        private static byte[] FromHexString(string hexData)
        {
            // An odd-length string drops its last character: "abc" gives the single byte 0xab.
            byte[] retval = new byte[hexData.Length/2];
            for (int i = 0; i < retval.Length; i++)
            {
                retval[i] = Convert.ToByte(hexData.Substring(i*2, 2), 16);
            }
            return retval;
        }

        /// <summary>
        /// Converts a byte array to a hex string.
        /// </summary>
        private static string ToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            string tmp;
                        
            foreach (byte b in data)
            {                
                // Convert gives lowercase hex without a leading zero, so 10 becomes "a", padded to
                // "0a".
                tmp = Convert.ToString(b, 16);
                sb.Append(tmp.PadLeft(2, '0'));				
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pad or trim a hex string so that it is exactly 'numDigits' long.
        /// </summary>
        private static string PadOrTrimHex(string hex, int numDigits)
        {
            StringBuilder sb = new StringBuilder();
            // "ab" for 4 digits becomes "00ab". "abcdef" becomes "abcd", keeping the leading
            // digits.
            int delta = numDigits - hex.Length;
            if (delta > 0)
            {
                for (int i = 0; i < delta; ++i)
                {
                    sb.Append("0");
                }
                sb.Append(hex);
            }
            else if (delta < 0)
            {
                for (int i = 0; i < numDigits; ++i)
                {
                    sb.Append(hex[i]);
                }                
            }
            else
            {
                sb.Append(hex);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Perform an assymmetric character swap.
        /// </summary>
        private static void Swap(char[] data, int x, int y)
        {
            char tmp = data[y];
            data[y] = data[x];
            data[x] = tmp;
        }
        
        /// <summary>
        /// Swaps a string in place using a given index matrix.
        /// </summary>
        private static string Swap(string str, int[] indices)
        {
            char[] data = str.ToCharArray();
            int i = 0;
            int j = data.Length-1;
            // The string must be longer than every index, here more than 13 characters. Validate
            // checks the length of 24 first.
            while (i < indices.Length)
            {
                Swap(data, indices[i], j);
                i++;
                j--;
            }
            return new string(data);
        }        
    }
}
