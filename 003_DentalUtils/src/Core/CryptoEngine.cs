/*
 * Encrypts and decrypts app data with AES-CBC keys derived by PBKDF2 from a password, and signs or
 * verifies payloads with the RSA key of an embedded certificate. AddLicensedPackagesOverrides sets
 * the default password from the STC license and maps each licensed package folder to its module
 * key. DecryptArray and EncryptArray choose a password by matching a file path against those
 * folders, while the string Encrypt and Decrypt always use the default. The folder map is shared
 * state guarded by a lock on the dictionary itself. Until a usable STC key has been set, the
 * default password is empty and the string methods return empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dental.Utils.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;
using Dental.Utils.Portal;

namespace Dental.Utils.Core
{
    [Singleton]
    public class CryptoEngine
    {
        /// <summary>
        /// Shared by EncryptSTPArray and DecryptSTPArray; both must use the same hash and padding
        /// or a previously signed payload no longer verifies.
        /// </summary>
        public static readonly HashAlgorithmName HashAlgo = HashAlgorithmName.SHA1;
        private static readonly RSASignaturePadding Padding = RSASignaturePadding.Pkcs1;

        /// <summary>
        /// Loaded once in the private constructor from an embedded resource; its public key
        /// verifies STP payloads and its private key signs them.
        /// </summary>
        private readonly X509Certificate2 _certificate;
        /// <summary>
        /// Default password, used by the string methods and as the fallback in the array methods;
        /// empty means no STC key is available.
        /// </summary>
        private string CryptoPwd = string.Empty;
        /// <summary>
        /// Maps a package folder path to that module's key; it is read by the array methods and
        /// replaced wholesale by AddLicensedPackagesOverrides, always under lock(_pwdStorage).
        /// </summary>
        private readonly Dictionary<string, string> _pwdStorage = new();

        /// <summary>
        /// Private, so the only instance is created by Nested; a failure to load the certificate
        /// surfaces on the first read of Instance.
        /// </summary>
        private CryptoEngine()
        {
            _certificate = new X509Certificate2(
                Resources.GetUtilsAsBytes("Dental.Utils.Secrets.STPSigning.cer"));
        }

        public void AddLicensedPackagesOverrides(
            IReadOnlyList<LocalCachePackage> packages, IReadOnlyList<Dental.Utils.DataServices.License> licenses)
        {
            // Every directory that holds a licensed module must use its own module password.
            // First pass: build the map with the post-sync folder paths. Keep the built-up
            // set handy for the dictionary-update step at the end.
            var newPwdStorage = new List<Tuple<string, string>>();
            // A package is skipped at the first missing piece: no module name, no license whose
            // ModuleKey matches case-insensitively, a type other than Full or Lifetime, an empty
            // key, or no folder.
            foreach (var package in packages)
            {
                var id = package.LicensedModuleName.Value;
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }
                // If several licenses share a module key, the first in list order decides.
                var license = licenses.FirstOrDefault(lic => string.Equals(lic.ModuleKey.Value, id, StringComparison.OrdinalIgnoreCase));
                if (license == null)
                {
                    continue;
                }
                // The cloud sends the correct key only if the license is full and never expires
                if (license.LicenseType.Value != ELicenseType.Full &&
                    license.LicenseType.Value != ELicenseType.Lifetime)
                {
                    continue;
                }
                var key = license.PrivateEncryptionKey.Value;
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }
                var folder = package.Folder;
                if (folder == null)
                {
                    continue;
                }
                newPwdStorage.Add(new Tuple<string, string>(folder.Path, key));
            }

            // STC may be restricted (trial or temporarily revoked, see Pordis::login_outcome).
            // In that case, send an empty password so that the data can't be decrypted.
            var stcLicense = licenses.FirstOrDefault(
                l => string.Equals(
                         l.ModuleKey.Value,
                         EAppMode.STC.ToString(),
                         StringComparison.OrdinalIgnoreCase) &&
                     !string.IsNullOrEmpty(l.PrivateEncryptionKey.Value));
            // This is set before the lock and before the unchanged-map check, so a new STC key
            // takes effect even when the folder map stays the same.
            CryptoPwd = stcLicense?.PrivateEncryptionKey.Value ?? string.Empty;

            // The resources may be being used. We may update the dictionary only if nothing changed.
            lock (_pwdStorage)
            {
                // Check if anything to update once we get the lock
                if (_pwdStorage.Count == newPwdStorage.Count)
                {
                    // Equal counts plus every new path present with an ordinally equal key count
                    // as no change; e.g. stored {A:k1, B:k2} and new [(A,k1),(B,k2)] returns here.
                    var same = true;
                    foreach (var item in newPwdStorage)
                    {
                        if (!_pwdStorage.ContainsKey(item.Item1) ||
                            !string.Equals(_pwdStorage[item.Item1], item.Item2, StringComparison.Ordinal))
                        {
                            same = false;
                            break;
                        }
                    }
                    // Returning here also skips TriggerSlimUpdate, so unchanged licenses cause no
                    // cache refresh.
                    if (same) { return; }
                }

                // Trigger slim package update, as some modules may have been downloaded
                LocalCacheDataService.Instance.TriggerSlimUpdate();

                // Otherwise, update
                _pwdStorage.Clear();
                // Paths must be distinct in the new list, since Dictionary.Add throws on a
                // repeated key.
                foreach (var item in newPwdStorage)
                {
                    _pwdStorage.Add(item.Item1, item.Item2);
                }
            }
        }

        /// <summary>
        /// Takes Base64 ciphertext and returns UTF-8 plaintext, using CryptoPwd. Empty input, no
        /// password and any failure (invalid Base64, wrong key, bad padding) all give an empty
        /// string, so callers cannot tell a failure from empty plaintext.
        /// </summary>
        public string Decrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(CryptoPwd))
            {
                // If person is not logged in, don't even try
                return string.Empty;
            }
            try
            {
                return ToString(Decrypt(ToByteArray64(input), CryptoPwd));
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Mirrors Decrypt: the UTF-8 bytes are encrypted with CryptoPwd and returned as Base64.
        /// Empty input gives an empty string rather than ciphertext, and Decrypt maps that back to
        /// empty.
        /// </summary>
        public string Encrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(CryptoPwd))
            {
                // If person is not logged in, don't even try
                return string.Empty;
            }
            try
            {
                return ToString64(Encrypt(ToByteArray(input), CryptoPwd));
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                return string.Empty;
            }
        }

        private byte[] ToByteArray(string input)
        {
            return Encoding.UTF8.GetBytes(input ?? string.Empty);
        }

        private string ToString(byte[] input)
        {
            return Encoding.UTF8.GetString(input);
        }

        private string ToString64(byte[] input)
        {
            return Convert.ToBase64String(input);
        }

        private byte[] ToByteArray64(string input)
        {
            return Convert.FromBase64String(input ?? string.Empty);
        }

        /// <summary>
        /// Decrypts with the key of the package folder that src lies under, or with CryptoPwd if no
        /// folder matches. An empty src returns an empty array. Unlike the string methods, there is
        /// no empty-password check here, and decryption exceptions reach the caller.
        /// </summary>
        public byte[] DecryptArray(byte[] input, string src)
        {
            if (string.IsNullOrEmpty(src))
            {
                return Array.Empty<byte>();
            }
            // Check the directory against the table and pick the proper password
            var pwd = CryptoPwd;
            lock (_pwdStorage)
            {
                foreach (var item in _pwdStorage)
                {
                    // This is a plain case-insensitive string prefix test, so an entry
                    // C:\Cache\ModA also matches C:\Cache\ModAB\x. The loop has no break, so when
                    // several entries match, the one enumerated last wins, not necessarily the
                    // longest.
                    if (src.StartsWith(item.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        pwd = item.Value;
                    }
                }
            }
            return Decrypt(input, pwd);
        }

        /// <summary>
        /// Counterpart of DecryptArray, keyed by the destination path with the same selection rule,
        /// so a file written under a folder reads back with the same key while the map is
        /// unchanged.
        /// </summary>
        public byte[] EncryptArray(byte[] input, string dst)
        {
            if (string.IsNullOrEmpty(dst))
            {
                return Array.Empty<byte>();
            }
            // Check the directory against the table and pick the proper password
            var pwd = CryptoPwd;
            lock (_pwdStorage)
            {
                foreach (var item in _pwdStorage)
                {
                    if (dst.StartsWith(item.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        pwd = item.Value;
                    }
                }
            }
            return Encrypt(input, pwd);
        }

        /// <summary>
        /// The salt is the UTF-8 bytes of the resource string named user, so every password shares
        /// the same salt.
        /// </summary>
        private IBuffer GetSalt()
        {
            return CryptographicBuffer.ConvertStringToBinary(
                Resources.GetString("user"), BinaryStringEncoding.Utf8);
        }

        /// <summary>
        /// Splits a payload built by EncryptSTPArray into a 4-byte length N, an N-byte signature
        /// and the data. It returns the data if the signature verifies against the certificate's
        /// public key, otherwise null. The length is read in the machine's byte order, and input
        /// shorter than its declared lengths makes the allocation or Array.Copy throw.
        /// </summary>
        public byte[] DecryptSTPArray(byte[] input)
        {
            using var rsa = _certificate.GetRSAPublicKey();
            var hashSize = sizeof(int);
            var hashBytes = new byte[hashSize];
            Array.Copy(input, 0, hashBytes, 0, hashSize);
            var hashLength = BitConverter.ToInt32(hashBytes, 0);
            var hash = new byte[hashLength];
            Array.Copy(input, hashSize, hash, 0, hashLength);
            var dataLength = input.Length - hashSize - hashLength;
            var data = new byte[dataLength];
            Array.Copy(input, hashSize + hashLength, data, 0, dataLength);
            if (rsa.VerifyData(data, hash, HashAlgo, Padding))
            {
                return data;
            }
            return null;
        }

        /// <summary>
        /// Signs the input with the certificate's private key and prepends the signature and its
        /// length; the data itself stays unencrypted. E.g. a 256-byte signature and 10 data bytes
        /// give 4 + 256 + 10 = 270 bytes, with the data starting at offset 260.
        /// </summary>
        public byte[] EncryptSTPArray(byte[] input)
        {
            using var rsa = _certificate.GetRSAPrivateKey();
            var hash = rsa.SignData(input, HashAlgo, Padding);
            var hashBytes = BitConverter.GetBytes(hash.Length);
            var output = new byte[hashBytes.Length + hash.Length + input.Length];
            hashBytes.CopyTo(output, 0);
            hash.CopyTo(output, hashBytes.Length);
            input.CopyTo(output, hash.Length + hashBytes.Length);
            return output;
        }

        /// <summary>
        /// Lazy singleton: the nested class's static constructor runs on the first read of
        /// Instance, not when other static members of CryptoEngine are first touched.
        /// </summary>
        public static CryptoEngine Instance => Nested.SingletonInstance;

        private class Nested
        {
            internal static readonly CryptoEngine SingletonInstance;

            static Nested()
            {
                SingletonInstance = new CryptoEngine();
            }
        }

        /// <summary>
        /// Joins the two-digit UTC year and the zero-padded day of year; e.g. year digits 12 and
        /// day 45 give "12045", which parses to 12045, while year digits 07 and day 5 give 7005
        /// because int.Parse drops the leading zero.
        /// </summary>
        public int GetJulianDay()
        {
            var utcNow = DateTime.UtcNow;
            var year = utcNow.ToString("yy");
            var day = utcNow.DayOfYear.ToString("D3");
            return int.Parse(year + day); // Slight inaccuracy at the year's flip cause an 'alternative' license seat
        }

        /// <summary>
        /// Runs PBKDF2-SHA1 with 1000 iterations: 32 bytes become the AES-256 key, and a second
        /// derivation of 16 bytes, one AES block, becomes the IV. Both depend only on password and
        /// salt, so Encrypt and Decrypt rebuild the same key and IV without storing them.
        /// </summary>
        private void GenerateKeyMaterial(string password, IBuffer saltBuffer, out IBuffer keyMaterial, out IBuffer iv)
        {
            var passwordBuffer = CryptographicBuffer.ConvertStringToBinary(password, BinaryStringEncoding.Utf8);
            var kdaProvider = KeyDerivationAlgorithmProvider.OpenAlgorithm("PBKDF2_SHA1");
            var kdfParameters = KeyDerivationParameters.BuildForPbkdf2(saltBuffer, 1000);
            var keyOriginal = kdaProvider.CreateKey(passwordBuffer);
            keyMaterial = CryptographicEngine.DeriveKeyMaterial(keyOriginal, kdfParameters, 32);

            var ivOriginal = kdaProvider.CreateKey(passwordBuffer);
            iv = CryptographicEngine.DeriveKeyMaterial(ivOriginal, kdfParameters, 16);
        }

        private byte[] Decrypt(byte[] input, string password)
        {
            CryptographicBuffer.CopyToByteArray(Decrypt(
                CryptographicBuffer.CreateFromByteArray(input), password), out byte[] output);
            return output;
        }

        /// <summary>
        /// Uses AES-CBC with PKCS7 padding; a wrong password usually shows up as a padding failure
        /// thrown by CryptographicEngine.Decrypt.
        /// </summary>
        private IBuffer Decrypt(IBuffer input, string password)
        {
            var salt = GetSalt();
            if (salt == null)
            {
                throw new Exception("Out of salt!");
            }
            GenerateKeyMaterial(password, salt, out var keyComponent, out var ivComponent);
            var algo = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);
            var key = algo.CreateSymmetricKey(keyComponent);
            return CryptographicEngine.Decrypt(key, input, ivComponent);
        }

        private byte[] Encrypt(byte[] input, string password)
        {
            CryptographicBuffer.CopyToByteArray(Encrypt(
                CryptographicBuffer.CreateFromByteArray(input), password), out byte[] output);
            return output;
        }

        private IBuffer Encrypt(IBuffer input, string password)
        {
            var salt = GetSalt();
            if (salt == null)
            {
                throw new Exception("Out of salt!");
            }
            GenerateKeyMaterial(password, salt, out var keyComponent, out var ivComponent);
            var algo = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);
            var key = algo.CreateSymmetricKey(keyComponent);
            return CryptographicEngine.Encrypt(key, input, ivComponent);
        }

        /// <summary>
        /// Moves ciphertext to a new password in one step: it decrypts with keys from oldPassword,
        /// then encrypts with keys from newPassword under the same salt. Nothing is caught, so a
        /// wrong oldPassword throws.
        /// </summary>
        public byte[] Recrypt(byte[] input, string oldPassword, string newPassword)
        {
            CryptographicBuffer.CopyToByteArray(Recrypt(
                CryptographicBuffer.CreateFromByteArray(input), oldPassword, newPassword), out byte[] output);
            return output;
        }

        private IBuffer Recrypt(IBuffer input, string oldPassword, string newPassword)
        {
            var salt = GetSalt();
            if (salt == null)
            {
                throw new Exception("Out of salt!");
            }
            GenerateKeyMaterial(oldPassword, salt, out var keyComponentOld, out var ivComponentOld);
            var algoOld = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);
            var keyOld = algoOld.CreateSymmetricKey(keyComponentOld);
            var decrypted = CryptographicEngine.Decrypt(keyOld, input, ivComponentOld);
            GenerateKeyMaterial(newPassword, salt, out var keyComponentNew, out var ivComponentNew);
            var algoNew = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7);
            var keyNew = algoNew.CreateSymmetricKey(keyComponentNew);
            return CryptographicEngine.Encrypt(keyNew, decrypted, ivComponentNew);
        }
    }
}
