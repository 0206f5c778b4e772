using System;

namespace Torviza.Networking
{
    public static class ByteExtensions
    {
        /// <summary>
        /// Sets a bit in the byte. (0 means LSB - the rightmost bit).
        /// </summary>
        public static void SetBit(this ref byte b, int index, bool set)
        {
            CheckIndexRange(index);
            if (set)
                b = (byte)(b | ((byte)(1 << index)));
            else
                b = (byte)(b & (byte)~((byte)(1 << index)));
        }

        /// <summary>
        /// Checks if a bit in a byte is set.
        /// </summary>
        public static bool BitIsSet(this ref byte b, int index)
        {
            CheckIndexRange(index);
            return ((b >> index) & 1) != 0;
        }

        /// <summary>
        /// Pads the byte out to a standard format: 00000000  (useful for UI/debugging)
        /// </summary>
        public static string ToBitString(this byte b)
        {
            return System.Convert.ToString(b, 2).PadLeft(8, '0');
        }

        /// <summary>
        /// Copies lower bits from a byte.
        /// </summary>
        /// <example>
        /// byte b = 0b00000111;
        /// // b.BitIsSet(0) == 1;
        /// // b.BitIsSet(1) == 1;
        /// // b.BitIsSet(2) == 1;
        /// // b.GetLowerBits(2) == 0b00000011;
        /// </example>
        public static byte GetLowerBits(this byte b, int count)
        {
            if (count < 1 || count > 8) throw new Exception($"Count of lower bits must be within the range [1 - 8]!");
            byte bRes = b;
            for (int i = count; i < 8; i++)
                bRes.SetBit(i, false);
            return bRes;
        }

        /// <summary>
        /// Copies upper bits from a byte.
        /// </summary>
        /// <example>
        /// byte b = 0b01010101;
        /// // b.BitIsSet(7) == 0;
        /// // b.BitIsSet(6) == 1;
        /// // b.BitIsSet(5) == 0;
        /// // b.BitIsSet(4) == 1;
        /// // b.GetUpperBits(4) == 0b01010000;
        /// </example>
        public static byte GetUpperBits(this byte b, int count)
        {
            if (count < 1 || count > 8) throw new Exception($"Count of upper bits must be within the range [1 - 8]!");
            byte bRes = b;
            for (int i = 0; i < 8 - count; i++)
            {
                bRes.SetBit(i, false);
            }
            return bRes;
        }

        private static void CheckIndexRange(int index)
        {
            if (index < 0 || index > 7) throw new Exception($"Index of bit in byte must be within the range [0 - 7]!");
        }
    }
}
