// Stand-in for the PCLCrypto package (not served here): hashing hands on to System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum HashAlgorithm { Sha1 }

    public static class WinRTCrypto
    {
        public static HashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();
    }

    public class HashAlgorithmProviderFactory
    {
        /// <summary>
        /// Always SHA-1, whatever is asked, unlike PCLCrypto's per-algorithm providers.
        /// </summary>
        public HashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm) => new HashAlgorithmProvider();
    }

    public class HashAlgorithmProvider
    {
        public byte[] HashData(byte[] data)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(data);
            }
        }
    }
}
