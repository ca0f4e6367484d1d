/*
 * Converts ion mobility drift bins to drift times, aligned drift times or collision cross sections
 * by delegating to a handler built from JSON calibration settings. Each method wraps its single
 * input in a one-element array and returns element 0. Whether calibration data exists is decided
 * once, at construction, and it selects the path ConvertBinToCalibratedValue takes. Disposing
 * releases the handler.
 */
using System;
using Newtonsoft.Json.Linq;
using Nonlinear.RawDataReader.Interfaces;
using Talrelor.MSDataAccess;

namespace UnifiReader
{
    public class IonMobilityCalculator : IIonMobilityCalculator, IDisposable
    {
        private readonly IDriftTimeAndCCSHandler handler;
        private readonly bool hasCalibration;

        public IonMobilityCalculator(JObject settings)
        {
            // The factory takes the settings as JSON text, so the object is serialized back to a
            // string.
            handler = Factory.CreateDriftTimeAndCCSHandler(settings.ToString());
            hasCalibration = UepDriftAndCcsCalibrationSettingsReader.
                             ContainsNonNullReducedCollisionCrossSectionArray(settings);
        }

        // The bin number is always the physical bin number
        public double ConvertBinToDriftTime(int bin)
        {
            return handler.RawDriftBinToRawDriftTime(new double[] { bin })[0];
        }

        public double ConvertBinToAlignedDriftTime(int bin, double mz)
        {
            return handler.RawDriftBinToAlignedDriftTime(new double[] { bin }, new double[] { mz })[0];
        }

        public double ConvertBinToCalibratedValue(int bin, double mz, int charge, TimeSpan retentionTime)
        {
            if (hasCalibration)
            {
                // Retention time goes in as minutes, so 90 seconds is passed as 1.5.
                double[] reducedCCS =
                    handler.RawDriftBinToReducedCCS(new double[] { bin }, new double[] { mz },
                                                    new double[] { retentionTime.TotalMinutes });
                // The reduced value is turned into a cross section using the ion's m/z and charge.
                return handler.ReducedCCSToCCS(reducedCCS, new double[] { mz }, new int[] { charge })[0];
            }

            // Without calibration this returns the same raw drift time as ConvertBinToDriftTime,
            // and HasCalibration tells which unit a caller got.
            return handler.RawDriftBinToRawDriftTime(new double[] { bin })[0];
        }

        public int ConvertDriftTimeToBin(double driftTime)
        {
            // The cast truncates toward zero, so 12.7 becomes bin 12.
            return (int)handler.RawDriftTimeToRawDriftBin(new double[] { driftTime })[0];
        }

        public bool HasCalibration
        {
            get
            {
                return hasCalibration;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is not run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                handler.Dispose();
            }
        }

        /// <summary>
        /// Finalizer, in case client doesn't dispose it. The handler frees its native calibrator
        /// through its own finalizer, and may be missing when the constructor failed.
        /// </summary>
        ~IonMobilityCalculator()
        {
            Dispose(false);
        }

        #endregion
    }
}
