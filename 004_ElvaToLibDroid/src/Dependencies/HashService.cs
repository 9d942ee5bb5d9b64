/*
 * Turns a string into the lowercase hexadecimal MD5 digest of its UTF-8 bytes, and returns null
 * for null or empty input.
 */
using ElvaTo.Interfaces;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class HashService : IHashService
    {
        public string Hash(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }
            // Use input string to calculate MD5 hash
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "x2" writes each byte as two lowercase hex digits with a leading zero, so a
                    // byte of 10 becomes "0a" and the 16-byte digest always yields 32 characters.
                    sb.Append(hashBytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
