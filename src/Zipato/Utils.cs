/*
 * Builds a login token by hashing the password with SHA-1 via PCLCrypto, putting the nonce in
 * front of that hex digest, and hashing the combined string again.
 */
using System;

namespace ZipaTenant.Zipato
{
    internal static class Utils
    {
        internal static string GetToken(string password, string nonce)
        {
            return CalculateSha1Hash($"{nonce}{CalculateSha1Hash(password)}");
        }


        private static string CalculateSha1Hash(string input)
        {
            var sha1 = PCLCrypto.WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(PCLCrypto.HashAlgorithm.Sha1);

            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] hashedBytes = sha1.HashData(inputBytes);

            // Convert the byte array to hexadecimal string

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < hashedBytes.Length; i++)
            {
                // "x2" gives two lowercase hex digits per byte, so byte 10 becomes "0a" and the
                // 20-byte digest becomes 40 characters.
                sb.Append(hashedBytes[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
