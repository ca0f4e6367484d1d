/*
 * Declares a disposable converter between drift representations: raw drift bins, raw drift times,
 * m/z-aligned drift times, and reduced or full CCS values. Each method maps a whole input array.
 * Conversions that depend on m/z, retention time or charge take those values as further arrays
 * beside the input. The calibration settings used are exposed as a string.
 */
using System;

namespace Talrelor.MSDataAccess {
    public interface IDriftTimeAndCCSHandler : IDisposable {
        string GetDriftAndCCSCalibrationSettings();

        double[] RawDriftBinToRawDriftTime(double[] rawDriftBins);

        double[] RawDriftTimeToRawDriftBin(double[] rawDriftTimes);

        double[] RawDriftBinToAlignedDriftTime(double[] rawDriftBins, double[] mzVals);

        double[] AlignedDriftTimeToRawDriftBin(double[] alignedDriftTime, double[] mzVals);

        double[] AlignedDriftTimeToRawDriftTime(double[] alignedTime, double[] mzVals);

        double[] RawDriftTimeAlignedDriftTime(double[] rawDriftTime, double[] mzVals);

        double[] RawDriftBinToReducedCCS(double[] rawDriftBins, double[] mzVals, double[] retentionTimes);

        double[] ReducedCCSToRawDriftBin(double[] reducedCCS, double[] mzVals, double[] retentionTimes);

        double[] CCSToReducedCCS(double[] ccs, double[] mzVals, int[] charge);

        double[] ReducedCCSToCCS(double[] reducedCCS, double[] mzVals, int[] charge);
    };
}
