/*
 * Builds a random password of the requested length, drawing each character from allowedChars with
 * a cryptographic random generator.
 */
using System;
using System.Security.Cryptography;

namespace Fenrotor.Security.Cryptography
{
    public class Password
    {
        private Password()
        {
        }

        public static string CreateRandomPassword(int passwordLength)
        {
            string allowedChars = "ぷちぴけちくちんぐぴーぴーぺぺぱんぱん";
            byte[] randomBytes = new byte[4];
          
            char[] chars = new char[passwordLength];
            int allowedCharCount = allowedChars.Length;

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                for (int i = 0; i < passwordLength; i++)
                {
                    rng.GetBytes(randomBytes);
                    // Each 4-byte draw is read as an unsigned value and reduced modulo the set
                    // size; if the set held 20 characters, a value of 45 would pick index 5.
                    chars[i] = allowedChars[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)allowedCharCount)];
                }
            }
         
            return new string(chars);
        }
    }
}
