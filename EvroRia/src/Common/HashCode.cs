/*
 * Builds hash codes by chaining extension calls on an int, starting from InitialHash and folding
 * in one value per call.
 */
using System;

namespace EvroRia.Common
{
    public static class HashCode
    {
        public static readonly int InitialHash = 17;

        private static int Hash<T>(int code, T value)
        {
            int valueHashCode = 0;
            if (value != null)
            {
                valueHashCode = value.GetHashCode();
            }
            // For example, 17.HashWith(5) gives 17*37+5 = 634. A null value adds 0, so it still
            // shifts the hash by the multiply.
            code = (code * 37) + valueHashCode;
            return code;
        }

        public static int HashWith<T>(this int code, T value)
        {
            return Hash(code, value);
        }
    }
}
