/*
 * Hashes passwords with SHA-256, encrypts and decrypts short strings with Triple DES, and builds
 * random passwords from a cryptographic random source. Encrypt and Decrypt get their cipher from
 * the same CreateCipher, so a value decrypts only under the key string it was encrypted with. Each
 * Crypto method rethrows any failure as a plain Exception whose message joins the declaring class
 * name, the method name and the original message.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace GalsaRel.Utils.Security
{
    /// <summary>
    /// Password hashing and the symmetric encryption of short values (tokens, keys).
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// The stored form of a password: SHA-256 of its UTF-8 bytes, lowercase hex
        /// </summary>
        public static string EncryptPassword(string password)
        {
            try
            {
                using (SHA256 sha = SHA256.Create())
                {
                    // A null password is hashed as the empty string, so null and "" give the same
                    // stored value.
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
                    StringBuilder sb = new StringBuilder(hash.Length * 2);
                    foreach (byte b in hash)
                    {
                        // Two lowercase hex digits per byte turn the 32-byte hash into a
                        // 64-character string, so stored values compare only in this lowercase
                        // form.
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Encrypts value with 3DES under the MD5 hash of key; base64 (URL-safe when urlSafe is true)
        /// </summary>
        public static string Encrypt(string key, string value, bool urlSafe)
        {
            try
            {
                // The key derivation and cipher settings come only from CreateCipher, which
                // Decrypt also uses, so changing it makes values already encrypted unreadable.
                using (TripleDES des = CreateCipher(key))
                using (ICryptoTransform transform = des.CreateEncryptor())
                {
                    // A null value encrypts as the empty string, and PKCS7 still adds a full
                    // 8-byte block, so "" gives 8 bytes and 12 base64 characters.
                    byte[] data = Encoding.UTF8.GetBytes(value ?? "");
                    string result = Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
                    // Only '+' and '/' are swapped; the trailing '=' padding is kept.
                    return urlSafe ? result.Replace('+', '-').Replace('/', '_') : result;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public static string Decrypt(string key, string value, bool urlSafe)
        {
            try
            {
                if (urlSafe)
                {
                    // Standard base64 never contains '-' or '_', so this swap leaves it unchanged,
                    // but a URL-safe value decoded with urlSafe false fails in FromBase64String.
                    value = value.Replace('-', '+').Replace('_', '/');
                }
                using (TripleDES des = CreateCipher(key))
                using (ICryptoTransform transform = des.CreateDecryptor())
                {
                    byte[] data = Convert.FromBase64String(value);
                    // A wrong key or altered text usually fails the PKCS7 padding check here, and
                    // that failure leaves as the wrapped Exception.
                    return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        static TripleDES CreateCipher(string key)
        {
            TripleDES des = TripleDES.Create();
            using (MD5 md5 = MD5.Create())
            {
                // MD5 gives 16 bytes, which TripleDES takes as a two-part key with the first 8
                // bytes reused as the third; a null key is hashed as the empty string.
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            }
            // ECB uses no IV, so the same key and value always give the same ciphertext, and
            // Decrypt needs nothing stored beside it.
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }
    }

    /// <summary>
    /// Random passwords and tokens
    /// </summary>
    public class PassGen
    {
        /// <summary>
        /// 33 characters: the letters without 'l' and the digits 2 to 9.
        /// </summary>
        const string Lowercase = "abcdefghijkmnopqrstuvwxyz23456789";

        /// <summary>
        /// A random string of lowercase letters and digits
        /// </summary>
        public string GenPassLowercase(int length)
        {
            // A negative length throws when this array is made; zero gives an empty string.
            byte[] random = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            StringBuilder sb = new StringBuilder(length);
            foreach (byte b in random)
            {
                // Each random byte picks a character by its remainder mod 33; for example byte 200
                // gives 200 % 33 = 2, the letter 'c'.
                sb.Append(Lowercase[b % Lowercase.Length]);
            }
            return sb.ToString();
        }
    }
}
