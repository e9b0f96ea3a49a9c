/*
 * Encrypts and decrypts short strings with RSA, using keys held as XML key strings.
 * GenerateNewKeyPair yields the private and public strings from one key; Encrypt takes the public
 * one and Decrypt the private one. Encrypt reverses the ciphertext bytes before Base64 encoding
 * and Decrypt reverses them back, so both sides must use this same byte order.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Fenrotor.Text;

namespace Fenrotor.Security.Cryptography
{
    public class AsymmetricStringCrypt
    {
        private AsymmetricStringCrypt()
        {
        }

        public static void GenerateNewKeyPair(int bitStrengthKeySize, out string privateKey, out string publicKey) {
            RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(bitStrengthKeySize);
            privateKey = rsaCsp.ToXmlString(true);
            publicKey = rsaCsp.ToXmlString(false);
        }

        public static string Encrypt(string decryptedData, string publicKey) {
            if (string.IsNullOrEmpty(decryptedData)) return "";
                using (RSACryptoServiceProvider f = new RSACryptoServiceProvider()) {
                    f.FromXmlString(publicKey);
                    byte[] bytes = Encoding.UTF8.GetBytes(decryptedData);
                    // Passing false chooses PKCS#1 v1.5 padding, so the UTF-8 bytes must fit in
                    // one block: with a 2048-bit key, at most 256 − 11 = 245 bytes.
                    byte[] rgb = f.Encrypt(bytes, false);
                    Array.Reverse(rgb);
                    return Convert.ToBase64String(rgb);
                }
        }

        public static string Decrypt(string encryptedData, string privateKey) {
            if (string.IsNullOrEmpty(encryptedData)) return "";

                using (RSACryptoServiceProvider f = new RSACryptoServiceProvider()) {
                    f.FromXmlString(privateKey);
                    byte[] asym = Convert.FromBase64String(encryptedData.RepairBase64String());
                    Array.Reverse(asym);
                    var dataBytes = f.Decrypt(asym, false);
                    return Encoding.UTF8.GetString(dataBytes);
                }
        }
    }
}
