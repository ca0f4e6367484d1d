/*
 * Row of the BinResult table, linked by a Guid to ProcessingProgram and by id to BinParameter. The
 * sequential Pack = 1 layout places the fields without padding: 4 + 16 + 4 + 4 + 4 = 32 bytes.
 */
using System;
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    [TableName("BinResult")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class BinResult
    {
        [ColumnName("BinResultID"), FieldProperties(FieldProperties.fpKEY | FieldProperties.fpINDEX_KEY)]
        public int BinResultID;

        [ColumnName("ProcessorID"), ForeignKey("ProcessingProgram")]
        public Guid ProcessorID;

        /// <summary>
        /// Holds the binParameterID key of a BinParameter row.
        /// </summary>
        [ColumnName("BinParameterID"), ForeignKey("BinParameter")]
        public int BinParameterID;

        [ColumnName("RtBinWindowFractionFWHM")]
        public float RtBinWindowFractionFWHM;

        [ColumnName("DriftLowHighOffset")]
        public float DriftLowHighOffset;
    }
}
