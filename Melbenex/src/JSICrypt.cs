/*
 * Gives page JavaScript hashing, HMAC and encoding helpers, reached through JSI as
 * "Crypt_<method>". The _hash methods take UTF-8 text and return lowercase hex, while the _bin
 * methods take Base64 bytes and return Base64, with HMAC keys read the same way as the data. The
 * private Hash and HMAC helpers compute the digest for each algorithm. It also offers a reversible
 * numeric text encoding, a Java-style 32-bit string hash and Base64 conversion of UTF-8 text.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;


namespace Melbenex
{
    /// <summary> Provides methods for cryptographic information. </summary>
    public class JSICrypt : JSIModule
    {

        /// <summary>
        /// Holds no state of its own; every call builds its algorithm objects afresh.
        /// </summary>
        public JSICrypt(IWebView webView) : base(webView) { }

        #region -===-===- Functions -===-===-

        // HASH //

        private byte[] Hash(HashAlgorithm hashAlgorithm, byte[] data)
        {
            // Returns the raw digest; each caller chooses hex or Base64 output.
            return hashAlgorithm.ComputeHash(data);
        }


        // HMAC //

        private byte[] HMAC(HMAC hmac, byte[] data)
        {
            // The key is already inside the HMAC object, so only the data is passed here.
            return hmac.ComputeHash(data);
        }


        // CONVERSION //

        public static string Base64_encode(string data)
        {
            // Static yet still callable from the page, since JSI dispatch also looks at static
            // methods; a null string makes GetBytes throw and the result is an empty string.
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
            }
            catch {
                return "";
            }
        }
        public static string Base64_decode(string data)
        {
            try
            {
                // Malformed Base64 throws FormatException, caught below, so invalid input and
                // empty input both give an empty string. Bytes that aren't valid UTF-8 decode to
                // replacement characters.
                var base64EncodedBytes = Convert.FromBase64String(data);
                return Encoding.UTF8.GetString(base64EncodedBytes, 0, base64EncodedBytes.Length);
            }
            catch
            {
                return "";
            }
        }

        #endregion

        #region -===-===- Methods -===-===-

        // A1 //

        public string A1_encode(string data)
        {
            string result = "";
            try
            {
                // Each character becomes its code times two plus the number of characters after
                // it, joined by dots: "AB" gives 65*2+1 = 131 and 66*2+0 = 132, so "131.132".
                int i = 0;
                int length = data.Length;
                foreach (char c in data)
                {
                    i++;
                    int chr = c;
                    result += (result != "" ? "." : "") + ((chr * 2) + (length - i)).ToString();
                }
            }
            catch { }
            // Null input is caught and gives an empty string.
            return result;
        }

        public string A1_decode(string data)
        {
            string result = "";
            string[] dataArr = data.Split('.');
            int i = 0;
            // Reverses A1_encode using the part count as the length: for "131.132", (131-1)/2 = 65
            // is 'A' and (132-0)/2 = 66 is 'B'. A part that isn't an integer makes int.Parse throw
            // out of this method, and an empty string gives one empty part, which does too.
            int length = dataArr.Length;
            foreach (string chrStr in dataArr)
            {
                i++;
                int chr = int.Parse(chrStr);
                result += ((char)((chr - (length - i)) / 2)).ToString();
            }
            return result;
        }


        // JAVA //

        public string Java_hash(string data)
        {
            // The sum is kept in a long so the 32-bit mask can be applied after each step.
            long hash = 0;
            for (var i = 0; i < data.Length; i++)
            {
                int c = data[i];
                // -hash + (hash << 5) equals hash * 31, so this is hash * 31 + c masked to the low
                // 32 bits; for "ab", 97 and then 97*31 + 98 = 3105.
                hash = ((-hash) + (hash << 5) + c) & 0xffffffff;
            }

            // Maps the unsigned value to a signed 32-bit result, as Java's String.hashCode gives.
            if (hash > 0x7fffffff) hash -= 0x100000000;
            else if (hash < -0x80000000) hash += 0x100000000;

            // Returned as decimal text, which can be negative.
            return hash.ToString();
        }


        // MD5 //

        public string MD5_hash(string data)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            // BitConverter writes bytes as "AB-CD-...", so removing the dashes and lowering the
            // case gives plain lowercase hex.
            return BitConverter.ToString(Hash(new MD5CryptoServiceProvider(), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string MD5_bin(string dataBase64Encoded)
        {
            // Invalid Base64 input throws FormatException, which reaches JSI and is logged there.
            return Convert.ToBase64String(Hash(new MD5CryptoServiceProvider(), Convert.FromBase64String(dataBase64Encoded)));
        }

        public string MD5_HMAC_hash(string data, string key)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            // The key is taken as UTF-8 text, like the data.
            return BitConverter.ToString(HMAC(new HMACMD5(utf8.GetBytes(key)), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string MD5_HMAC_bin(string dataBase64Encoded, string keyBase64Encoded)
        {
            // Here the key is raw bytes decoded from Base64.
            return Convert.ToBase64String(HMAC(new HMACMD5(Convert.FromBase64String(keyBase64Encoded)), Convert.FromBase64String(dataBase64Encoded)));
        }


        // SHA1 //

        public string SHA1_hash(string data)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return BitConverter.ToString(Hash(new SHA1Managed(), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string SHA1_bin(string dataBase64Encoded)
        {
            return Convert.ToBase64String(Hash(new SHA1Managed(), Convert.FromBase64String(dataBase64Encoded)));
        }

        public string SHA1_HMAC_hash(string data, string key)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return BitConverter.ToString(HMAC(new HMACSHA1(utf8.GetBytes(key)), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string SHA1_HMAC_bin(string dataBase64Encoded, string keyBase64Encoded)
        {
            return Convert.ToBase64String(HMAC(new HMACSHA1(Convert.FromBase64String(keyBase64Encoded)), Convert.FromBase64String(dataBase64Encoded)));
        }


        // SHA256 //

        public string SHA256_hash(string data)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return BitConverter.ToString(Hash(new SHA256Managed(), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string SHA256_bin(string dataBase64Encoded, string plainPrefix = "")
        {
            // The UTF-8 bytes of plainPrefix are put in front of the digest, not hashed with the
            // data; an empty prefix adds nothing, so the default gives the bare SHA-256.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainPrefix).Concat(Hash(new SHA256Managed(), Convert.FromBase64String(dataBase64Encoded))).ToArray());
        }

        public string SHA256_HMAC_hash(string data, string key)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return BitConverter.ToString(HMAC(new HMACSHA256(utf8.GetBytes(key)), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string SHA256_HMAC_bin(string dataBase64Encoded, string keyBase64Encoded)
        {
            return Convert.ToBase64String(HMAC(new HMACSHA256(Convert.FromBase64String(keyBase64Encoded)), Convert.FromBase64String(dataBase64Encoded)));
        }


        // SHA384 //

        public string SHA384_hash(string data)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return BitConverter.ToString(Hash(new SHA384Managed(), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string SHA384_bin(string dataBase64Encoded)
        {
            return Convert.ToBase64String(Hash(new SHA384Managed(), Convert.FromBase64String(dataBase64Encoded)));
        }

        public string SHA384_HMAC_hash(string data, string key)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return BitConverter.ToString(HMAC(new HMACSHA384(utf8.GetBytes(key)), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string SHA384_HMAC_bin(string dataBase64Encoded, string keyBase64Encoded)
        {
            return Convert.ToBase64String(HMAC(new HMACSHA384(Convert.FromBase64String(keyBase64Encoded)), Convert.FromBase64String(dataBase64Encoded)));
        }


        // SHA512 //

        public string SHA512_hash(string data)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return BitConverter.ToString(Hash(new SHA512Managed(), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string SHA512_bin(string dataBase64Encoded)
        {
            return Convert.ToBase64String(Hash(new SHA512Managed(), Convert.FromBase64String(dataBase64Encoded)));
        }

        public string SHA512_HMAC_hash(string data, string key)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return BitConverter.ToString(HMAC(new HMACSHA512(utf8.GetBytes(key)), utf8.GetBytes(data))).Replace("-", "").ToLower();
        }

        public string SHA512_HMAC_bin(string dataBase64Encoded, string keyBase64Encoded, string plainPrefix = "")
        {
            byte[] binPrefix = Encoding.UTF8.GetBytes(plainPrefix);
            // Unlike SHA256_bin, the prefix is joined to the front of the data before the HMAC, so
            // it changes the digest itself.
            return Convert.ToBase64String(HMAC(new HMACSHA512(Convert.FromBase64String(keyBase64Encoded)), binPrefix.Concat(Convert.FromBase64String(dataBase64Encoded)).ToArray()));
        }


        #endregion

    }
}
