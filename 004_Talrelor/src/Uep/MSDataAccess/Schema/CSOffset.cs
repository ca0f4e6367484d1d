/*
 * Packed row of the CSOffset table, one per charge state, pointing to its DeIsotopeResult row
 * through DeIsotopeResultID. With no padding, the fields take 4 + 4 + 4 + 8 = 20 bytes.
 */
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    /// <summary>
    /// Charge state dependent mass offset of a de-isotope result.
    /// </summary>
    [TableName("CSOffset")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class CSOffset
    {
        [ColumnName("CSOffsetID"), FieldProperties(FieldProperties.fpKEY | FieldProperties.fpINDEX_KEY)]
        public int CSOffsetID;

        [ColumnName("DeIsotopeResultID"), ForeignKey("DeIsotopeResult")]
        public int DeIsotopeResultID;

        [ColumnName("ChargeState")]
        public int ChargeState;

        [ColumnName("OffsetPPM")]
        public double OffsetPPM;
    }
}
