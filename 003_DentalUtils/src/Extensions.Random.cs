/*
 * Draws a random BigInteger below the bound by reducing a random unsigned byte string modulo that
 * bound.
 */
using System;
using System.Numerics;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>A random whole number in [0, maxExclusive).</summary>
        public static BigInteger NextBigInteger(this Random random, BigInteger maxExclusive)
        {
            // The eight extra bytes make the drawn number far larger than the bound, so the modulo
            // favours low results only slightly.
            var bytes = new byte[maxExclusive.GetByteCount(isUnsigned: true) + 8];
            random.NextBytes(bytes);
            // A zero bound throws DivideByZeroException here.
            return new BigInteger(bytes, isUnsigned: true) % maxExclusive;
        }
    }
}
