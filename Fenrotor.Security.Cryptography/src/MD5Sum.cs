/*
 * Hashes bytes or UTF-8 text with MD5 and returns the 16-byte digest as 32 lowercase hex
 * characters, the form the string-encryption classes turn into keys.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Fenrotor.Security.Cryptography
{
    public class MD5Sum
    {
        public MD5Sum()
        {
        }

        public String ComputeSum(byte[] data)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            var md5HashValue = md5.ComputeHash(data);

            // Convert byte array to hex string
            return BitConverter.ToString(md5HashValue).Replace("-", "").ToLower();
        }

        public String ComputeSum(string data)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // Encoding.UTF8.GetBytes throws on a null string, so null input is not hashed as empty
            // text.
            var md5HashValue = md5.ComputeHash(Encoding.UTF8.GetBytes(data));

            // Convert byte array to hex string
            return BitConverter.ToString(md5HashValue).Replace("-", "").ToLower();
        }
    }
}
