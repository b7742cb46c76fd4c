/*
 * Combines two hash codes into one and supplies a random seed, fixed for the whole process.
 */
using System;

namespace System.Numerics.Hashing;

internal static class HashHelpers
{
    public static readonly int RandomSeed = Guid.NewGuid().GetHashCode();

    public static int Combine(int h1, int h2)
    {
        // Rotates h1 left by five bits. For example, h1 = 1 gives 32, and the result is then (32 +
        // 1) ^ h2, which is 33 ^ h2.
        uint rotated = ((uint)h1 << 5) | ((uint)h1 >> 27);
        return ((int)rotated + h1) ^ h2;
    }
}
