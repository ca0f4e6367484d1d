/*
 * Reads fixed-width binary records whose layout is built up field by field, and returns one typed
 * column at a time. A top-level reader loads its whole stream into memory in Initialise. Each
 * sub-stream holds runs of child records, one run per parent record, and the run lengths come from
 * an int column of the parent that has the sub-stream's name. Fields and sub-streams must be added
 * before Initialise, because record sizes and run offsets are worked out there. Child runs are
 * read from their stream on demand, and the most recent run is cached on the sub-stream reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Talrelor.MSDataAccess
{
    /// <summary>
    /// Keys are field names and values hold each field's type and byte offset; the order in which
    /// fields are added sets the record layout.
    /// </summary>
    public class RecordReader : Dictionary<string, FieldInfo>
    {
        /// <summary>
        /// A Guid in string form naming the backing stream; it is parsed only in Initialise, so a
        /// malformed value fails there.
        /// </summary>
        private string location;

        /// <summary>
        /// Serves as the key in the parent's subStreams and also as the name of the parent int
        /// column that holds this sub-stream's per-record counts.
        /// </summary>
        private string name;

        private Stream stream;

        /// <summary>
        /// Filled only on sub-stream readers: the starting byte of each parent record's run of
        /// child records, indexed by parent record.
        /// </summary>
        private long[] subStreamOffsets;

        /// <summary>
        /// Filled only on sub-stream readers: the number of child records for each parent record.
        /// </summary>
        private int[] subStreamCounts;

        /// <summary>
        /// Holds the whole main stream for a top-level reader; sub-stream readers go through
        /// GetBytes instead.
        /// </summary>
        private byte[] recordBytes = null;

        private int recordCount = 0;

        /// <summary>
        /// The sum of all added field sizes, which is also the stride between consecutive records.
        /// </summary>
        private int recordSize = 0;

        /// <summary>
        /// Caches the single run last fetched by GetBytes, together with currentRecord; -1 means
        /// nothing has been fetched yet.
        /// </summary>
        byte[] currentData;

        int currentRecord = -1;

        private Dictionary<String, RecordReader> subStreams;

        public RecordReader(string name, string location)
        {
            this.location = location;
            this.name = name;
            this.subStreams = new Dictionary<string, RecordReader>();            
        }

        public RecordReader AddSubStream(RecordReader subStream)
        {
            // Dictionary.Add throws on a duplicate sub-stream name; returning this lets calls be
            // chained.
            this.subStreams.Add(subStream.name, subStream);
            return this;
        }

        public RecordReader AddFieldInfo(FieldInfo info)
        {
            // Offsets follow the order in which fields are added: if the first field's size is 4,
            // the second field starts at offset 4.
            info.Offset = recordSize;
            recordSize += RecordReaderHelper.GetFieldSize(info.Type);
            // A duplicate field name throws here, after recordSize has already grown.
            this.Add(info.Name, info);
            return this;
        }

        public RecordReader Initialise(Func<Guid, Stream> streamGetter)
        {
            // The Guid constructor throws FormatException if location is not a Guid string.
            stream = streamGetter(new Guid(this.location));
            // Integer division drops any trailing partial record; with a length of 100 and a
            // recordSize of 12, recordCount is 8 and 96 bytes are read.
            recordCount = (int)stream.Length / recordSize;
            recordBytes = new byte[recordCount * recordSize];
            stream.Read(recordBytes, 0, recordBytes.Length);

            // Select is lazy, so ToArray is what actually runs this setup for each sub-stream;
            // without it no sub-stream would get a stream or offsets.
            subStreams.Values.Select(s => 
            {                                
                s.stream = streamGetter(new Guid(s.location));
                // Takes the counts from this reader's int column named after the sub-stream; if
                // that column is missing or not of type "int", the result is empty, and so are the
                // offsets.
                s.subStreamCounts = this.ReadFieldInt32(s.name);
                s.subStreamOffsets = new long[s.subStreamCounts.Length];
                // The offsets are prefix sums that start at 0; counts of [3,0,2] with a child
                // recordSize of 8 give offsets [0,24,24].
                for (int i = 1; i < s.subStreamOffsets.Length; i++)
                {
                    s.subStreamOffsets[i] = s.subStreamOffsets[i - 1] + s.subStreamCounts[i - 1] * s.recordSize;
                }
                return s;
            }).ToArray();

            return this;
        }

        /// <summary>
        /// Every top-level overload follows this pattern: it checks that the field exists and that
        /// its type string matches exactly, then passes the full buffer, the field offset, the
        /// stride and the record count to FieldReader.
        /// </summary>
        public double[] ReadFieldDouble(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "double")
            {
                return FieldReader.ReadFieldD(recordBytes, info.Offset, recordSize, recordCount);
            }
            // A field that is missing or of another type gives an empty array rather than an
            // exception.
            return new double[0];
        }

        public float[] ReadFieldFloat(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "float")
            {
                return FieldReader.ReadFieldF(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new float[0];
        }

        public ulong[] ReadFieldUInt64(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "ulong")
            {
                return FieldReader.ReadFieldUL(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new ulong[0];
        }

        public long[] ReadFieldInt64(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "long")
            {
                return FieldReader.ReadFieldL(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new long[0];
        }

        public uint[] ReadFieldUInt32(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "uint")
            {
                return FieldReader.ReadFieldUI(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new uint[0];
        }

        public int[] ReadFieldInt32(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "int")
            {
                return FieldReader.ReadFieldI(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new int[0];
        }

        public ushort[] ReadFieldUInt16(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "ushort")
            {
                return FieldReader.ReadFieldUS(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new ushort[0];
        }

        public short[] ReadFieldInt16(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "short")
            {
                return FieldReader.ReadFieldS(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new short[0];
        }            

        public bool[] ReadFieldBool(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "bool")
            {
                return FieldReader.ReadFieldB(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new bool[0];
        }

        public Guid[] ReadFieldGuid(string fieldName)
        {
            FieldInfo info = null;
            if (ContainsKey(fieldName) && (info = this[fieldName]).Type == "Guid")
            {
                return FieldReader.ReadFieldGuid(recordBytes, info.Offset, recordSize, recordCount);
            }
            return new Guid[0];
        }

        /// <summary>
        /// Every sub-stream overload looks up the named sub-stream reader and its field, then
        /// decodes only the child run that belongs to parent record `record`.
        /// </summary>
        public double[] ReadFieldDouble(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "double")
            {
                // GetBytes runs on the sub-stream reader, so the cache belongs to that reader, and
                // the count passed is that parent record's number of children.
                return FieldReader.ReadFieldD(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new double[0];
        }

        public float[] ReadFieldFloat(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "float")
            {
                return FieldReader.ReadFieldF(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new float[0];
        }

        public ulong[] ReadFieldUInt64(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "ulong")
            {
                return FieldReader.ReadFieldUL(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new ulong[0];
        }

        public long[] ReadFieldInt64(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "long")
            {
                return FieldReader.ReadFieldL(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new long[0];
        }

        public uint[] ReadFieldUInt32(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader
                = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "uint")
            {
                return FieldReader.ReadFieldUI(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new uint[0];
        }

        /// <summary>
        /// Returns the bytes of one parent record's child run and reuses them while the same record
        /// is asked for again.
        /// </summary>
        private byte[] GetBytes(int record)
        {
            // The run is fetched again whenever the record index changes, so alternating between
            // two records reads the stream on every call.
            if (currentData == null || record != currentRecord)
            {
                // A record index outside the counts array throws IndexOutOfRangeException before
                // any seek takes place.
                stream.Seek(subStreamOffsets[record], SeekOrigin.Begin);
                // A parent record with zero children gives an empty buffer, and FieldReader is
                // then asked for zero values.
                currentData = new byte[subStreamCounts[record] * recordSize];
                stream.Read(currentData, 0, currentData.Length);
                currentRecord = record;
            }

            return currentData;
        }

        public int[] ReadFieldInt32(string subStream, string fieldName, int record) // read int field in subStream
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "int")
            {
                return FieldReader.ReadFieldI(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new int[0];
        }

        public ushort[] ReadFieldUInt16(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "ushort")
            {
                return FieldReader.ReadFieldUS(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new ushort[0];
        }

        public short[] ReadFieldInt16(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "short")
            {
                return FieldReader.ReadFieldS(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new short[0];
        }            

        public bool[] ReadFieldBool(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "bool")
            {
                return FieldReader.ReadFieldB(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new bool[0];
        }

        /// <summary>
        /// The type name is compared as "Guid" with a capital letter, while the other overloads use
        /// lowercase C# keywords.
        /// </summary>
        public Guid[] ReadFieldGuid(string subStream, string fieldName, int record)
        {
            FieldInfo info = null;
            RecordReader reader = null;
            if (subStreams.TryGetValue(subStream, out reader) && reader.ContainsKey(fieldName) && (info = reader[fieldName]).Type == "Guid")
            {
                return FieldReader.ReadFieldGuid(reader.GetBytes(record), info.Offset, reader.recordSize, reader.subStreamCounts[record]);
            }
            return new Guid[0];
        }
    }
}
