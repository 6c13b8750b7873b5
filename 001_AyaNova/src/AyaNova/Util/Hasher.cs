using System;
using System.Security.Cryptography;
using System.Text;

namespace AyaNova.Util
{
    /// <summary>
    /// Password hashing and random values.
    /// </summary>
    internal static class Hasher
    {
        private const int SALT_BYTES = 32;
        private const int HASH_BYTES = 32;
        private const int ITERATIONS = 10000;

        /// <summary>
        /// New random salt as a 64 character hex string (also used wherever a random secret or id
        /// is needed).
        /// </summary>
        internal static string GenerateSalt()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(SALT_BYTES));
        }

        /// <summary>
        /// PBKDF2 (SHA-256) hash of the password with the salt, as a hex string. The same inputs
        /// always give the same result, so a login compares hashes.
        /// </summary>
        internal static string hash(string salt, string password)
        {
            var bytes = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? string.Empty), Encoding.UTF8.GetBytes(salt ?? string.Empty), ITERATIONS, HashAlgorithmName.SHA256, HASH_BYTES);
            return Convert.ToHexString(bytes);
        }

        /// <summary>
        /// Random string of letters and digits (reset codes and the like).
        /// </summary>
        internal static string GetRandomAlphanumericString(int length)
        {
            return RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length);
        }
    }
}
