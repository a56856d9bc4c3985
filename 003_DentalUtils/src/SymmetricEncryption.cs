/*
 * Provides one shared AES-CBC instance with PKCS7 padding, whose key and IV are Base64-decoded
 * from the character fields when the instance is built. The byte methods lock on the key object
 * around each engine call. The string methods wrap them with ASCII encoding and Base64 text.
 */
using Dental.Utils.Core;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace Dental.Utils
{
    [Singleton]
    public class SymmetricEncryption
    {
        private readonly IBuffer _iv;

        /// <summary>
        /// Joined into a string and Base64-decoded in the constructor; the same IV is passed to
        /// every Encrypt and Decrypt call.
        /// </summary>
        private readonly char[] _ivChars = "BASE64_IV_PLACEHOLDER".ToCharArray();

        private readonly CryptographicKey _key;

        private readonly char[] _keyChars = "BASE64_KEY_PLACEHOLDER".ToCharArray();

        private SymmetricEncryption()
        {
            var _key = string.Join(string.Empty, _keyChars);
            var _iv = string.Join(string.Empty, _ivChars);


            // With PKCS7 padding the output rounds up to the next 16-byte block, for example 5
            // bytes become 16 and 16 bytes become 32.
            var _provider = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);

            var _keyBytes = Convert.FromBase64String(_key);
            var _cryptKey = _keyBytes.AsBuffer();

            this._key = _provider.CreateSymmetricKey(_cryptKey);

            var _ivBytes = Convert.FromBase64String(_iv);
            this._iv = _ivBytes.AsBuffer();
        }

        public byte[] Encrypt(byte[] input)
        {
            lock (_key)
            {
                var _inBytes = input.AsBuffer();
                var _outBytes = CryptographicEngine.Encrypt(_key, _inBytes, _iv);
                return _outBytes.ToArray();
            }
        }

        public byte[] Decrypt(byte[] input)
        {
            lock (_key)
            {
                try
                {
                    var _inBytes = input.AsBuffer();
                    var _outBytes = CryptographicEngine.Decrypt(_key, _inBytes, _iv);
                    return _outBytes.ToArray();
                }
                catch (Exception _e)
                {
                    RunningLog.Instance.LogException(_e);
                    throw;
                }
            }
        }

        public string EncryptString(string s)
        {
            // ASCII turns each non-ASCII character into '?' before encryption, so such text does
            // not round-trip.
            var _inputBytes = Encoding.ASCII.GetBytes(s);
            var _cipherBytes = Encrypt(_inputBytes);
            return Convert.ToBase64String(_cipherBytes);
        }

        /// <summary>
        /// Returns null for bad Base64 or failed decryption; a decryption failure has already been
        /// logged once inside Decrypt.
        /// </summary>
        public string? DecryptString(string s)
        {
            try
            {
                var _inputBytes = Convert.FromBase64String(s);
                var _cipherBytes = Decrypt(_inputBytes);
                return Encoding.ASCII.GetString(_cipherBytes);
            }
            catch (Exception _e)
            {
                RunningLog.Instance.LogException(_e);
                return null;
            }
        }

        public static SymmetricEncryption Instance => Nested.SingletonInstance;

        /// <summary>
        /// The empty static constructor stops early type initialisation, so the instance is built
        /// on the first access to Instance.
        /// </summary>
        private class Nested
        {
            static Nested()
            {

            }

            internal static readonly SymmetricEncryption SingletonInstance = new();
        }
    }
}
