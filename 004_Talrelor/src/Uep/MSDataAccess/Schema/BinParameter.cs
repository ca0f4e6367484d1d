/*
 * Fixed-layout row of the BinParameter table. The attributes name the table and columns and mark
 * binParameterID as key and index key. Pack = 1 keeps the int and two floats back to back: 4 + 4 +
 * 4 = 12 bytes.
 */
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    [TableName("BinParameter")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class BinParameter
    {
        [ColumnName("BinParameterID"), FieldProperties(FieldProperties.fpKEY | FieldProperties.fpINDEX_KEY)]
        public int binParameterID;

        [ColumnName("RtBinWindowFractionFWHM")]
        public float rtBinWindowFractionFWHM;

        [ColumnName("BinIntensityThreshold")]
        public float binIntensityThreshold;
    }
}
