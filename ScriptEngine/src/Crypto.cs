/*
 * Encrypts and decrypts strings with AES, turning text into Base64 ciphertext and back. Both
 * methods derive the same 16-byte key from a fixed passphrase and the caller's salt, so a string
 * only decrypts with the salt used to encrypt it. Any exception inside either method is caught and
 * reported as an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ScriptEngine
{
    public static class Crypto
    {
        /// <summary>
        /// These are the UTF-8 bytes of the passphrase; both methods decode them back to a string
        /// before key derivation.
        /// </summary>
        private static readonly byte[] _IVa = Encoding.UTF8.GetBytes("CRYPTO_PASSPHRASE_PLACEHOLDER");

        public static string Encrypt(this string text, string salt)
        {
            try
            {
                using (Aes aes = new AesManaged())
                {
                    // PBKDF2 runs over the passphrase and the salt. The salt's UTF-8 form must be
                    // at least 8 bytes, or the constructor throws and the catch returns empty.
                    Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(_IVa, 0, _IVa.Length), Encoding.UTF8.GetBytes(salt));
                    aes.Key = deriveBytes.GetBytes(16);
                    // Decrypt sets the IV the same way, and key and IV must match between the two
                    // methods for decryption to work.
                    aes.IV = aes.Key;
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            byte[] data = Encoding.UTF8.GetBytes(text);
                            cryptoStream.Write(data, 0, data.Length);
                            // Pads and writes the last block explicitly; the later Dispose closes
                            // the MemoryStream, and ToArray still works on a closed MemoryStream.
                            cryptoStream.FlushFinalBlock();
                        }
                        byte[] encrypted = memoryStream.ToArray();
                        return Convert.ToBase64String(encrypted);
                    }
                }
            }
            catch
            {
                // Null text also ends here, because encoding a null string throws.
                return string.Empty;
            }
        }

        public static string Decrypt(this string text, string salt)
        {
            try
            {
                using (Aes aes = new AesManaged())
                {
                    Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(_IVa, 0, _IVa.Length), Encoding.UTF8.GetBytes(salt));
                    aes.Key = deriveBytes.GetBytes(16);
                    aes.IV = aes.Key;
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            byte[] data = Convert.FromBase64String(text);
                            cryptoStream.Write(data, 0, data.Length);
                            // Flush leaves the final block pending; leaving the using block
                            // disposes the CryptoStream, which completes that block before ToArray
                            // runs.
                            cryptoStream.Flush();
                        }
                        byte[] decrypted = memoryStream.ToArray();
                        return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
                    }
                }
            }
            catch
            {
                // Reached on malformed Base64, a salt that is too short, or, usually, a wrong salt
                // whose padding check fails. An empty result can therefore mean failure as well as
                // empty plaintext.
                return string.Empty;
            }
        }
    }
}
