/*
 * Describes a binary database layout as version constants, column type and flag enums, and
 * byte-packed structs. The layout has a table of contents, schema, data and index sections, plus a
 * generic version descriptor. Every struct uses sequential layout with Pack = 1, so fields sit
 * back to back with no padding. Each struct can therefore be marshalled directly to or from its
 * exact on-disk bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrelor.Uep.MSDataAccess
{
    class BinaryFormat
    {
        /// <summary>
        /// Major and minor version pairs, one for each section: table of contents, schema, index
        /// and data.
        /// </summary>
        public const int TOC_MAJOR = 1;
        public const int TOC_MINOR = 0;
        public const int SCHEMA_MAJOR = 1;
        public const int SCHEMA_MINOR = 0;
        public const int INDEX_MAJOR = 1;
        public const int INDEX_MINOR = 0;
        public const int DATA_MAJOR = 1;
        public const int DATA_MINOR = 0;

        public enum FieldType
        {
            /// <summary>
            /// Because ftUNKNOWN is -1, the following members count up from 0: ftINTEGER is 0,
            /// ftSHORTINT is 1, and so on up to ftGUID at 9.
            /// </summary>
            ftUNKNOWN = -1,
            ftINTEGER,
            ftSHORTINT,
            ftTINYINT,
            ftFLOAT,
            ftDOUBLE,
            ftBOOLEAN,
            ftCHAR_N,
            ftDATETIME,
            ftLONGINTEGER,
            ftGUID
        }

        /// <summary>
        /// Bit flags that combine per column, for example fpKEY | fpINDEX_KEY gives 0x06; fpNone
        /// (0) means no flags are set.
        /// </summary>
        [Flags]
        public enum FieldProperties
        {
            fpNone = 0x00,
            fpVAR_LENGTH = 0x01,
            fpKEY = 0x02,
            fpINDEX_KEY = 0x04,
            fpFOREIGN_KEY = 0x08,
            fpARRAY = 0x10,
        }

        /// <summary>
        /// With no padding, the marshalled size is 4 + 32 + 4 + 4 + 8 + 8 + 4 = 64 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TocHeader
        {
            public uint tocLineLength;
            /// <summary>
            /// Marshalled as exactly 32 bytes, so the array must hold 32 elements when the struct
            /// is converted to bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] dbName;
            public uint dbMajorVersion;
            public uint dbMinorVersion;
            public long schemaSectionOffset;
            public long dataSectionOffset;
            public uint numberOfTables;
        }
        
        /// <summary>
        /// One entry per table, 32 + 4 + 8 + 8 = 52 bytes, holding a fixed-width name and that
        /// table's schema and data offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TocLine
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] tableName;
            public uint tableIndex;
            public long schemaOffset;
            public long dataOffset;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SchemaHeader
        {
            public uint schemaTableDescLength;
            public uint schemaColumnDescLength;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SchemaTableDescription
        {
            public uint tableMajorVersion;
            public uint tableMinorVersion;
            public uint numberOfColumns;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SchemaColumnDescription
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] columnName;
            public UInt16 columnLength;
            /// <summary>
            /// Both enums have the default int base type, so each takes 4 bytes, making a column
            /// description 32 + 2 + 4 + 4 + 4 = 46 bytes.
            /// </summary>
            public FieldType columnFieldType;
            public FieldProperties columnBitFlags;
            public UInt32 columnReferenceTable;
        }

        /// <summary>
        /// 24 bytes: two 8-byte offsets, then the length of each record and the record count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DataHeader
        {
            public Int64 indexTableOffset;
            public Int64 dataTableOffset;
            public UInt32 recordLength;
            public UInt32 numberOfRecords;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IndexTableHeader
        {
            public UInt32 indexLineLength;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IndexTableLine
        {
            /// <summary>
            /// Each index line is one 8-byte offset to a record.
            /// </summary>
            public Int64 recordOffset;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StructDescriptor
        {
            public uint majorVersion;
            public uint minorVersion;
            public uint structLen;
        };
    }
}
