/*
 * Pulls one column out of a byte array of packed fixed-size records. Each typed method hands a
 * BitConverter function, or a Guid reader, to the shared Read loop, which returns count values.
 * For example, with recordSize 12 and offset 4, values come from bytes 4, 16, 28 and so on.
 * BitConverter follows the machine's byte order, so the data decodes as little-endian only on
 * little-endian hosts.
 */
using System;

namespace Talrelor.MSDataAccess
{
    /// <summary>
    /// Reads one field of count consecutive little-endian records: value i is at
    /// data[i * recordSize + offset].
    /// </summary>
    internal static class FieldReader
    {
        public static double[] ReadFieldD(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToDouble); }

        public static float[] ReadFieldF(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToSingle); }

        public static ulong[] ReadFieldUL(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToUInt64); }

        public static long[] ReadFieldL(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToInt64); }

        public static uint[] ReadFieldUI(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToUInt32); }

        public static int[] ReadFieldI(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToInt32); }

        public static ushort[] ReadFieldUS(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToUInt16); }

        public static short[] ReadFieldS(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToInt16); }

        /// <summary>
        /// BitConverter.ToBoolean reads a single byte, and any nonzero byte gives true.
        /// </summary>
        public static bool[] ReadFieldB(byte[] data, int offset, int recordSize, int count) { return Read(data, offset, recordSize, count, BitConverter.ToBoolean); }

        public static Guid[] ReadFieldGuid(byte[] data, int offset, int recordSize, int count)
        {
            return Read(data, offset, recordSize, count, (d, i) =>
            {
                // Copies the 16 bytes at the record position into a new array, because the Guid
                // constructor takes a whole array rather than an offset.
                byte[] bytes = new byte[16];
                Array.Copy(d, i, bytes, 0, bytes.Length);
                return new Guid(bytes);
            });
        }

        /// <summary>
        /// Read does no bounds checking of its own, so a position past the end of data makes the
        /// converter or Array.Copy throw. A count of 0 returns an empty array, and a negative count
        /// throws when the array is allocated.
        /// </summary>
        static T[] Read<T>(byte[] data, int offset, int recordSize, int count, Func<byte[], int, T> read)
        {
            T[] values = new T[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = read(data, i * recordSize + offset);
            }
            return values;
        }
    }
}
