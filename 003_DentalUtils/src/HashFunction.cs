using System;
using System.IO;
using System.Security.Cryptography;

namespace Dental.Utils
{
	/// <summary>
	/// SHA-256 helpers returning the hash as uppercase hex with no separators, 64 characters for 32
	/// bytes.
	/// </summary>
	public static class HashFunction
	{
		/// <summary>
		/// A single shared hasher instance is used, so each call holds a lock on it while hashing.
		/// </summary>
		private static readonly SHA256 Hasher = SHA256.Create();

		public static string Hash(Stream stream)
		{
			// although practically thread-safe, it's said the HashAlgorithm implementation might not be thread safe
			lock (Hasher)
			{
				// The stream is read from its current position to its end.
				return BitConverter.ToString(Hasher.ComputeHash(stream)).Replace("-", "");
			}
		}

		public static string Hash(byte[] content)
		{
			// although practically thread-safe, it's said the HashAlgorithm implementation might not be thread safe
			lock (Hasher)
			{
				return BitConverter.ToString(Hasher.ComputeHash(content)).Replace("-", "");
			}
		}
	}
}
