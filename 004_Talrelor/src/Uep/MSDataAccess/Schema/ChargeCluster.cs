/*
 * Row of the ChargeCluster table, keyed by clusterID and tied to an AMRT row through amrtID. Most
 * measurements come with an error column beside them: counts, response, MH+, retention time and
 * drift. Retention times and FWHM are floats, while masses, drift and SigmaAMU are doubles, so a
 * changed type shifts every later field in the packed layout. The three arrays at the end hold
 * references, and their lengths are not fixed by the layout.
 */
using System.Runtime.InteropServices;
using static Talrelor.Uep.MSDataAccess.BinaryFormat;

namespace Talrelor.Uep.MSDataAccess.Schema
{
    /// <summary>
    /// One charge state of an AMRT with its isotope arrays: a variable length record, written
    /// through ToBinary.
    /// </summary>
    [TableName("ChargeCluster")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class ChargeCluster
    {
        [ColumnName("ClusterID"), FieldProperties(FieldProperties.fpKEY | FieldProperties.fpINDEX_KEY)]
        public int clusterID;

        [ColumnName("AmrtID"), ForeignKey("AMRT")]
        public int amrtID;

        /// <summary>
        /// MarshalAs I1 stores the bool as one byte instead of the default four-byte Win32 BOOL,
        /// keeping the packed layout exact.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsPrecursor")]
        public bool isPrecursor;

        /// <summary>
        /// A byte, so the charge is limited to 0 through 255.
        /// </summary>
        [ColumnName("Charge")]
        public byte charge;

        [ColumnName("Counts")]
        public float counts;

        [ColumnName("Response")]
        public float response;

        [ColumnName("ErrCounts")]
        public float errCounts;

        [ColumnName("ErrResponse")]
        public float errResponse;

        [ColumnName("MHPlus")]
        public double mhPlus;

        [ColumnName("ErrMHPlus")]
        public double errMHPlus;

        [ColumnName("RetentionTime")]
        public float rt;

        [ColumnName("ErrRetentionTime")]
        public float errRt;

        [ColumnName("Drift")]
        public double Drift;

        [ColumnName("ErrDrift")]
        public double errDrift;

        [ColumnName("FWHM")]
        public float fwhm;

        [ColumnName("DriftFWHM")]
        public double DriftFwhm;

        [ColumnName("SigmaAMU")]
        public double sigmaAMU;

        [ColumnName("LiftOffRT")]
        public float liftOffRT;

        [ColumnName("InflectionUpRT")]
        public float inflectionUpRT;

        [ColumnName("InflectionDownRT")]
        public float inflectionDownRT;

        [ColumnName("TouchDownRT")]
        public float touchdownRT;

        /// <summary>
        /// Isotope ids, isotope numbers and corrected counts are separate arrays, and nothing here
        /// requires them to have equal lengths.
        /// </summary>
        [ColumnName("IsotopeIDs")]
        public int[] isotopeIDs;

        [ColumnName("IsotopeNumbers")]
        public int[] isotopeNumbers;

        [ColumnName("CorrectedCounts")]
        public double[] correctedCounts;
    }
}
