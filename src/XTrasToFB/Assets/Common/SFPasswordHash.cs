/*
 * Derives a PBKDF2 hash (Rfc2898DeriveBytes, HMAC-SHA1 by default) of a password with a
 * caller-supplied salt and formats it as "iterations:base64(salt):base64(hash)". CreateSalt
 * supplies 24 random bytes from a cryptographic RNG.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SFBackEnd.App_Start
{
    public class SFPasswordHash
    {
        private const int SaltByteSize = 24;
        private const int HashByteSize = 24;
        /// <summary>
        /// 1,300,000 iterations make each CreateHash call costly.
        /// </summary>
        private const int Pbkdf2Iterations = 1300000;

        /// <summary>
        /// Positions of the fields after splitting the hash string on ':': iterations at 0, salt at
        /// 1, hash at 2.
        /// </summary>
        private const int IterationIndex = 0;
        private const int SaltIndex = 1;
        private const int Pbkdf2Index = 2;


        public static string CreateHash(byte[] salt, string password)
        {
            var hash = PBKDF2(password, salt, Pbkdf2Iterations, HashByteSize);
            // The iteration count is part of the string, so a stored hash records the cost it was
            // made with.
            return Pbkdf2Iterations + ":" +
                Convert.ToBase64String(salt) + ":" +
                Convert.ToBase64String(hash);
        }


        private static byte[] PBKDF2(string password, byte[] salt, Int32 iterations, Int32 outputBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt) { IterationCount = iterations })
            {
                return pbkdf2.GetBytes(outputBytes);
            }
        }

        public static byte[] CreateSalt()
        {
            var csprng = new RNGCryptoServiceProvider();
            var salt = new byte[SaltByteSize];
            csprng.GetBytes(salt);
            return salt;
        }
    }

}
