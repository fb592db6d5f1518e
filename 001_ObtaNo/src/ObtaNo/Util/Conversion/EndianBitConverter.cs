/*
 * Converts values to and from bytes with shifts instead of the platform's converter, so results do
 * not depend on the machine's byte order. The two shared instances differ only in which end of the
 * array holds the least significant byte. Floating-point reads take the integer of the same width
 * and reinterpret its bits.
 */
using System;

namespace ObtaNo.Util.Conversion
{
    /// <summary>
    /// Reads and writes values in a fixed byte order: Little (least significant byte first) or Big.
    /// </summary>
    public class EndianBitConverter
    {
        public static readonly EndianBitConverter Little = new EndianBitConverter(true);
        public static readonly EndianBitConverter Big = new EndianBitConverter(false);

        private bool littleEndian;

        private EndianBitConverter(bool littleEndian)
        {
            this.littleEndian = littleEndian;
        }

        private long FromBytes(byte[] value, int startIndex, int count)
        {
            long result = 0;
            for (int i = 0; i < count; i++)
            {
                // Little reads from the last byte back to the first, so the most significant byte
                // is always shifted in first. For bytes {0x01, 0x02} and count 2, Little gives
                // 0x0201 = 513 and Big gives 0x0102 = 258.
                int index = littleEndian ? startIndex + count - 1 - i : startIndex + i;
                // The byte widens without sign extension, so {FF, FF, FF, FF} builds 0xFFFFFFFF,
                // and the cast in `ToInt32` then turns that into -1.
                result = (result << 8) | value[index];
            }
            return result;
        }

        private byte[] ToBytes(long value, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int index = littleEndian ? i : count - 1 - i;
                // Shifting by 8*i takes byte i from the low end; Little stores it at index i and
                // Big mirrors the position. For 258 and count 2, Little gives {0x02, 0x01} and Big
                // gives {0x01, 0x02}. For -1, every byte is 0xFF.
                bytes[index] = (byte)(value >> (8 * i));
            }
            return bytes;
        }

        public bool ToBoolean(byte[] value, int startIndex)
        {
            // Any nonzero byte reads as true; `GetBytes(bool)` writes 1.
            return value[startIndex] != 0;
        }

        public double ToDouble(byte[] value, int startIndex)
        {
            return BitConverter.Int64BitsToDouble(ToInt64(value, startIndex));
        }

        public float ToSingle(byte[] value, int startIndex)
        {
            return BitConverter.Int32BitsToSingle(ToInt32(value, startIndex));
        }

        public long ToInt64(byte[] value, int startIndex)
        {
            return FromBytes(value, startIndex, 8);
        }

        public int ToInt32(byte[] value, int startIndex)
        {
            return (int)FromBytes(value, startIndex, 4);
        }

        public short ToInt16(byte[] value, int startIndex)
        {
            return (short)FromBytes(value, startIndex, 2);
        }

        public byte[] GetBytes(int value)
        {
            return ToBytes(value, 4);
        }

        public byte[] GetBytes(short value)
        {
            return ToBytes(value, 2);
        }

        public byte[] GetBytes(bool value)
        {
            return new byte[] { value ? (byte)1 : (byte)0 };
        }
    }
}
