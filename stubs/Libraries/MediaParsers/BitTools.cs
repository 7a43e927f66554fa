// Replacement for ManagedMediaHelpers' MediaParsers.BitTools: bit-level reads over a byte array,
// most significant bit first.
using System;

namespace MediaParsers
{
    public static class BitTools
    {
        /// <summary>
        /// The bitCount bits of data that start at bit firstBit (bit 0 is the top bit of data[0]),
        /// as a number.
        /// </summary>
        public static int MaskBits(byte[] data, int firstBit, int bitCount)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (bitCount < 0 || bitCount > 31 || firstBit < 0 || firstBit + bitCount > data.Length * 8)
                throw new ArgumentOutOfRangeException(nameof(bitCount));

            var value = 0;
            for (var bit = firstBit; bit < firstBit + bitCount; bit++)
            {
                value = (value << 1) | ((data[bit / 8] >> (7 - bit % 8)) & 1);
            }
            return value;
        }

        /// <summary>
        /// The first index from startIndex on where the bytes of data, under mask, equal pattern
        /// under mask; -1 when there is none.
        /// </summary>
        public static int FindBitPattern(byte[] data, byte[] pattern, byte[] mask, int startIndex)
        {
            for (var i = Math.Max(0, startIndex); i + pattern.Length <= data.Length; i++)
            {
                var found = true;
                for (var j = 0; j < pattern.Length && found; j++)
                {
                    found = (data[i + j] & mask[j]) == (pattern[j] & mask[j]);
                }
                if (found) return i;
            }
            return -1;
        }
    }
}
