using System;
using System.Collections.Generic;

namespace Talrelor.Uep.MSDataAccess.Xml
{
    /// <summary>
    /// Byte order of binary data arrays.
    /// </summary>
    internal enum ByteOrder
    {
        LITTLE_ENDIAN
    }

    internal static class NumberUtils
    {
        /// <summary>
        /// The values as consecutive 64-bit floats in the given byte order.
        /// </summary>
        public static byte[] Convert(List<double> values, ByteOrder order)
        {
            var bytes = new byte[values.Count * sizeof(double)];
            for (int i = 0; i < values.Count; i++)
            {
                byte[] one = BitConverter.GetBytes(values[i]);
                if (BitConverter.IsLittleEndian != (order == ByteOrder.LITTLE_ENDIAN))
                {
                    Array.Reverse(one);
                }
                one.CopyTo(bytes, i * sizeof(double));
            }
            return bytes;
        }
    }

    internal static class Base64
    {
        public static string encodeBytes(byte[] bytes)
        {
            return System.Convert.ToBase64String(bytes);
        }
    }
}
