/*
 * Turns any record object into one byte array by reflecting over its ColumnName fields and
 * appending each field's encoding to a memory stream. The field's type picks the encoder: strings,
 * DateTime, Guid and arrays use BinaryFileWriter helpers or the Guid's own bytes, and any other
 * type is copied byte for byte. Nothing separates fields, so a reader must know the column types
 * and their order to split the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    internal static class RecordExtensions
    {
        /// <summary>
        /// Looked up once and made generic per call, since the array's element type is known only
        /// at run time.
        /// </summary>
        private static readonly MethodInfo ArrayToByteArray = typeof(BinaryFileWriter).GetMethod("ArrayToByteArray");

        /// <summary>
        /// Encodes a variable length record for BinaryFileWriter.AddTable: its columns in the order
        /// DbSchema lists them, strings and arrays with their 2-byte length prefix, dates as
        /// seconds since 1 January 0001 UTC, everything else as its raw bytes.
        /// </summary>
        public static byte[] ToBinary<T>(this T record) where T : class
        {
            // Non-public fields count too; a field without ColumnNameAttribute is skipped and adds
            // no bytes.
            var columns = typeof(T).GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OfType<FieldInfo>()
                .Where(field => field.IsDefined(typeof(ColumnNameAttribute), false));
            using (var stream = new MemoryStream())
            {
                foreach (FieldInfo column in columns)
                {
                    object value = column.GetValue(record);
                    Type type = column.FieldType;
                    byte[] bytes;
                    if (type == typeof(string))
                        bytes = BinaryFileWriter.StringToVariableByteArray((string)value);
                    else if (type == typeof(DateTime))
                        bytes = BitConverter.GetBytes(BinaryFileWriter.DateTimeToLong((DateTime)value));
                    else if (type == typeof(Guid))
                        bytes = ((Guid)value).ToByteArray();
                    else if (type.IsArray)
                        bytes = (byte[])ArrayToByteArray.MakeGenericMethod(type.GetElementType()).Invoke(null, new[] { value });
                    else
                    {
                        // A one-element array lets Buffer.ByteLength and BlockCopy take the raw
                        // bytes of a primitive value; an int 7 gives 4 bytes in machine byte
                        // order. Buffer.ByteLength throws for non-primitive element types.
                        Array single = Array.CreateInstance(type, 1);
                        single.SetValue(value, 0);
                        bytes = new byte[Buffer.ByteLength(single)];
                        Buffer.BlockCopy(single, 0, bytes, 0, bytes.Length);
                    }
                    stream.Write(bytes, 0, bytes.Length);
                }
                return stream.ToArray();
            }
        }
    }
}
