/*
 * Renders each processing-settings type as mzData userParam lines. Each Convert overload builds
 * its own StringBuilder, writes lines through Param and returns the text. Overloads that take a
 * settings object return an empty string when it is null, so callers can append their results
 * unconditionally. Nested blocks come from calls into other overloads: mass measure, deisotoping
 * and mass exclusion pull in the smoothing, centroid and background-subtraction lines. Values pass
 * through Convert.ToString with the invariant culture, so numbers and booleans read the same on
 * every machine.
 */
using System.Globalization;
using System.Text;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Static helpers that render processing settings as mzData userParam elements, one per line,
    /// each preceded by the caller's indent. The mzData counterpart of MzMLParameterConverter:
    /// the same settings and rules, named for readers rather than by processing level.
    /// </summary>
    internal static class MzParameterConverter
    {
        /// <summary>
        /// Instrument type codes taken from MzMLParameterConverter, so callers of either converter
        /// pass the same values that the calibration overload compares against.
        /// </summary>
        public const int MALDI = MzMLParameterConverter.MALDI;

        public const int TOF = MzMLParameterConverter.TOF;

        public const int PSD = MzMLParameterConverter.PSD;

        /// <summary>
        /// Writes one line: the indent, then the element from MzDataConverter.getUserParam, then
        /// Tag.LINE_RETURN. For example, a double 0.5 is written as "0.5" even under a
        /// comma-decimal culture, a bool as "True", and a null value as an empty string.
        /// </summary>
        private static void Param(StringBuilder sb, string indent, string name, object value)
        {
            sb.Append(indent + MzDataConverter.getUserParam(name, System.Convert.ToString(value, CultureInfo.InvariantCulture)) + Tag.LINE_RETURN);
        }

        internal static string Convert(SubtractParameters parameters, string indent)
        {
            StringBuilder sb = new StringBuilder();
            // A null argument writes nothing. NORMAL and ADAPTIVE share the same three lines and
            // differ only in the type label. Any other SubType writes a single "None" type line,
            // so switched-off subtraction is still recorded.
            if (null != parameters)
            {
                switch (parameters.SubType)
                {
                    case SubtractParameters.SubtractType.NORMAL:
                    case SubtractParameters.SubtractType.ADAPTIVE:
                        Param(sb, indent, "Background Subtract Type", parameters.SubType == SubtractParameters.SubtractType.ADAPTIVE ? "Adaptive" : "Normal");
                        Param(sb, indent, "Background Subtract Below Curve", parameters.PercentBelow);
                        Param(sb, indent, "Background Subtract Polynomial Order", parameters.Order);
                        break;
                    default:
                        Param(sb, indent, "Background Subtract Type", "None");
                        break;
                }
            }
            return sb.ToString();
        }

        internal static string Convert(MassMeasureParameters parameters, string indent)
        {
            StringBuilder sb = new StringBuilder();
            if (null != parameters)
            {
                // Only the outer object may be null. PeakDetectParameters is dereferenced without
                // a check, and its centroid block is read unchecked in the private overload. The
                // PeakDetectionParameters XML constructor guarantees that block by throwing unless
                // exactly one CENTROID exists.
                PeakDetectionParameters peakDetection = parameters.PeakDetectParameters;
                SmoothParameters smooth = peakDetection.SmoothParameters;
                // Smoothing is optional, and when it is absent no smooth lines are written. Any
                // type other than MEAN is labelled Savitzky-Golay.
                if (null != smooth)
                {
                    Param(sb, indent, "Smooth Method", smooth.Type == SmoothParameters.SmoothType.MEAN ? "Mean" : "Savitzky-Golay");
                    Param(sb, indent, "Smooth Number", smooth.Iterations);
                    Param(sb, indent, "Smooth Window", smooth.Width);
                }
                // Output order is smoothing, then centroid, then background subtraction.
                sb.Append(Convert(peakDetection.PeakFindParameters, indent));
                sb.Append(Convert(parameters.SubtractParameters, indent));
            }
            return sb.ToString();
        }

        /// <summary>
        /// There is no null check here, so a null argument throws NullReferenceException on the
        /// first property read.
        /// </summary>
        private static string Convert(PeakFindParameters parameters, string indent)
        {
            StringBuilder sb = new StringBuilder();
            Param(sb, indent, "Centroid Top", parameters.CentroidTop);
            Param(sb, indent, "Centroid Minimum Peak Width", parameters.MinPeakWidth);
            return sb.ToString();
        }

        internal static string Convert(CombineParameters parameters, string indent)
        {
            StringBuilder sb = new StringBuilder();
            if (null != parameters)
            {
                // Each method writes only its own extra settings: Auto adds three thresholds,
                // User-input adds the first and last scan, and Centered adds nothing. Any
                // unmatched value, including an unknown code, is labelled "All".
                switch (parameters.CombineMethod)
                {
                    case CombineParameters.COMBINE_AUTO:
                        Param(sb, indent, "Combine Method", "Auto-select");
                        Param(sb, indent, "Combine High Intensity Threshold", parameters.HighIntensityThreshold);
                        Param(sb, indent, "Combine Low Intensity Threshold", parameters.LowIntensityThreshold);
                        Param(sb, indent, "Combine Low Mass Threshold", parameters.LowMassThreshold);
                        break;
                    case CombineParameters.COMBINE_CENTERED:
                        Param(sb, indent, "Combine Method", "Centered");
                        break;
                    case CombineParameters.COMBINE_USER_SELECT:
                        Param(sb, indent, "Combine Method", "User-input");
                        Param(sb, indent, "Combine First Scan", parameters.StartScan);
                        Param(sb, indent, "Combine Last Scan", parameters.EndScan);
                        break;
                    default:
                        Param(sb, indent, "Combine Method", "All");
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// MALDI writes the lock-spray settings, PSD adds the threshold, TOF writes nothing.
        /// </summary>
        internal static string Convert(CalibrateParameters parameters, string indent, int type)
        {
            StringBuilder sb = new StringBuilder();
            // Lock masses are written only when positive, so 0 or a negative value means unset and
            // the line is omitted. For example, ExtLockMass 0 and IntLockMass1 500 yield only the
            // internal mass 1 line. The scan count and tolerance are always written for MALDI and
            // PSD.
            if (null != parameters && (type == MALDI || type == PSD))
            {
                Param(sb, indent, "Calibrate Lockspray Average Scans", parameters.LockSprayScans);
                if (parameters.ExtLockMass > 0)
                {
                    Param(sb, indent, "Calibrate External Lock Mass", parameters.ExtLockMass);
                }
                if (parameters.IntLockMass1 > 0)
                {
                    Param(sb, indent, "Calibrate Internal Lock Mass 1", parameters.IntLockMass1);
                }
                if (parameters.IntLockMass2 > 0)
                {
                    Param(sb, indent, "Calibrate Internal Lock Mass 2", parameters.IntLockMass2);
                }
                if (type == PSD)
                {
                    Param(sb, indent, "Calibrate Threshold", parameters.Threshold);
                    // Any threshold type other than THRESHOLD_TYPE_COUNTS is labelled Percentage.
                    Param(sb, indent, "Calibrate Threshold Type", parameters.ThresholdType == CalibrateParameters.THRESHOLD_TYPE_COUNTS ? "Counts" : "Percentage");
                }
                Param(sb, indent, "Calibrate Tolerance", parameters.MassWindow);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The method line, then the settings of the chosen method only; an unknown method writes
        /// nothing.
        /// </summary>
        internal static string Convert(MaxEntLiteParameters maxEntLiteParams, MaxEntThreeParameters maxEnt3Params,
            BayesSprayParameters bayesSprayParams, int deisotopingMethod, string indent)
        {
            StringBuilder sb = new StringBuilder();
            // Only the parameter object of the selected method is read, so the other two may be
            // null, but the selected one is dereferenced without a check. None and Transform write
            // only the method line, and an unrecognised code returns an empty string.
            switch (deisotopingMethod)
            {
                case ProcessingParameters.DEISO_NONE:
                    Param(sb, indent, "Deisotope Method", "None");
                    break;
                case ProcessingParameters.DEISO_TRANSFORM:
                    Param(sb, indent, "Deisotope Method", "Transform");
                    break;
                case ProcessingParameters.DEISO_MAXENT3:
                    Param(sb, indent, "Deisotope Method", "MaxEnt3");
                    Param(sb, indent, "MaxEnt3 Compress Data", maxEnt3Params.CompressData);
                    Param(sb, indent, "MaxEnt3 Iterations Per Ensemble Member", maxEnt3Params.Iterations);
                    Param(sb, indent, "MaxEnt3 Number Of Ensemble Members", maxEnt3Params.Ensembles);
                    // Each deisotoping method carries its own background subtraction, appended
                    // after its settings and empty when that block is null.
                    sb.Append(Convert(maxEnt3Params.SubtractParameters, indent));
                    break;
                case ProcessingParameters.DEISO_BAYESSPRAY:
                    Param(sb, indent, "Deisotope Method", "BayesSpray");
                    Param(sb, indent, "BayesSpray Minimum Charges", bayesSprayParams.MinNumCharges);
                    Param(sb, indent, "BayesSpray Maximum Charges", bayesSprayParams.MaxNumCharges);
                    Param(sb, indent, "BayesSpray Maximum Features", bayesSprayParams.MaxFeatures);
                    Param(sb, indent, "BayesSpray Objects", bayesSprayParams.Objects);
                    Param(sb, indent, "BayesSpray Xplore", bayesSprayParams.Xplore);
                    Param(sb, indent, "BayesSpray Instrument", bayesSprayParams.Instrument);
                    sb.Append(Convert(bayesSprayParams.SubtractParameters, indent));
                    break;
                case ProcessingParameters.DEISO_MAXENT_LITE:
                    Param(sb, indent, "Deisotope Method", "MaxentLite");
                    Param(sb, indent, "MaxentLite Automatic Thresholds", maxEntLiteParams.AutoThreshold);
                    Param(sb, indent, "MaxentLite Maximum Charges", maxEntLiteParams.MaximumCharges);
                    Param(sb, indent, "MaxentLite Minimum Charges", maxEntLiteParams.MinimumCharges);
                    Param(sb, indent, "MaxentLite Threshold", maxEntLiteParams.Threshold);
                    sb.Append(Convert(maxEntLiteParams.SubtractParameters, indent));
                    break;
            }
            return sb.ToString();
        }

        internal static string Convert(ChromatogramParameters parameters, string indent)
        {
            StringBuilder sb = new StringBuilder();
            if (null != parameters)
            {
                Param(sb, indent, "Chromatogram Minimum Peak Width", parameters.MinPeakWidth);
                Param(sb, indent, "Chromatogram Maximum Peak Width", parameters.MaxPeakWidth);
                Param(sb, indent, "Chromatogram Expected Peak Width", parameters.ExpectedPeakWidth);
                Param(sb, indent, "Chromatogram Peak Width Unit", Unit(parameters.PeakWidthUnit));
                Param(sb, indent, "Chromatogram Start", parameters.Start);
                Param(sb, indent, "Chromatogram Stop", parameters.Stop);
                Param(sb, indent, "Chromatogram Range Unit", Unit(parameters.RangeUnit));
                Param(sb, indent, "Chromatogram Threshold", parameters.Threshold);
                Param(sb, indent, "Chromatogram Automatic Thresholds", parameters.AutomaticThresholds);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Chromatogram units as the parameters document names them: 1 retention time, else scans.
        /// </summary>
        private static string Unit(int unit)
        {
            // Only 1 maps to "RT". Any other value, such as 0 or 2, maps to "SCANS".
            return unit == 1 ? "RT" : "SCANS";
        }

        internal static string Convert(ExcludeMassRangeParameters parameters, string indent)
        {
            StringBuilder sb = new StringBuilder();
            if (null != parameters)
            {
                Param(sb, indent, "Exclude Mass Range Start Mass", parameters.StartMass);
                Param(sb, indent, "Exclude Mass Range End Mass", parameters.EndMass);
                // Reuses the centroid overload, which has no null check, so PeakFindParams must be
                // set whenever parameters is not null.
                sb.Append(Convert(parameters.PeakFindParams, indent));
            }
            return sb.ToString();
        }

        internal static string Convert(PSDPeakMatchingParameters parameters, string indent)
        {
            StringBuilder sb = new StringBuilder();
            if (null != parameters)
            {
                Param(sb, indent, "PSD Fragment Intensity Threshold", parameters.FragIntenThreshold);
                Param(sb, indent, "PSD Fragment Match Window", parameters.FragMatchWindow);
                Param(sb, indent, "PSD Number Of Precursors", parameters.NumberOfPrecursors);
                Param(sb, indent, "PSD Precursor Match Window", parameters.PrecursorMatchWindow);
                Param(sb, indent, "PSD Report Monoisotopic Fragment Masses", parameters.MonoisoFragMass);
                // Both calibration fields default to empty strings in PSDPeakMatchingParameters. A
                // block read without CAL_INI_FILE therefore still writes these two lines, with
                // empty values.
                Param(sb, indent, "Calibration File Path", parameters.CalIniPath);
                Param(sb, indent, "Calibration File Contents", parameters.CalIniContents);
            }
            return sb.ToString();
        }
    }
}
