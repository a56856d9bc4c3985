/*
 * Checks a base64 RSA signature against bytes or text, using the public key of the certificate
 * read once from the SRVSigning.cer resource. The text overload encodes to ASCII and passes the
 * bytes to the byte overload, which hashes them with SHA-1 and verifies them with PKCS#1 padding.
 * Exceptions are logged to RunningLog and reported as false rather than thrown. The single
 * instance is built the first time Instance is read, through the nested holder class.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dental.Utils.Core;

namespace Dental.Utils.Secrets
{
    [Singleton]
    public class ServerSignature
    {
        private readonly X509Certificate2 _certificate;
        public static readonly HashAlgorithmName HashAlgo = HashAlgorithmName.SHA1;
        public static readonly RSASignaturePadding Padding = RSASignaturePadding.Pkcs1;
        /// <summary>
        /// Must use the same algorithm as HashAlgo, because VerifyHash is told that name for the
        /// hash it receives and does not hash the content itself.
        /// </summary>
        private readonly SHA1 _hasher = SHA1.Create();
        /// <summary>
        /// ASCII turns each non-ASCII character into '?' before hashing, so two texts that differ
        /// only in such characters produce the same hash.
        /// </summary>
        private readonly Encoding _encoding = Encoding.ASCII;

        public static ServerSignature Instance => Nested.SingletonInstance;

        private ServerSignature()
        {
            _certificate = new X509Certificate2(Resources.GetResourceAsBytes("SRVSigning.cer"));
        }

        private static bool Verify(string signature, RSA rsa, byte[] hash)
        {
            return rsa.VerifyHash(hash, Convert.FromBase64String(signature), HashAlgo, Padding);
        }

        public bool Verify(string signature, byte[] content)
        {
            try
            {
                if (content == null || content.Length == 0|| string.IsNullOrEmpty(signature)) return false;
                using (var rsa = _certificate.GetRSAPublicKey())
                    return !string.IsNullOrEmpty(signature) && Verify(signature, rsa, _hasher.ComputeHash(content));
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex); // verification failed
                return false;
            }
        }

        public bool Verify(string signature, string content)
        {
            try
            {
                return !string.IsNullOrEmpty(content) && 
                       !string.IsNullOrEmpty(signature)  && 
                       Verify(signature, _encoding.GetBytes(content));
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex); // verification failed
                return false;
            }
        }

        private class Nested
        {
            internal static readonly ServerSignature SingletonInstance;

            static Nested()
            {
                SingletonInstance = new ServerSignature();
            }
        }
    }
}
