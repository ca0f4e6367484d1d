/*
 * Declares a disposable reader for accurate-mass channel data. Retention times, scan-statistics
 * fields and set masses come back as arrays. Scans are read by retention time plus an offset, by
 * scan number, or by scan and drift number, either as doubles or as raw mass indices, counts and
 * flags. Drift-time and CCS conversions are handed to a separate handler that the reader creates.
 */
using System;

namespace Talrelor.MSDataAccess {
    public interface IAccurateMassChannelReader : IDisposable {
        int Status { get; }

        double[] GetRTs();

        double[] GetScanStatsField(string fieldName);

        double[] GetSetMasses();

        /// <summary>
        /// Because rt is passed by ref, an implementation can write a different retention time back
        /// to the caller.
        /// </summary>
        IAccurateMassChannelReader GetScan(ref double rt, ref double[] masses, ref double[] intensities, int offsetFromRt);

        IAccurateMassChannelReader GetScan(int scanNumber, ref double[] masses, ref double[] intensities);

        IAccurateMassChannelReader GetScan(int scanNumber, int driftNumber, ref double[] masses, ref double[] intensities);

        IAccurateMassChannelReader GetRawMassAxis(ref int startPos, ref int endPos);

        IAccurateMassChannelReader GetRawScan(int scanNumber, int driftNumber, ref int[] massesIndices, ref int[] counts, ref byte[] scanFlags);

        IAccurateMassChannelReader GetRawScan(int scanNumber, ref int[] massesIndices, ref int[] counts, ref byte[] scanFlags);

        IDriftTimeAndCCSHandler CreateDriftTimeAndCCSHandler();
    };
}
