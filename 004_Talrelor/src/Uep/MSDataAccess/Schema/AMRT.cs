/*
 * Defines one row of the AMRT table as a byte-packed record whose fields map to named columns, so
 * the record can be marshalled to and from a binary layout, and provides Clone for an independent
 * copy.
 */
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    /// <summary>
    /// Sequential layout with Pack = 1 makes the field declaration order the byte order, with no
    /// padding, so reordering or retyping a field changes the binary layout.
    /// </summary>
    [TableName("AMRT")]
    [TableVersion(1, 2)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class AMRT
    {
        [ColumnName("AmrtID"), FieldProperties(FieldProperties.fpKEY | FieldProperties.fpINDEX_KEY)]
        public int amrtID = 0;

        /// <summary>
        /// I1 marshals the bool as one byte instead of the default four, keeping the packed layout
        /// exact.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsPrecursor")]
        public bool isPrecursor = false;

        [ColumnName("AverageCharge")]
        public float aveCharge = 0f;

        [ColumnName("Counts")]
        public float counts = 0f;

        [ColumnName("Response")]
        public float response = 0f;

        [ColumnName("ErrCounts")]
        public float errCounts = 0f;

        [ColumnName("ErrResponse")]
        public float errResponse = 0f;

        [ColumnName("MHPlus")]
        public double mhPlus = 0.0;

        [ColumnName("ErrMHPlus")]
        public double errMHPlus = 0.0;

        [ColumnName("RetentionTime")]
        public float rt = 0f;

        [ColumnName("ErrRetentionTime")]
        public float errRt = 0f;

        [ColumnName("FidDrift")]
        public double fidDrift = 0.0;

        [ColumnName("FidCharge")]
        public int fidCharge = 0;

        [ColumnName("ErrDrift")]
        public double errDrift = 0.0;
        
        [ColumnName("FWHM")]
        public float fwhm = 0.0f;

        [ColumnName("DriftFWHM")]
        public double DriftFwhm = 0.0;

        [ColumnName("SigmaAMU")]
        public double sigmaAMU = 0.0;

        [ColumnName("LiftOffRT")]
        public float liftOffRT = 0.0f;

        [ColumnName("InflectionUpRT")]
        public float inflectionUpRT = 0.0f;

        [ColumnName("InflectionDownRT")]
        public float inflectionDownRT = 0.0f;

        [ColumnName("TouchDownRT")]
        public float touchdownRT = 0.0f;

        /// <summary>
        /// One byte, as with isPrecursor.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("Display")]
        public bool Display = false;

        public AMRT Clone()
        {
            // All fields are value types, so this memberwise copy shares no state with the
            // original.
            return this.MemberwiseClone() as AMRT;
        }
    }
}
