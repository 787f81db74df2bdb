/*
 * Encrypts text to Base64 TripleDES ciphertext and decrypts it back. Both directions get their
 * cipher from CreateProvider, so key, mode and padding agree. A string round-trips only when the
 * same useHashing flag is passed both ways.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Reversible encryption of the passwords kept in the user store (TripleDES, ECB, PKCS7,
    /// Base64 text). With useHashing the key is the MD5 hash of the key text.
    /// </summary>
    public static class EncryptDecrypt
    {
        private const string Key = "Prinetix-OmegaLumG-Users";

        public static string EncryptString(string plainText, bool useHashing)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            using (TripleDESCryptoServiceProvider tdes = CreateProvider(useHashing))
            using (ICryptoTransform transform = tdes.CreateEncryptor())
            {
                // PKCS7 always adds at least one byte and pads to the next multiple of 8. For
                // example, 5 UTF-8 bytes give 8 bytes of ciphertext, and 8 give 16, which Base64
                // turns into 24 characters.
                byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
                return Convert.ToBase64String(result, 0, result.Length);
            }
        }

        public static string DecryptString(string cipherText, bool useHashing)
        {
            // Text that is not valid Base64 throws FormatException here, before any decryption.
            byte[] data = Convert.FromBase64String(cipherText);
            using (TripleDESCryptoServiceProvider tdes = CreateProvider(useHashing))
            using (ICryptoTransform transform = tdes.CreateDecryptor())
            {
                byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
                return Encoding.UTF8.GetString(result);
            }
        }

        private static TripleDESCryptoServiceProvider CreateProvider(bool useHashing)
        {
            byte[] key;
            if (useHashing)
            {
                using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
                {
                    key = md5.ComputeHash(Encoding.UTF8.GetBytes(Key));
                }
            }
            else
            {
                // Unhashed, the key text's UTF-8 bytes are the key itself, so they must have a
                // length TripleDES accepts (16 or 24 bytes), or setting Key throws.
                key = Encoding.UTF8.GetBytes(Key);
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = key;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }
    }
}
