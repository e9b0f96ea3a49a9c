/*
 * Encrypts and decrypts strings with Triple DES in ECB mode and zero padding, exchanging Base64
 * text. Encrypt and Decrypt turn a secret into a 24-byte key, the ASCII bytes of the first 24 hex
 * characters of its MD5 sum, so one secret always gives one key; the FixedKey variants take key
 * bytes directly.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Fenrotor.Text;

namespace Fenrotor.Security.Cryptography
{
    public class StringCrypt
    {
        private const string InitializationVector = "00000000";
        /// <summary>
        /// Created once by the static constructor; only NewFixedKeyString draws from it.
        /// </summary>
        private static RandomNumberGenerator Rand;

        static StringCrypt()
        {
            Rand = RandomNumberGenerator.Create();
        }
        
        private StringCrypt()
        {

        }

        public static string NewFixedKeyString()
        {
            var s1 = new MD5Sum();
            byte[] randomBytes = new byte[16];
            Rand.GetBytes(randomBytes);
            // The 16 random bytes hash to 32 hex characters, cut to 24. Encrypt would hash this
            // string again, so to use it as the key itself, pass its ASCII bytes to
            // EncryptFixedKey.
            return s1.ComputeSum(randomBytes).Substring(0, 24);
        }

        private static byte[] ComputeFixedHashKey(string secretKey)
        {
            var s1 = new MD5Sum();
            secretKey = s1.ComputeSum(secretKey).Substring(0, 24);
            return Encoding.ASCII.GetBytes(secretKey);
        }

        public static string Encrypt(string decryptedData, string secretKey)
        {
            return EncryptFixedKey(decryptedData, ComputeFixedHashKey(secretKey));
        }

        public static string EncryptFixedKey(string decryptedData, byte[] fixedKey)
        {
            if (string.IsNullOrEmpty(decryptedData)) return "";
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Mode = CipherMode.ECB;
            tdes.Key = fixedKey;
            tdes.Padding = PaddingMode.Zeros;
            tdes.IV = System.Text.Encoding.ASCII.GetBytes(InitializationVector);
            byte[] plainText = Encoding.UTF8.GetBytes(decryptedData);
            // Zero padding fills out the last 8-byte block; for example, 10 UTF-8 bytes become 16
            // bytes of ciphertext.
            byte[] encryptedBytes = tdes.CreateEncryptor().TransformFinalBlock(plainText, 0, plainText.Length);
            return Convert.ToBase64String(encryptedBytes);
        }

        public static string Decrypt(string encryptedData, string secretKey)
        {
            return DecryptFixedKey(encryptedData, ComputeFixedHashKey(secretKey));
        }

        public static string DecryptFixedKey(string encryptedData, byte[] fixedKey)
        {
            if (string.IsNullOrEmpty(encryptedData)) return "";
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Mode = CipherMode.ECB;
            tdes.Key = fixedKey;
            tdes.IV = System.Text.Encoding.ASCII.GetBytes(InitializationVector);
            tdes.Padding = PaddingMode.Zeros;

            byte[] cipherText = Convert.FromBase64String(encryptedData.RepairBase64String());
            var decValue = tdes.CreateDecryptor().TransformFinalBlock(cipherText, 0, cipherText.Length);
            // Trailing NUL characters left by zero padding are trimmed, which also drops any that
            // the plaintext itself ended with.
            var retValue = System.Text.Encoding.UTF8.GetString(decValue).TrimEnd('\0');
            return retValue;
        }
    }
}
