using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;

using Dental.Utils.Core.IO;

namespace Dental.Utils.Logic
{
   /// <summary>
   /// Represents a SHA-256 hash value optimized for pay-per-use applications.
   /// Provides a hash representation with unique key generation capabilities.
   /// </summary>
   /// <remarks>
   /// This class encapsulates a 256-bit SHA-256 hash that can be used as a unique key
   /// for pay-per-use activations. The hash can be generated from various sources including
   /// files, strings, byte arrays, and user-specific identifiers.
   /// 
   /// Disposal: Implements IDisposable to securely clear the hash from memory.
   /// </remarks>
   public class PayPerUseHash: IDisposable
   {
      // ▒▒▒▒▒▒▒▒▒▒▒▒  fields  ▒▒▒▒▒▒▒▒▒▒▒▒ //
      /// <summary>
      /// Private field storing the 32-byte SHA-256 hash value in binary format.
      /// </summary>
      private byte[] _byteValue;

      // ▒▒▒▒▒▒▒▒▒▒▒▒  helper  ▒▒▒▒▒▒▒▒▒▒▒▒ //
      /// <summary>Gets the length of this instance.</summary>
      /// <value>The length of this instance.</value>
      private int ByteLength => _byteValue.Length;

      // ▒▒▒▒▒▒▒▒▒▒▒▒  getter  ▒▒▒▒▒▒▒▒▒▒▒▒ //
      /// <summary>
      /// Gets the SHA-256 hash as a copy of the binary data.
      /// Returns a new byte array each time to ensure immutability.
      /// </summary>
      /// <value>A 32-byte array containing the SHA-256 hash.</value>
      public byte[] AsBytes => [.. _byteValue]; // Return a copy to ensure immutability

      /// <summary>
      /// Gets the SHA-256 hash as a Base64-encoded string.
      /// Computed on-demand to avoid unnecessary string allocations.
      /// </summary>
      /// <value>A Base64 string representation of the SHA-256 hash.</value>
      /// <remarks>
      /// Base64 encoding is used for human-readable representation and storage in text formats.
      /// This property is useful for logging, debugging, and serialization scenarios.
      /// </remarks>
      public string AsString => Convert.ToBase64String(_byteValue);

      // ▒▒▒▒▒▒▒▒▒▒▒▒  Obj  ▒▒▒▒▒▒▒▒▒▒▒▒ //
      /// <summary>
      /// Initializes a new instance of the PayPerUseHash class with the specified hash value.
      /// </summary>
      /// <param name="value">A 32-byte array containing the SHA-256 hash value.</param>
      /// <exception cref="ArgumentNullException">Thrown when value is null.</exception>
      private PayPerUseHash(byte[] value)
      {
         // Stores the given array itself, without copying; every factory passes a freshly computed
         // hash that nobody else holds.
         ArgumentNullException.ThrowIfNull(value);

         _byteValue = value;
      }

      /// <summary>
      /// Creates a new PayPerUseHash instance from the contents of the specified LTS file.
      /// </summary>
      /// <param name="file">The LTS file whose contents will be hashed using SHA-256.</param>
      /// <returns>A task representing the asynchronous operation.</returns>
      public static async Task<PayPerUseHash> FromFileAsync(LTSFile file) => new(SHA256.HashData(await DataStorage.ReadAsBinaryRawAsync(file)));

      /// <summary>
      /// Creates a new PayPerUseHash instance from the specified UTF-8 encoded string.
      /// </summary>
      /// <param name="text">The string to hash using SHA-256.</param>
      /// <returns>A new PayPerUseHash instance representing the hash of the input string.</returns>
      public static PayPerUseHash FromString(string text) => new(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text)));

      /// <summary>
      /// Creates a new PayPerUseHash instance from the specified byte array.
      /// </summary>
      /// <param name="value">The byte array to hash using SHA-256.</param>
      /// <returns>A new PayPerUseHash instance representing the hash of the input byte array.</returns>
      public static async Task<PayPerUseHash> FromByteArray(byte[] value) => new(SHA256.HashData(value));

      /// <summary>
      /// Creates a new PayPerUseHash instance from the current user's security identifier (SID).
      /// </summary>
      /// <returns>A new PayPerUseHash instance representing the SHA-256 hash of the current user's SID.</returns>
      public static PayPerUseHash FromUserSID()
      {
         // Both the identity and its User SID are checked, so a missing SID throws
         // InvalidOperationException instead of hashing an empty buffer.
         WindowsIdentity identity = WindowsIdentity.GetCurrent();

         if (identity == null)
         {
            throw new InvalidOperationException("WindowsIdentity is not available");
         }

         SecurityIdentifier userSID = identity.User;

         if (userSID == null)
         {
            throw new InvalidOperationException("User SID is not available");
         }

         // BinaryLength sizes the buffer exactly to the SID, so only SID bytes are hashed and the
         // digest depends on the SID alone.
         byte[] sidBytes = new byte[userSID.BinaryLength];

         userSID.GetBinaryForm(sidBytes, offset: 0);

         // Only the 32-byte digest is kept; the raw SID bytes are never stored in the instance.
         return new(SHA256.HashData(sidBytes));
      }

      // ▒▒▒▒▒▒▒▒▒▒▒▒  Methods  ▒▒▒▒▒▒▒▒▒▒▒▒ //
      public void CombineWith(params PayPerUseHash[] otherHashes)
      {
         // Validate inputs
         ArgumentNullException.ThrowIfNull(otherHashes);

         // An empty list is rejected rather than treated as a no-op.
         if (otherHashes.Length == 0)
         {
            throw new ArgumentException("At least one hash is required", nameof(otherHashes));
         }

         // Create result array, I need a working copy
         var result = _byteValue.ToArray();

         // XOR with other hashes
         for (var i = 0; i < otherHashes.Length; i++)
         {

            // All hashes must be of the same length
            var other = otherHashes[i]._byteValue;

            // Every factory yields SHA-256 output, so lengths normally match at 32 bytes. The
            // check keeps the XOR inside bounds; a mismatch throws before _byteValue is changed.
            if (ByteLength != other.Length)
            {
               throw new ArgumentException("All hashes must be of the same length");
            }

            for (int j = 0; j < ByteLength; j++)
            {
               // XOR is order-independent, and combining with the same hash twice cancels it out,
               // e.g. A ^ B ^ B == A.
               result[j] ^= other[j];
            }
         }

         // Swaps in the result only after all inputs pass, so a thrown exception leaves the
         // instance unchanged.
         _byteValue = result;
      }

      public void Dispose()
      {
         if (_byteValue == null)
         {
            return;
         }

         // Zeroes the bytes in place but keeps the array. After Dispose, AsBytes and AsString
         // return all-zero data instead of throwing.
         Array.Clear(_byteValue, 0, ByteLength);
      }
   }
}
