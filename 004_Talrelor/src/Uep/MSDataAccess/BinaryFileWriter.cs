using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Talrelor.Utilities;

using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess
{
    #region Declarative Attributes

    /// <summary>
    /// This attribute associates a record column with another record for defining
    /// a database foreign key relationship
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class ForeignKeyAttribute : Attribute
    {
        string _recordName;

        public string RecordName
        {
            get { return _recordName; }
            set { _recordName = value; }
        }

        public ForeignKeyAttribute(string foreignRecord)
        {
            RecordName = foreignRecord;
        }
    }

    /// <summary>
    /// This attribute sets the maximum length of a string column
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class StringColumnLengthAttribute : Attribute
    {
        ushort _length;
        public ushort Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public StringColumnLengthAttribute(ushort length)
        {
            Length = length;
        }
    }

    /// <summary>
    /// This attribute specifies custom properties for a record column
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    class FieldPropertiesAttribute : Attribute
    {
        FieldProperties _properties;
        public FieldProperties Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        public FieldPropertiesAttribute(FieldProperties props)
        {
            Properties = props;
        }
    }

    /// <summary>
    /// This attribute specifies a version number for a table
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    class TableVersionAttribute : Attribute
    {
        private uint _major;
        private uint _minor;

        public uint Major
        {
            get { return _major; }
            set { _major = value; }
        }

        public uint Minor
        {
            get { return _minor; }
            set { _minor = value; }
        }

        public TableVersionAttribute(uint major, uint minor)
        {
            Major = major;
            Minor = minor;
        }
    }

    #endregion

    /// <summary>
    /// This class is used to write an UEP binary data file
    /// </summary>
    class BinaryFileWriter : IDisposable
    {
        Stream _outFile;
        DbSchema _schema;

        long _currentTocOffset;
        long _currentSchemaOffset;
        long _currentDataOffset;

        BinaryFormat.DataHeader _currentTableHeader;

        //used for locating the NumberOfRecords field of the DataHeader
        long DataHeaderOffsetNumRecords = Marshal.OffsetOf(typeof(BinaryFormat.DataHeader), "numberOfRecords").ToInt64();

        //tracks current table header structure for multiple appends and AppendFixedTable
        Type _curRecordType = null;
        long _curRecordHeaderPos = 0;

        //tracks index table for AppendTable
        List<long> _currentIndexTable = new List<long>();

        public BinaryFileWriter(Stream fileStream, DbSchema schema)
        {
            _schema = schema;
            // Foreign table links are set before any schema is written, so the schemas written
            // later reflect them.
            schema.SetForeignTables();

            _outFile = fileStream;

            #region Write the table of contents and schema info

            uint numTables = (uint)schema.RecordSchemas.Count;
            // Counts every column of every table, because the schema section size is reserved up
            // front before any table is written.
            int numColumns = schema.RecordSchemas.Values.SelectMany(table => table.Columns, (table, column) => column).Count();
            TocHeader toc = new TocHeader();
            int tocSize = Marshal.SizeOf(toc);

            //write structure info
            var tocStruct = new BinaryFormat.StructDescriptor();
            tocStruct.majorVersion = TOC_MAJOR;
            tocStruct.minorVersion = TOC_MINOR;
            tocStruct.structLen = (uint)tocSize;
            var tocStructSize = Marshal.SizeOf(tocStruct);
            _outFile.Write(StructToByteArray(tocStruct, tocStructSize), 0, tocStructSize);

            //write Toc data
            toc.dbName = StringToByteArray(schema.DbName, 32);
            toc.dbMajorVersion = schema.MajorVersion;
            toc.dbMinorVersion = schema.MinorVersion;
            toc.numberOfTables = numTables;
            toc.tocLineLength = (uint)Marshal.SizeOf(typeof(TocLine));
            // The schema section begins right after the table of contents: one struct descriptor,
            // the TocHeader, then one TocLine per table. For example, with 3 tables the offset is
            // the descriptor size plus the header size plus 3 line lengths.
            toc.schemaSectionOffset = tocStructSize + Marshal.SizeOf(toc) + (numTables * toc.tocLineLength);
            // The data section begins after the schema section, which holds a descriptor, a
            // SchemaHeader, one table description per table and one column description per column
            // across all tables. Every size must match what WriteSchema later writes, or schemas
            // and data overlap.
            toc.dataSectionOffset = toc.schemaSectionOffset +
                tocStructSize +
                Marshal.SizeOf(typeof(SchemaHeader)) +
                (numTables * Marshal.SizeOf(typeof(SchemaTableDescription))) +
                (numColumns * Marshal.SizeOf(typeof(SchemaColumnDescription)));

            _outFile.Write(StructToByteArray(toc, tocSize), 0, tocSize);

            // TOC lines are filled in one at a time as tables are added, so the position after the
            // header is kept as the next line slot.
            _currentTocOffset = _outFile.Position;

            var sh = new SchemaHeader();
            sh.schemaTableDescLength = (uint)Marshal.SizeOf(typeof(SchemaTableDescription));
            sh.schemaColumnDescLength = (uint)Marshal.SizeOf(typeof(SchemaColumnDescription));

            int schemaHeaderSize = Marshal.SizeOf(sh);

            var schHeaderStruct = new BinaryFormat.StructDescriptor();
            schHeaderStruct.majorVersion = SCHEMA_MAJOR;
            schHeaderStruct.minorVersion = SCHEMA_MINOR;
            schHeaderStruct.structLen = (uint)schemaHeaderSize;

            // Seeks past the reserved TOC lines; they are written later by WriteTocLine as each
            // table is added.
            _outFile.Seek(toc.schemaSectionOffset, SeekOrigin.Begin);
            // The schema descriptor has the same layout as the TOC descriptor, so the TOC
            // descriptor size is reused as its length.
            _outFile.Write(StructToByteArray(schHeaderStruct, tocStructSize), 0, tocStructSize);
            _outFile.Write(StructToByteArray(sh, schemaHeaderSize), 0, schemaHeaderSize);

            _currentSchemaOffset = _outFile.Position;
            // The first table's data starts at the precomputed data section offset, not at the
            // current stream position.
            _currentDataOffset = toc.dataSectionOffset;

            #endregion
        }

        #region Marshalling Helpers

        /// <summary>
        /// Returns the marshalled size through the out parameter, so callers can write exactly that
        /// many bytes.
        /// </summary>
        private byte[] StructToByteArray<T>(T dataStruct, out int length)
        {
            length = Marshal.SizeOf(dataStruct);
            return StructToByteArray(dataStruct, length);
        }

        private byte[] StructToByteArray<T>(T dataStruct, int length)
        {
            byte[] outArray = new byte[length];
            // The array is pinned so StructureToPtr can write straight into managed memory without
            // the GC moving it.
            GCHandle gch = GCHandle.Alloc(outArray, GCHandleType.Pinned);
            try
            {
                // fDeleteOld is false because the buffer is a fresh array with nothing to free.
                Marshal.StructureToPtr(dataStruct, gch.AddrOfPinnedObject(), false);
                return outArray;
            }
            finally
            {
                if (gch.IsAllocated)
                    gch.Free();
            }
        }

        public static byte[] CollectionToByteArray<T>(ICollection<T> collection)
        {
            var array = collection.ToArray();
            return ArrayToByteArray(array);
        }

        public static byte[] ListToByteArray<T>(IList<T> list)
        {
            var array = list.ToArray();
            return ArrayToByteArray(array);
        }

        public static byte[] ArrayToByteArray<T>(T[] array)
        {
            // The count is stored as a 2-byte prefix; more than 65535 elements wraps when cast to
            // ushort, and the prefix and copied length shrink with it.
            ushort length = (ushort)array.Count();
            int recordSize = Marshal.SizeOf(typeof(T));
            // The two extra bytes hold the element-count prefix. For example, 3 records of 12
            // bytes give 38 bytes.
            var outArray = new byte[length * recordSize + 2];

            byte[] lengthArray = BitConverter.GetBytes(length);
            Array.Copy(lengthArray, outArray, 2);

            if (length > 0)
            {
                // BlockCopy copies raw bytes, so T must be a primitive type. The record size comes
                // from Marshal.SizeOf, so the two sizes have to agree.
                Buffer.BlockCopy(array, 0, outArray, 2, length * recordSize);
            }

            return outArray;
        }

        /// <summary>
        /// Convert a string into a byte array for writing to a file.
        /// </summary>
        /// <param name="strIn">The string to write</param>
        /// <param name="arrayLength">The length of the string when written.
        /// The string will be zero-padded or truncated to this length</param>
        /// <returns></returns>
        public static byte[] StringToByteArray(string strIn, int arrayLength)
        {
            // A null string is written as all zero bytes of the requested length.
            if (strIn == null)
            {
                strIn = string.Empty;
            }
            byte[] ret = new byte[arrayLength];
            byte[] temp = Encoding.ASCII.GetBytes(strIn);
            // Strings longer than arrayLength are cut off with no terminator. Shorter ones stay
            // zero-padded by the fresh array.
            Array.Copy(temp, ret, Math.Min(arrayLength, temp.Length));
            return ret;
        }

        /// <summary>
        /// Convert a string into a variable length byte array with 2 bytes reserved for the length
        /// for writing to a binary UEP file.
        /// </summary>
        /// <param name="strIn">The string to write</param>
        public static byte[] StringToVariableByteArray(string strIn)
        {
            byte[] tempRet;

            // A null or empty string is written as a 2-byte zero length with no characters.
            if (string.IsNullOrEmpty(strIn))
            {
                tempRet = new byte[2];
                return tempRet;
            }

            byte[] strBytes = Encoding.ASCII.GetBytes(strIn);

            //length is stored as a ushort although the byte array length is an Int32.
            ushort length = (ushort)strBytes.Length;

            // Strings longer than 65535 bytes make the length wrap, so the buffer is too small and
            // the Array.Copy below throws.
            tempRet = new byte[length + 2];

            //we need to leave space on the left for the length
            Array.Copy(strBytes, 0, tempRet, 2, strBytes.Length);

            //Copy in the length converted to bytes
            var lengthArray = BitConverter.GetBytes(length);
            // BitConverter uses the machine byte order, which is little-endian on the usual .NET
            // platforms, so the length goes first in that order.
            Array.Copy(lengthArray, tempRet, lengthArray.Length);
            return tempRet;
        }

        /// <summary>
        /// Converts a DateTime structure to the number of seconds since 1 January 0001 UTC.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long DateTimeToLong(DateTime dt)
        {
            var dtt = new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Local times are converted to UTC first, so equal instants give equal values whatever
            // the time zone.
            TimeSpan ret = dt.ToUniversalTime() - dtt;
            // The cast truncates fractional seconds. For example, 1.9 seconds after the epoch
            // gives 1.
            return ((long)ret.TotalSeconds);
        }

        /// <summary>
        /// Converts a boolean value to a byte (since DbBoolean is not a primitive unmanaged type
        /// we use bytes to store boolean values)
        /// </summary>
        /// <param name="bIn"></param>
        /// <returns></returns>
        public static byte BoolToByte(bool bIn)
        {
            return (bIn ? (byte)1 : (byte)0);
        }

        #endregion

        #region Writing Data
        private void WriteTocLine(string tableName, uint tableIndex)
        {
            // TOC lines go to the reserved slots in order of writing, so the slot order follows
            // the order in which tables are added, not tableIndex.
            _outFile.Seek(_currentTocOffset, SeekOrigin.Begin);

            TocLine line;
            // Records where this table's schema and data will start. Both are the current offsets,
            // so the TOC line must be written before WriteSchema and WriteTableHeader move them
            // on.
            line.dataOffset = _currentDataOffset;
            line.schemaOffset = _currentSchemaOffset;
            line.tableName = StringToByteArray(tableName, 32);
            line.tableIndex = tableIndex;

            int structSize;
            var arr = StructToByteArray(line, out structSize);
            _outFile.Write(arr, 0, structSize);
            _currentTocOffset = _outFile.Position;
        }

        private void WriteSchema(RecordSchema schema)
        {
            _outFile.Seek(_currentSchemaOffset, SeekOrigin.Begin);

            SchemaTableDescription table;
            table.tableMajorVersion = schema.majorVersion;
            table.tableMinorVersion = schema.minorVersion;
            table.numberOfColumns = (uint)schema.Columns.Count;

            int schTableSize;
            var tblArr = StructToByteArray(table, out schTableSize);
            _outFile.Write(tblArr, 0, schTableSize);

            if (schema.Columns.Count > 0)
            {
                // The size is taken once from the first column and reused for all columns, since
                // every column description has the same layout.
                int schColSize = Marshal.SizeOf(schema.Columns.Values[0]);
                for (int i = 0; i < schema.Columns.Count(); ++i)
                    _outFile.Write(StructToByteArray(schema.Columns[i], schColSize), 0, schColSize);
            }

            // The next table's schema follows directly, within the space reserved in the
            // constructor.
            _currentSchemaOffset = _outFile.Position;
        }

        private void WriteTocSchema(string tableName)
        {
            var schema = _schema.RecordSchemas[tableName];
            // Only reached if the indexer returns null instead of throwing for a missing name.
            if (schema == null)
                throw new ArgumentException("Schema not found", "tableName");

            WriteTocLine(tableName, schema.tableId);
            WriteSchema(schema);
        }

        /// <summary>
        /// Write a table header to the output file, including the structure descriptor and the DataHeader
        /// </summary>
        /// <param name="tableHeader">The populated DataHeader structure. IndexTableOffset, DataOffset, RecordLength and NumRecords
        /// members will be filled in automatically</param>
        /// <param name="schema">The RecordSchema that describes this table</param>
        /// <param name="nRecords">The number of records in this table</param>
        /// <param name="headerPos">The output parm used to return the position of the TableHeader, 
        /// to be used later for updating the number of records</param>
        private void WriteTableHeader(ref DataHeader tableHeader, RecordSchema schema, uint nRecords, out long headerPos)
        {
            // Each table header is written where the previous table's data, or index, ended.
            _outFile.Seek(_currentDataOffset, SeekOrigin.Begin);

            //Write the structure descriptor and header
            int tableHeaderSize = Marshal.SizeOf(tableHeader);

            var tableStruct = new BinaryFormat.StructDescriptor();
            tableStruct.majorVersion = DATA_MAJOR;
            tableStruct.minorVersion = DATA_MINOR;
            tableStruct.structLen = (uint)tableHeaderSize;

            int structDescriptorSize = Marshal.SizeOf(tableStruct);
            _outFile.Write(StructToByteArray(tableStruct, structDescriptorSize), 0, structDescriptorSize);

            //need to return out the position of the table header so that the number of records
            //can be updated later
            headerPos = _outFile.Position;

            // Records follow the header directly.
            tableHeader.dataTableOffset = headerPos + tableHeaderSize;
            // -1 means no index table. It stays -1 for fixed tables and empty variable tables.
            tableHeader.indexTableOffset = -1;
            // The record length is cast to ushort, so lengths above 65535 wrap.
            tableHeader.recordLength = (ushort)schema.recordLength;
            tableHeader.numberOfRecords = nRecords;
            _outFile.Write(StructToByteArray(tableHeader, tableHeaderSize), 0, tableHeaderSize);

            _currentDataOffset = _outFile.Position;
        }

        /// <summary>
        /// Update a fixed record table with the new number of records
        /// </summary>
        /// <param name="headerPos"></param>
        /// <param name="totalRecords"></param>
        private void WriteTableLength(long headerPos, uint totalRecords)
        {
            //Go back and update the number of records
            _outFile.Seek(headerPos + DataHeaderOffsetNumRecords, SeekOrigin.Begin);

            byte[] tmp = BitConverter.GetBytes(totalRecords);
            _outFile.Write(tmp, 0, tmp.Count());

            //and back to write position
            _outFile.Seek(_currentDataOffset, SeekOrigin.Begin);
        }

        /// <summary>
        /// Read a fixed table length
        /// </summary>
        /// <param name="headerPos"></param>
        /// <param name="totalRecords"></param>
        private void ReadTableLength(long headerPos, out uint totalRecords)
        {
            //Go back and read the number of records
            _outFile.Seek(headerPos + DataHeaderOffsetNumRecords, SeekOrigin.Begin);

            byte[] tmp = new byte[4];
            // The stream must be readable as well as seekable, because appending reads back the
            // stored count.
            _outFile.Read(tmp, 0, tmp.Count());
            totalRecords = BitConverter.ToUInt32(tmp, 0);

            //and back to write position
            _outFile.Seek(_currentDataOffset, SeekOrigin.Begin);
        }

        /// <summary>
        /// Convert a structure instance to a byte array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <returns></returns>
        private byte[] getBytes<T>(T str) where T : class
        {
            Int32 size = Marshal.SizeOf(str);
            Byte[] arr = new Byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size); //allocate the unmanaged memory.. 
            // fDeleteOld is false because the freshly allocated memory holds no structure to free.
            Marshal.StructureToPtr(str, ptr, false); //copy it to the unmanaged memory..
            Marshal.Copy(ptr, arr, 0, size);    //copy the un-managed memory to the managed memory.. 
            // The memory is not freed if the copy throws, since there is no try/finally here.
            Marshal.FreeHGlobal(ptr);   //delete the memory.. 

            return arr;
        }

        private long WriteIndexTable(long[] indexTable)
        {
            // The returned offset points at the index block's struct descriptor, not at the first
            // offset entry.
            long startPos = _outFile.Position;

            var indexTableBytes = IndexTableToByteArray(indexTable);

            //Structure size, version and table header
            IndexTableHeader indexHeader = new IndexTableHeader();
            // Each index entry is an 8-byte absolute file offset of one record.
            indexHeader.indexLineLength = sizeof(long); //8 bytes... each index is an 8-byte file offset

            int headerSize = Marshal.SizeOf(indexHeader);

            var indexStruct = new BinaryFormat.StructDescriptor();
            indexStruct.majorVersion = INDEX_MAJOR;
            indexStruct.minorVersion = INDEX_MINOR;
            indexStruct.structLen = (uint)headerSize;

            int structDescriptorSize = Marshal.SizeOf(indexStruct);
            _outFile.Write(StructToByteArray(indexStruct, structDescriptorSize), 0, structDescriptorSize);

            _outFile.Write(StructToByteArray(indexHeader, headerSize), 0, headerSize);

            _outFile.Write(indexTableBytes, 0, indexTableBytes.Length);

            return startPos;
        }

        /// <summary>
        /// Convert an array of longs to a byte array
        /// </summary>
        /// <param name="inArray"></param>
        /// <returns></returns>
        private byte[] IndexTableToByteArray(long[] inArray)
        {
            // Eight bytes per entry, so 3 offsets become 24 bytes, in machine byte order.
            int sizeOfArray = inArray.Length * 8;
            IntPtr pointer = Marshal.AllocHGlobal(sizeOfArray);

            try
            {
                Marshal.Copy(inArray, 0, pointer, inArray.Length);

                var outByteArray = new byte[sizeOfArray];

                Marshal.Copy(pointer, outByteArray, 0, sizeOfArray);
                return outByteArray;
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// Adds a table of records to the output file
        /// </summary>
        /// <typeparam name="T">The type of record to store in the table</typeparam>
        /// <param name="records">An IEnumerable list of records to store</param>
        public void AddTable<T>(IEnumerable<T> records) where T : class
        {
            // records is enumerated twice, for the count and for the serialisation, so a lazy
            // sequence must give the same items both times.
            uint nRecords = (uint)records.Count();

            var recList = new List<byte[]>();

            foreach (var rec in records)
            {
                recList.Add(getBytes(rec));
            }

            // The count comes from the same sequence, so the check on the record count in the
            // overload cannot fail here.
            AddTable<T>(recList, nRecords);
        }

        public void AddTable<T>(T rec) where T : class
        {
            uint nRecords = 1;
            var recList = new List<byte[]>();
            recList.Add(getBytes(rec));
            AddTable<T>(recList, nRecords);
        }

        /// <summary>
        /// Adds a table of records to the output file from a collection of structures that have already been serialized 
        /// with Marshal.StructureToPtr()
        /// </summary>
        /// <typeparam name="T">The type of record to store in the table</typeparam>
        /// <param name="records">An IEnumerable list of serialized records to store</param>
        /// <param name="nRecords">The number of records to store</param>
        public void AddTable<T>(IEnumerable<byte[]> records, uint nRecords)
        {
            var tableType = typeof(T);
            // The table is chosen by the TableNameAttribute on T. Types without one are rejected
            // as unknown.
            var tableName = (from a in
                                 from attr in tableType.GetCustomAttributes(typeof(TableNameAttribute), false)
                                 select new { attr, tn = attr as TableNameAttribute }
                             where a.tn != null
                             select a.tn.Name).FirstOrDefault();

            if (tableName != null)
            {

                var tableSchema = _schema.RecordSchemas[tableName];
                if (tableSchema == null)
                    throw new ArgumentException("Schema not found", tableName);
                // A table may be added only once; the writer has no means of merging two header
                // blocks.
                if (tableSchema.isWritten)
                    throw new ArgumentException("Table already written", tableName);

                tableSchema.isWritten = true;
                WriteTocLine(tableName, tableSchema.tableId);
                WriteSchema(tableSchema);

                BinaryFormat.DataHeader dataTable = new BinaryFormat.DataHeader();

                int recordSize = Marshal.SizeOf(typeof(T));

                //new table so we reset our record header pointer and record type
                _curRecordType = tableType;
                // The record count is written up front because all records are written in this one
                // call.
                WriteTableHeader(ref dataTable, tableSchema, nRecords, out _curRecordHeaderPos);

                if (tableSchema.isVariable)
                {
                    //if this is a variable table but we actually were passed zero records we're done
                    if (nRecords == 0)
                    {
                        // Empty variable tables keep indexTableOffset -1 and write no index block.
                        _currentDataOffset = _outFile.Position;
                        return;
                    }

                    //otherwise create an index table array to be populated as we write the serialized records out

                    long[] indexTable = new long[nRecords];
                    int ctr = 0;

                    foreach (var rec in records)
                    {
                        // Each entry is the absolute offset where that record starts.
                        indexTable[ctr++] = _outFile.Position;
                        _outFile.Write(rec, 0, rec.Length);
                    }

                    // Fewer records than declared leave a header count larger than the table. This
                    // is raised only after the data is already written.
                    if (ctr != nRecords)
                        throw new ArgumentException("AddTable called with wrong number of records", "nRecords");

                    //write the index table to the file using the helper method WriteIndexTable
                    long indexTableOffset = WriteIndexTable(indexTable);

                    //Go back and update the index table offset... we know the record table is immediately after the schema
                    dataTable.indexTableOffset = indexTableOffset;
                    // The data offset is saved before seeking back, so the next table starts after
                    // the index and not over it.
                    _currentDataOffset = _outFile.Position;
                    _outFile.Seek(_curRecordHeaderPos, SeekOrigin.Begin);
                    int hdrSz;
                    // The whole header is rewritten, with its other fields as WriteTableHeader
                    // filled them in through the ref parameter.
                    _outFile.Write(StructToByteArray(dataTable, out hdrSz), 0, hdrSz);
                }
                else //non-variable table
                {
                    if (nRecords != 0)
                    {
                        foreach (var rec in records)
                        {
                            _outFile.Write(rec, 0, rec.Length);
                        }
                    }
                    _currentDataOffset = _outFile.Position;
                }
            }
            else
            {
                throw new ArgumentException("Unknown table");
            }
        }

        /// <summary>
        /// Appends a list of fixed length records to the output file. The table is created on the first call
        /// and further calls for the same record type add to it, updating the number of records.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="records"></param>
        public void AppendFixedTable<T>(IEnumerable<T> records)
        {
            var tableType = typeof(T);
            var tableName = (from a in
                                 from attr in tableType.GetCustomAttributes(typeof(TableNameAttribute), false)
                                 select new { attr, tn = attr as TableNameAttribute }
                             where a.tn != null
                             select a.tn.Name).FirstOrDefault();

            if (tableName != null)
            {
                uint numRecords = 0;

                var tableSchema = _schema.RecordSchemas[tableName];
                if (tableSchema == null)
                    throw new ArgumentException("AppendFixedTable: Schema not found", tableName);

                if (tableSchema.isVariable)
                    throw new ArgumentException("AppendFixedTable called for variable length record", tableName);

                // The first call creates the table with a count of zero; every call, this one
                // included, then patches the count.
                if (!tableSchema.isWritten)
                {
                    tableSchema.isWritten = true;
                    _curRecordType = tableType;
                    WriteTocLine(tableName, tableSchema.tableId);
                    WriteSchema(tableSchema);
                    BinaryFormat.DataHeader dataTable = new BinaryFormat.DataHeader();
                    WriteTableHeader(ref dataTable, tableSchema, 0, out _curRecordHeaderPos);
                }
                else if (tableType != _curRecordType)
                {
                    //another record type was written after this table
                    throw new ArgumentException("AppendFixedTable called for record after another record type was written", tableName);
                }
                else
                {
                    //append to existing table... get the rest of the table info and position
                    //to the end so we can continue writing. _currentDataOffset should already
                    //be positioned at the end of the file
                    ReadTableLength(_curRecordHeaderPos, out numRecords);
                }

                //We'll need the size of the record in order to write it out
                int recordSize = Marshal.SizeOf(typeof(T));

                int numWritten = 0;

                // Records are serialised lazily, one at a time as they are written, so a large
                // sequence is never buffered whole.
                var it = (from record in records
                          select StructToByteArray<T>(record, recordSize));

                foreach (var bytes in it)
                {
                    _outFile.Write(bytes, 0, bytes.Length);
                    ++numWritten;
                }

                _currentDataOffset = _outFile.Position;
                // The header holds the running total across all appends to this table.
                WriteTableLength(_curRecordHeaderPos, (numRecords + (uint)numWritten));
            }
            else
            {
                throw new ArgumentException("Unknown table");
            }
        }

        /// <summary>
        /// Appends a list of variable length records to the output file.
        /// These records are in the form of byte arrays already generated by one of the following:
        /// UEPTables.WriteFragmentRecord
        /// UEPTables.WritePrecursorRecord
        /// UEPTables.WriteClassificationRecord
        /// DBCalls.WriteCentroidRecord
        /// This is slower than AddTable because it adds the records one by one and we don't know how
        /// many variable length records there will be until we're done, so the index table has to be
        /// written after all the records, and the file headers get updated on each append.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="records"></param>
        public void AppendTable<T>(IEnumerable<byte[]> records)
        {
            var tableType = typeof(T);
            var tableName = (from a in
                                 from attr in tableType.GetCustomAttributes(typeof(TableNameAttribute), false)
                                 select new { attr, tn = attr as TableNameAttribute }
                             where a.tn != null
                             select a.tn.Name).FirstOrDefault();

            if (tableName != null)
            {
                uint numRecords = 0;

                var tableSchema = _schema.RecordSchemas[tableName];
                if (tableSchema == null)
                    throw new ArgumentException("AppendTable: Schema not found", tableName);

                if (!tableSchema.isWritten)
                {
                    tableSchema.isWritten = true;
                    _curRecordType = tableType;
                    WriteTocLine(tableName, tableSchema.tableId);
                    WriteSchema(tableSchema);
                    // The header is kept in a field so later appends can rewrite it with a new
                    // index offset.
                    _currentTableHeader = new BinaryFormat.DataHeader();
                    WriteTableHeader(ref _currentTableHeader, tableSchema, 0, out _curRecordHeaderPos);
                    // Index entries from a previous table must not leak into this one.
                    _currentIndexTable.Clear();
                }
                else if (tableType != _curRecordType)
                {
                    //another record type was written after this table
                    throw new ArgumentException("AppendTable called for record after another record type was written", tableName);
                }
                else
                {
                    //append to existing table... get the rest of the table info and position
                    //to the end so we can continue writing. _currentDataOffset should already
                    //be positioned at the end of the file
                    ReadTableLength(_curRecordHeaderPos, out numRecords);
                }

                //if we actually were passed zero records there is nothing to write
                bool haveRecords = records.HasElements();
                uint numWritten = 0;

                if (tableSchema.isVariable)
                {
                    if (haveRecords)
                    {
                        // New records go over the index an earlier append wrote; a fresh, complete
                        // index is written after them.
                        if (_currentTableHeader.indexTableOffset != -1)
                            _outFile.Seek(_currentTableHeader.indexTableOffset, SeekOrigin.Begin);
                        foreach (var rec in records)
                        {
                            _currentIndexTable.Add(_outFile.Position);
                            _outFile.Write(rec, 0, rec.Length);
                            ++numWritten;
                        }

                        //write the index table to the file using the helper method WriteIndexTable
                        long indexTableOffset = WriteIndexTable(_currentIndexTable.ToArray());
                        // The data offset is the end of the index, so a later table starts after
                        // it and not over it.
                        _currentDataOffset = _outFile.Position;

                        //Go back and update the index table offset in the table header
                        _currentTableHeader.indexTableOffset = indexTableOffset;
                        _outFile.Seek(_curRecordHeaderPos, SeekOrigin.Begin);
                        int hdrSz;
                        _outFile.Write(StructToByteArray(_currentTableHeader, out hdrSz), 0, hdrSz);
                    }
                    else
                    {
                        // With no new records, the data offset stays at the end of any index
                        // already written.
                        _currentDataOffset = _outFile.Position;
                    }
                }
                else //non-variable table
                {
                    if (haveRecords)
                    {
                        foreach (var rec in records)
                        {
                            _outFile.Write(rec, 0, rec.Length);
                            ++numWritten;
                        }
                    }
                    _currentDataOffset = _outFile.Position;
                }
                // Patches the total last, so the header stays right even when no records were
                // added.
                WriteTableLength(_curRecordHeaderPos, (numRecords + numWritten));
            }
            else
            {
                throw new ArgumentException("Unknown table");
            }
        }

        /// <summary>
        /// Adds a table of fixed length records to the output file. 
        /// To add multiple tables of different record types to the output file, you will need
        /// to call this method once for each type of record, not interleaving with calls to the other
        /// add methods in this class as FileWriter remembers the last written record.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="records">Any IEnumerable list of records</param>
        /// <param name="nRecords">Number of records to write to the table</param>
        public void AddFixedTable<T>(IEnumerable<T> records, uint nRecords)
        {
            var tableType = typeof(T);
            var tableName = (from a in
                                 from attr in tableType.GetCustomAttributes(typeof(TableNameAttribute), false)
                                 select new { attr, tn = attr as TableNameAttribute }
                             where a.tn != null
                             select a.tn.Name).FirstOrDefault();

            if (tableName != null)
            {

                var tableSchema = _schema.RecordSchemas[tableName];
                if (tableSchema == null)
                    throw new ArgumentException("Schema not found", tableName);

                if (tableSchema.isVariable)
                    throw new ArgumentException("AddFixedTable called for variable length record", tableName);

                if (tableSchema.isWritten)
                    throw new ArgumentException("Schema already written", tableName);

                tableSchema.isWritten = true;
                WriteTocLine(tableName, tableSchema.tableId);
                WriteSchema(tableSchema);

                BinaryFormat.DataHeader dataTable = new BinaryFormat.DataHeader();

                //New table... we need to track the table we just wrote for append calls later
                _curRecordType = tableType;
                WriteTableHeader(ref dataTable, tableSchema, nRecords, out _curRecordHeaderPos);

                if (nRecords != 0)
                {
                    //We'll need the size of the record in order to write it out
                    var recordSize = Marshal.SizeOf(typeof(T));

                    int ctr = 0;
                    var sendIt = from record in records
                                 select StructToByteArray(record, recordSize);
                    foreach (var bytes in sendIt)
                    {
                        _outFile.Write(bytes, 0, bytes.Length);
                        ++ctr;
                    }
                    // The check runs after writing, so a mismatch leaves the header count wrong in
                    // the file already.
                    if (ctr != nRecords)
                        throw new ArgumentException("AddFixedTable called with wrong number of records", "nRecords");
                }

                _currentDataOffset = _outFile.Position;
            }
            else
            {
                throw new ArgumentException("Unknown table");
            }
        }

        #endregion

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
            foreach (var schema in _schema.RecordSchemas.Values)
            {
            }
            // There is no finalizer, so this call has no effect; the stream is neither closed nor
            // disposed here and stays owned by the caller.
            GC.SuppressFinalize(this); //remove us from the finalization queue
        }
    }
}
