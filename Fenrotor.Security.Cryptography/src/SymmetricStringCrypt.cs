/*
 * Encrypts and decrypts strings with AES in CBC mode and zero padding. A secret is hashed with
 * MD5, and its 32 hex characters, taken as ASCII bytes, form a 256-bit key; NewFixedKeyString
 * yields a random string of that shape. EncryptFixedKey prepends the provider's IV to the
 * ciphertext and DecryptFixedKey splits it off again, so the Base64 output carries everything
 * needed except the key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Fenrotor.Text;

namespace Fenrotor.Security.Cryptography
{
    public class SymmetricStringCrypt
    {
        private static RandomNumberGenerator Rand;

        static SymmetricStringCrypt()
        {
            Rand = RandomNumberGenerator.Create();
        }

        private SymmetricStringCrypt()
        {

        }

        public static string NewFixedKeyString()
        {
            var s1 = new MD5Sum();
            byte[] randomBytes = new byte[16];
            Rand.GetBytes(randomBytes);
            return s1.ComputeSum(randomBytes);
        }

        private static byte[] ComputeFixedHashKey(string secretKey)
        {
            var s1 = new MD5Sum();
            secretKey = s1.ComputeSum(secretKey);
            return Encoding.ASCII.GetBytes(secretKey);
        }

        public static string Encrypt(string decryptedData, string secretKey)
        {
            return EncryptFixedKey(decryptedData, ComputeFixedHashKey(secretKey));
        }

        public static string EncryptFixedKey(string decryptedData, byte[] fixedKey)
        {
            if (string.IsNullOrEmpty(decryptedData)) return "";

            AesCryptoServiceProvider x = new AesCryptoServiceProvider();
            x.Mode = CipherMode.CBC;
            x.BlockSize = 128;
            // AES accepts 16, 24 or 32 key bytes; ComputeFixedHashKey always supplies 32. The IV
            // is not set here, so the one the provider generated is used and saved below.
            x.Key = fixedKey;
            x.Padding = PaddingMode.Zeros;

            byte[] plainText = Encoding.UTF8.GetBytes(decryptedData);
            byte[] encValue = x.CreateEncryptor().TransformFinalBlock(plainText, 0, plainText.Length);

            // The output holds 16 IV bytes followed by the ciphertext; for example, 20 UTF-8 bytes
            // pad to 32, giving 48 bytes before Base64 encoding.
            byte[] iv = new byte[16 + encValue.Length];
            Buffer.BlockCopy(x.IV, 0, iv, 0, 16);
            Buffer.BlockCopy(encValue, 0, iv, 16, encValue.Length);

            return Convert.ToBase64String(iv);
        }

        public static string Decrypt(string encryptedData, string secretKey)
        {
            return DecryptFixedKey(encryptedData, ComputeFixedHashKey(secretKey));
        }

        public static string DecryptFixedKey(string encryptedData, byte[] fixedKey)
        {
            if (string.IsNullOrEmpty(encryptedData)) return "";

            byte[] iv = Convert.FromBase64String(encryptedData.RepairBase64String());
            byte[] bIv = new byte[16];
            Buffer.BlockCopy(iv, 0, bIv, 0, 16);

            // If the input decodes to fewer than 16 bytes, this length is negative and the
            // allocation throws.
            byte[] btText = new byte[iv.Length - 16];
            Buffer.BlockCopy(iv, 16, btText, 0, iv.Length - 16);

            AesCryptoServiceProvider x = new AesCryptoServiceProvider();
            x.Mode = CipherMode.CBC;
            x.BlockSize = 128;
            x.Key = fixedKey;
            x.IV = bIv;
            x.Padding = PaddingMode.Zeros;

            byte[] decValue = x.CreateDecryptor().TransformFinalBlock(btText, 0, btText.Length);

            // Trailing NULs from zero padding are trimmed, which also removes any that the
            // plaintext ended with.
            return System.Text.Encoding.UTF8.GetString(decValue).TrimEnd('\0');
        }
    }
}
