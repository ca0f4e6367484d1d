/*
 * Declares the ProcessingProgram table row: a Guid key, four text columns and two timestamps.
 * Because the strings have no fixed width, RecordExtensions.ToBinary encodes each ColumnName field
 * by its type instead of copying the object's memory.
 */
using System;
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    /// <summary>
    /// Variable length record (strings without a fixed width); written through ToBinary.
    /// </summary>
    [TableName("ProcessingProgram")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class ProcessingProgram
    {
        /// <summary>
        /// The Guid key is encoded by ToBinary as the 16 bytes of Guid.ToByteArray.
        /// </summary>
        [ColumnName("ProcessorID"), FieldProperties(FieldProperties.fpKEY | FieldProperties.fpINDEX_KEY)]
        public Guid ProcessorID;

        [ColumnName("Program")]
        public string program;

        [ColumnName("Version")]
        public string version;

        [ColumnName("Cmdline")]
        public string cmdline;

        [ColumnName("OverrideCmdline")]
        public string overrideCmdline;

        /// <summary>
        /// Both DateTime columns go through BinaryFileWriter.DateTimeToLong before their bytes are
        /// written.
        /// </summary>
        [ColumnName("CompileTimeStamp")]
        public DateTime compileTimeStamp;

        [ColumnName("ProcessDateTime")]
        public DateTime processDateTime;
    }
}
