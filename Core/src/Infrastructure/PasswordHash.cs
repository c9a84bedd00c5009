/*
 * Turns a password into a salted PBKDF2 string and checks a password against a stored one; both
 * paths get the key from Derive.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Core.Infrastructure
{
    /// <summary>
    /// Salted PBKDF2 (HMAC-SHA256) password hashes, stored as "iterations.salt.hash" (base64).
    /// A password stored before, as unsalted MD5 in upper-case hex, is still checked.
    /// </summary>
    public static class PasswordHash
    {
        /// <summary>
        /// Written into each hash, so changing it affects only new hashes; Check reads the count
        /// back from the stored string.
        /// </summary>
        private const int Iterations = 10000;

        public static string Hash(string password)
        {
            var salt = new byte[16];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }
            return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(Derive(password, salt, Iterations))}";
        }

        public static bool Check(string password, string hashedPassword)
        {
            var parts = hashedPassword?.Split('.');
            // Base64 has no dots, so a PBKDF2 string always gives three parts and MD5 hex gives
            // one. A null stored value gives null parts, lands here and returns false.
            if (parts?.Length != 3)
            {
                var md5 = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(password));
                return BitConverter.ToString(md5).Replace("-", "") == hashedPassword;
            }
            // A non-numeric count or bad base64 throws rather than returning false.
            return Convert.ToBase64String(Derive(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0]))) == parts[2];
        }

        private static byte[] Derive(string password, byte[] salt, int iterations)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(32);
            }
        }
    }
}
