/*
 * Declares the InstrumentInfo table row: a single integer column flagged as key and index key,
 * packed with no padding between fields.
 */
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    [TableName("InstrumentInfo")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class InstrumentInfo
    {
        [ColumnName("InstrumentInfoID"), FieldProperties(FieldProperties.fpKEY | FieldProperties.fpINDEX_KEY)]
        public int instrumentInfoID;
    }
}
