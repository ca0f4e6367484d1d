/*
 * Packed row of the DeIsotopeResult table, keyed by its own id and linked to ProcessingProgram by
 * the processor Guid. CSOffset rows refer back to it through DeIsotopeResultID. The fields take 4
 * + 16 + 4 + 4 + 4 × 8 = 60 bytes.
 */
using System;
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    [TableName("DeIsotopeResult")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class DeIsotopeResult
    {
        [ColumnName("DeIsotopeResultID"), FieldProperties(FieldProperties.fpKEY | FieldProperties.fpINDEX_KEY)]
        public int DeIsotopeResultID;

        [ColumnName("ProcessorID"), ForeignKey("ProcessingProgram")]
        public Guid ProcessorID;

        /// <summary>
        /// Unlike ProcessorID, the parameter and peak-detect ids carry no ForeignKey attribute.
        /// </summary>
        [ColumnName("DeIsotopeParameterID")]
        public int deIsotopeParameterID;

        [ColumnName("PeakDetectResultID")]
        public int peakDetectResultID;

        /// <summary>
        /// Minimum MH+ and intensity thresholds are each kept separately for the LE and HE sides.
        /// </summary>
        [ColumnName("MinLEMHPlus")]
        public double MinLEMHPlus;

        [ColumnName("MinHEMHPlus")]
        public double MinHEMHPlus;

        [ColumnName("MinLEIntenThresh")]
        public double MinLEIntenThresh;

        [ColumnName("MinHEIntenThresh")]
        public double MinHEIntenThresh;
    }
}
