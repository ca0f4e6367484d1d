/*
 * Builds fragments of mzML XML as strings, one `<userParam name="Level N SECTION KEY"
 * value="..."/>` element per setting, each followed by Tag.LINE_RETURN. Every method is static and
 * owns its own StringBuilder, so no state is shared and calls can be made in any order. Composite
 * overloads (mass measure, peak detection, excluded mass range, deisotoping, MaxEnt, BayesSpray)
 * build their result by concatenating the strings returned by narrower overloads. The output order
 * therefore follows the call order, and the same level number is passed down unchanged so that
 * every nested entry carries the same "Level N" prefix. Doubles are formatted with the invariant
 * culture, and only the two calibration-file strings are XML-escaped.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using Talrelor.Uep.MSDataAccess.MZML;
namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Stateless holder of static string builders; nothing is cached between calls, and callers
    /// join the returned fragments into the surrounding mzML themselves.
    /// </summary>
    internal class MzMLParameterConverter
    {
        /// <summary>
        /// Type codes read by the calibration Convert overload: MALDI routes to the lock-mass
        /// writer, PSD to the writer that also records thresholds, and TOF to the TOF writer; any
        /// other value makes that overload return an empty string.
        /// </summary>
        public const int MALDI = 1;

        public const int TOF = 2;

        /// <summary>
        /// PSD output repeats every MALDI entry and inserts THRESHOLD and THRESHOLD_TYPE just
        /// before TOLERANCE.
        /// </summary>
        public const int PSD = 3;

        /// <summary>Convert the given background subtraction parameter into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the SubtractParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, SubtractParameters parameters)
        {
            // The builder stays empty when parameters is null, so nested callers such as the
            // MaxEnt and BayesSpray writers add nothing for an absent subtraction setting rather
            // than failing.
            StringBuilder sb = new StringBuilder();

            if (null != parameters)
            {
                double percentBelow = parameters.PercentBelow;
                int order = parameters.Order;
                int subType = parameters.SubType;

                // NORMAL and ADAPTIVE share one branch that writes three entries, and the TYPE
                // value is chosen inside that branch. Example: level 2, ADAPTIVE, percent 12.5,
                // order 3 gives BELOW_CURVE=12.5, POLYNOMIAL_ORDER=3 and TYPE=Adaptive, each
                // prefixed with "Level 2 BACKGROUND_SUBTRACT".
                switch (subType)
                {
                    case SubtractParameters.SubtractType.NORMAL:
                    case SubtractParameters.SubtractType.ADAPTIVE:
                        sb.Append("<userParam name=\"Level ");
                        sb.Append(level);
                        sb.Append(" BACKGROUND_SUBTRACT BELOW_CURVE\" value=\"");
                        // The invariant culture keeps a dot as the decimal separator, so 12.5 is
                        // never written as 12,5 on a machine whose locale uses a comma.
                        sb.Append(percentBelow.ToString(CultureInfo.InvariantCulture));
                        sb.Append("\"/>");
                        sb.Append(Tag.LINE_RETURN);
                        sb.Append("<userParam name=\"Level ");
                        sb.Append(level);
                        sb.Append(" BACKGROUND_SUBTRACT POLYNOMIAL_ORDER\" value=\"");
                        sb.Append(order);
                        sb.Append("\"/>");
                        sb.Append(Tag.LINE_RETURN);
                        sb.Append("<userParam name=\"Level ");
                        sb.Append(level);
                        sb.Append(" BACKGROUND_SUBTRACT TYPE\" value=\"");
                        sb.Append(subType == SubtractParameters.SubtractType.ADAPTIVE ? "Adaptive" : "Normal");
                        sb.Append("\"/>");
                        sb.Append(Tag.LINE_RETURN);
                        break;
                    // Any subtype outside the two known values writes only TYPE=None. The percent
                    // and order settings are not recorded in this case, even if they are set.
                    default:
                        sb.Append("<userParam name=\"Level ");
                        sb.Append(level);
                        sb.Append(" BACKGROUND_SUBTRACT TYPE\" value=\"None\"/>");
                        sb.Append(Tag.LINE_RETURN);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>Convert the given MassMeasureParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the MassMeasureParamters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, MassMeasureParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // Only this object is null-checked. When it is present, the peak-detection entries are
            // always written before the subtraction entries.
            if (null != parameters)
            {
                // The peak-detection overload reads its argument's members without a null check,
                // so this step expects PeakDetectParameters to be set.
                sb.Append(Convert(level, parameters.PeakDetectParameters));
                // The subtraction overload returns an empty string for null, so a missing
                // subtraction setting simply adds nothing here.
                sb.Append(Convert(level, parameters.SubtractParameters));
            }

            return sb.ToString();
        }

        /// <summary>Convert the given PeakDetectionParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the PeakDetectionParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, PeakDetectionParameters parameters)
        {
            // No null check guards parameters here, so it must be non-null. The smoothing entries
            // come first and the centroid entries follow.
            StringBuilder sb = new StringBuilder();

            // The smoothing overload tolerates a null argument and returns an empty string, while
            // the peak-find overload on the next line does not.
            sb.Append(Convert(level, parameters.SmoothParameters));
            sb.Append(Convert(level, parameters.PeakFindParameters)); 

            return sb.ToString();
        }

        /// <summary>Convert the given SmoothParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the SmoothParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, SmoothParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            if (null != parameters)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" SMOOTH METHOD\" value=\"");
                // MEAN writes Mean. SAVITZKY and every unrecognised type fall through to
                // Savitzky-Golay, so an unknown smoothing type is still written as a method rather
                // than left out.
                switch (parameters.Type)
                {
                    case SmoothParameters.SmoothType.MEAN:
                        sb.Append("Mean\"/>");
                        sb.Append(Tag.LINE_RETURN);
                        break;
                    case SmoothParameters.SmoothType.SAVITZKY:
                    default:
                        sb.Append("Savitzky-Golay\"/>");
                        sb.Append(Tag.LINE_RETURN);
                        break;
                }
                // After METHOD, the iteration count and the window width follow in fixed order, as
                // SMOOTH NUMBER and SMOOTH WINDOW.
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" SMOOTH NUMBER\" value=\"");
                sb.Append(parameters.Iterations);
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" SMOOTH WINDOW\" value=\"");
                sb.Append(parameters.Width);
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
            }

            return sb.ToString();
        }

        /// <summary>Convert the given PeakFindParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the PeakFindParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, PeakFindParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // Two entries, CENTROID_TOP then MIN_PEAK_WIDTH, are written with their values
            // appended as-is. parameters must be non-null because its members are read directly.
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CENTROID CENTROID_TOP\" value=\"");
            sb.Append(parameters.CentroidTop);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CENTROID MIN_PEAK_WIDTH\" value=\"");
            sb.Append(parameters.MinPeakWidth);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            return sb.ToString();
        }

        /// <summary>Convert the given CombineParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the CombineParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, CombineParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" COMBINE METHOD\" value=\"");
            // Every branch first closes the METHOD entry. Only the AUTO and USER_SELECT branches
            // then add extra entries. Example: level 1, user select, scans 5 to 9 gives
            // METHOD=User-input, then USER_INPUT FIRST=5 and USER_INPUT LAST=9.
            switch (parameters.CombineMethod)
            {
                case CombineParameters.COMBINE_ALL:
                    sb.Append("All");
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    break;
                case CombineParameters.COMBINE_AUTO:
                    sb.Append("Auto-select");
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);

                    // The three auto-select thresholds are written only in this branch. For the
                    // All, Centered and User-input methods they are not recorded, whatever their
                    // values.
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" AUTO_SELECT HIGH_INTENSITY_THRESHOLD\" value=\"");
                    // The threshold values go through the invariant culture, like the other
                    // doubles in this class, so the decimal point is always a dot.
                    sb.Append(parameters.HighIntensityThreshold.ToString(CultureInfo.InvariantCulture));
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" AUTO_SELECT LOW_INTENSITY_THRESHOLD\" value=\"");
                    sb.Append(parameters.LowIntensityThreshold.ToString(CultureInfo.InvariantCulture));
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" AUTO_SELECT LOW_MASS_THRESHOLD\" value=\"");
                    sb.Append(parameters.LowMassThreshold.ToString(CultureInfo.InvariantCulture));
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    break;
                case CombineParameters.COMBINE_CENTERED:
                    sb.Append("Centered");
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    break;
                case CombineParameters.COMBINE_USER_SELECT:
                    sb.Append("User-input");
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);

                    // The start and end scans are recorded only when combining is user-selected,
                    // and the start scan is always written before the end scan.
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" USER_INPUT FIRST\" value=\"");
                    sb.Append(parameters.StartScan);
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" USER_INPUT LAST\" value=\"");
                    sb.Append(parameters.EndScan);
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    break;
                // An unknown method is written as "All".
                default:
                    sb.Append("All");
                    sb.Append("\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    break;
            }

            return sb.ToString();
        }

        /// <summary>Convert the given CalibrateParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the CalibrateParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, CalibrateParameters parameters, int type)
        {
            StringBuilder sb = new StringBuilder();

            // The type code picks the writer. Unknown codes reach the default branch and return an
            // empty string. parameters is passed on unchecked, and the MALDI and PSD writers read
            // its members directly, so they need a non-null object.
            switch (type)
            {
                case MALDI:
                    sb.Append(ConvertMaldiCalibrateParameters(level, parameters));
                    break;
                case PSD:
                    sb.Append(ConvertPSDCalibrateParameters(level, parameters));
                    break;
                case TOF:
                    sb.Append(ConvertTofCalibrateParameters(level, parameters));
                    break;
                default:
                    break;
            }

            return sb.ToString();
        }

        /// <summary>Convert the given Maldi CalibrateParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the CalibrateParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string ConvertMaldiCalibrateParameters(int level, CalibrateParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // LOCKSPRAY_AVG_SCANS opens the output and TOLERANCE closes it. Both are written
            // unconditionally, with the optional lock-mass entries between them.
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CALIBRATE LOCKSPRAY_AVG_SCANS\" value=\"");
            sb.Append(parameters.LockSprayScans);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            // A lock mass of zero or below counts as unset and is omitted. Example: ExtLockMass 0,
            // IntLockMass1 500.5, IntLockMass2 0 writes only LOCK_MASS_INT_1 between the scan
            // count and the tolerance.
            if (parameters.ExtLockMass > 0)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" CALIBRATE LOCK_MASS_EXT\" value=\"");
                sb.Append(parameters.ExtLockMass.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
            }
            if (parameters.IntLockMass1 > 0)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" CALIBRATE LOCK_MASS_INT_1\" value=\"");
                sb.Append(parameters.IntLockMass1.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
            }
            // Each of the three lock masses is tested on its own, so any subset can appear.
            // Whichever ones appear keep the order EXT, INT_1, INT_2.
            if (parameters.IntLockMass2 > 0)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" CALIBRATE LOCK_MASS_INT_2\" value=\"");
                sb.Append(parameters.IntLockMass2.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
            }

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CALIBRATE TOLERANCE\" value=\"");
            // MassWindow is written with the invariant culture, so the tolerance keeps a dot
            // decimal separator.
            sb.Append(parameters.MassWindow.ToString(CultureInfo.InvariantCulture));
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            return sb.ToString();
        }

        /// <summary>Convert the given PSD CalibrateParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the CalibrateParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string ConvertPSDCalibrateParameters(int level, CalibrateParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // This writer starts exactly like the MALDI one: scan count, then the same
            // positive-only lock-mass tests.
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CALIBRATE LOCKSPRAY_AVG_SCANS\" value=\"");
            sb.Append(parameters.LockSprayScans);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            if (parameters.ExtLockMass > 0)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" CALIBRATE LOCK_MASS_EXT\" value=\"");
                sb.Append(parameters.ExtLockMass.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
            }
            if (parameters.IntLockMass1 > 0)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" CALIBRATE LOCK_MASS_INT_1\" value=\"");
                sb.Append(parameters.IntLockMass1.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
            }
            if (parameters.IntLockMass2 > 0)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" CALIBRATE LOCK_MASS_INT_2\" value=\"");
                sb.Append(parameters.IntLockMass2.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
            }

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CALIBRATE THRESHOLD\" value=\"");
            // The threshold number is appended as-is. Its unit is recorded separately in the
            // THRESHOLD_TYPE entry that follows.
            sb.Append(parameters.Threshold);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            // COUNTS writes Counts; PERCENTAGE and any other value write Percentage. These two
            // elements end with " />", a space before the slash, which is still well-formed XML.
            switch (parameters.ThresholdType)
            {
                case CalibrateParameters.THRESHOLD_TYPE_COUNTS:
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" CALIBRATE THRESHOLD_TYPE\" value=\"Counts\" />");
                    sb.Append(Tag.LINE_RETURN);
                    break;
                case CalibrateParameters.THRESHOLD_TYPE_PERCENTAGE:
                default:
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" CALIBRATE THRESHOLD_TYPE\" value=\"Percentage\" />");
                    sb.Append(Tag.LINE_RETURN);
                    break;
            }

            // TOLERANCE comes last here, just as in the MALDI output, so both writers end with the
            // same entry.
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CALIBRATE TOLERANCE\" value=\"");
            sb.Append(parameters.MassWindow.ToString(CultureInfo.InvariantCulture));
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            return sb.ToString();
        }

        /// <summary>Convert the given TOF CalibrateParameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the CalibrateParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string ConvertTofCalibrateParameters(int level, CalibrateParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            if (null != parameters)
            {
            }

            return sb.ToString();
        }

        /// <summary>Convert the given ExcludeMassRange parameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the ExcludeMassRangeParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, ExcludeMassRangeParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // A null object yields an empty string. Otherwise the start and end masses are written
            // first, followed by the centroid entries from the nested peak-find settings.
            if (null != parameters)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" EXCLUDE_MASS_RANGE START_MASS\" value=\"");
                // Both mass bounds use the invariant culture. Their order is written exactly as
                // given; start is not compared with end.
                sb.Append(parameters.StartMass.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" EXCLUDE_MASS_RANGE END_MASS\" value=\"");
                sb.Append(parameters.EndMass.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
                // The peak-find overload reads its argument without a null check, so
                // PeakFindParams must be set whenever this object is non-null.
                sb.Append(Convert(level, parameters.PeakFindParams));
            }
            return sb.ToString();
        }

        /// <summary>Convert the given PsdPeakMatch parameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the PSDPeakMatchingParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, PSDPeakMatchingParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // No null check, so parameters must be non-null. Seven entries are written in fixed
            // order: fragment threshold, fragment window, precursor count, precursor window, the
            // monoisotopic flag, then the calibration file path and contents.
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" PSD_PEAK_MATCHING FRAGMENT_INTENSITY_THRESHOLD\" value=\"");
            sb.Append(parameters.FragIntenThreshold.ToString(CultureInfo.InvariantCulture));
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" PSD_PEAK_MATCHING FRAGMENT_MATCH_WINDOW\" value=\"");
            sb.Append(parameters.FragMatchWindow.ToString(CultureInfo.InvariantCulture));
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" PSD_PEAK_MATCHING NUM_PRECURSORS\" value=\"");
            // The precursor count and the monoisotopic flag below are appended without a culture
            // argument, unlike the window and threshold doubles around them.
            sb.Append(parameters.NumberOfPrecursors);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" PSD_PEAK_MATCHING PRECURSOR_MATCH_WINDOW\" value=\"");
            sb.Append(parameters.PrecursorMatchWindow.ToString(CultureInfo.InvariantCulture));
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" PSD_PEAK_MATCHING REPORT_MONOISO_FRAGMENT_MASSES\" value=\"");
            sb.Append(parameters.MonoisoFragMass);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CAL_INI_FILE PATH\" value=\"");
            // SecurityElement.Escape replaces <, >, &, the double quote and the apostrophe with
            // entity references. This stops a double quote in the path from ending the value
            // attribute early; for example, a & b becomes a &amp; b. Escape returns null for null
            // input, and appending a null string adds nothing.
            sb.Append(SecurityElement.Escape(parameters.CalIniPath));
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" CAL_INI_FILE CONTENTS\" value=\"");
            // The whole contents string gets the same escaping and is stored in a single attribute
            // value.
            sb.Append(SecurityElement.Escape(parameters.CalIniContents));
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            return sb.ToString();
        }

        /// <summary>Convert the given deisotoping parameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="maxEntLiteParams">the MaxEntLiteParameters object</param>
        /// <param name="maxEnt3Params">the MaxEntThreeParameters object</param>
        /// <param name="bayesSprayParams">the BayesSprayParameters object</param>
        /// <param name="deisotopingMethod">the method to deisotope with</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level,
            MaxEntLiteParameters maxEntLiteParams, MaxEntThreeParameters maxEnt3Params,
            BayesSprayParameters bayesSprayParams, int deisotopingMethod)
        {
            StringBuilder sb = new StringBuilder();

            // For a known method code, the METHOD entry is always written first. Only MaxEnt3,
            // BayesSpray and MaxentLite then append their own settings. Only the settings object
            // matching the chosen method is read, so the other two may be null. An unknown code
            // produces an empty string.
            switch (deisotopingMethod)
            {
                // None and Transform write only the method entry, and none of the three settings
                // objects is read.
                case ProcessingParameters.DEISO_NONE:
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" DEISOTOPE METHOD\" value=\"None\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    break;
                case ProcessingParameters.DEISO_TRANSFORM:
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" DEISOTOPE METHOD\" value=\"Transform\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    break;
                // Example: level 1 with MaxEnt3 gives METHOD=MaxEnt3, then the three MAXENT3
                // entries, then any background-subtraction entries, all prefixed "Level 1".
                case ProcessingParameters.DEISO_MAXENT3:
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" DEISOTOPE METHOD\" value=\"MaxEnt3\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    sb.Append(Convert(level, maxEnt3Params));
                    break;
                case ProcessingParameters.DEISO_BAYESSPRAY:
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" DEISOTOPE METHOD\" value=\"BayesSpray\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    sb.Append(Convert(level, bayesSprayParams));
                    break;
                // The settings object for the chosen method must be non-null, because the nested
                // writer reads its members directly.
                case ProcessingParameters.DEISO_MAXENT_LITE:
                    sb.Append("<userParam name=\"Level ");
                    sb.Append(level);
                    sb.Append(" DEISOTOPE METHOD\" value=\"MaxentLite\"/>");
                    sb.Append(Tag.LINE_RETURN);
                    sb.Append(Convert(level, maxEntLiteParams));
                    break;
                default:
                    break;
            }

            return sb.ToString();
        }

        internal static string Convert(ChromatogramParameters parameters)
        { 
            return null;
        }

        /// <summary>Convert the given MaxEntLite parameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the MaxEntLiteParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, MaxEntLiteParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // Four MAXENT_LITE entries come first: automatic thresholds, the maximum and minimum
            // charges, and the threshold. The nested subtraction entries follow. parameters itself
            // must be non-null.
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" MAXENT_LITE AUTOMATIC_THRESHOLDS\" value=\"");
            sb.Append(parameters.AutoThreshold);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" MAXENT_LITE MAX_NO_OF_CHARGES\" value=\"");
            sb.Append(parameters.MaximumCharges);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" MAXENT_LITE MIN_CHARGES_REPORT\" value=\"");
            sb.Append(parameters.MinimumCharges);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" MAXENT_LITE THRESHOLD\" value=\"");
            // Only the threshold is formatted with the invariant culture; the charge counts and
            // the flag are appended as-is.
            sb.Append(parameters.Threshold.ToString(CultureInfo.InvariantCulture));
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            // The same level is passed on, so the subtraction entries share this "Level N" prefix.
            // A null SubtractParameters adds nothing.
            sb.Append(Convert(level, parameters.SubtractParameters));

            return sb.ToString();
        }

        /// <summary>Convert the given MaxEntThree parameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the MaxEntThreeParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, MaxEntThreeParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // Three MAXENT3 entries are written in fixed order: compress flag, iterations per
            // ensemble member, and ensemble member count. The nested subtraction entries follow.
            // parameters must be non-null.
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" MAXENT3 COMPRESS_DATA\" value=\"");
            sb.Append(parameters.CompressData);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" MAXENT3 ITS_PER_ENSEMBLE_MEMBER\" value=\"");
            sb.Append(parameters.Iterations);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" MAXENT3 NUMBER_OF_ENSEMBLE_MEMBERS\" value=\"");
            sb.Append(parameters.Ensembles);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            // The subtraction overload tolerates null, so a MaxEnt3 setting without subtraction
            // still yields its three entries.
            sb.Append(Convert(level, parameters.SubtractParameters));

            return sb.ToString();
        }

        /// <summary>Convert the given BayesSpray parameters into corresponding MzML format</summary>
        /// <param name="level">the level of the parameter</param>
        /// <param name="parameters">the BayesSprayParameters object</param>
        /// <returns>the converted MzML formatted string</returns>
        internal static string Convert(int level, BayesSprayParameters parameters)
        {
            StringBuilder sb = new StringBuilder();

            // Six BAYESSPRAY entries are written in fixed order: the minimum and maximum charges,
            // features, objects, explore and instrument. The subtraction entries follow.
            // parameters must be non-null.
            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" BAYESSPRAY MIN_NUM_CHARGES\" value=\"");
            sb.Append(parameters.MinNumCharges);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" BAYESSPRAY MAX_NUM_CHARGES\" value=\"");
            sb.Append(parameters.MaxNumCharges);
            sb.Append("\"/>");
            sb.Append(Tag.LINE_RETURN);

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" BAYESSPRAY MAX_FEATURES\" value=\"");
            sb.Append(parameters.MaxFeatures);
            sb.Append("\"/>");

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" BAYESSPRAY OBJECTS\" value=\"");
            sb.Append(parameters.Objects);
            sb.Append("\"/>");

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" BAYESSPRAY XPLORE\" value=\"");
            sb.Append(parameters.Xplore);
            sb.Append("\"/>");

            sb.Append("<userParam name=\"Level ");
            sb.Append(level);
            sb.Append(" BAYESSPRAY INSTRUMENT\" value=\"");
            sb.Append(parameters.Instrument);
            sb.Append("\"/>");

            sb.Append(Tag.LINE_RETURN);

            // Nested subtraction entries are added last with the same level, and nothing is added
            // when SubtractParameters is null.
            sb.Append(Convert(level, parameters.SubtractParameters));

            return sb.ToString();
        }

        /// <summary>
        /// A SPECTRUM_FILTER entry is written only for a positive value; zero, negatives and NaN
        /// (whose comparison is false) give an empty string. Example: level 2 with 0.75 writes one
        /// entry whose value is 0.75 in invariant format.
        /// </summary>
        public static string getPeptideFilter(int level, double value)
        {
            StringBuilder sb = new StringBuilder();
            if (value > 0)
            {
                sb.Append("<userParam name=\"Level ");
                sb.Append(level);
                sb.Append(" SPECTRUM_SELECT SPECTRUM_FILTER\" value=\"");
                sb.Append(value.ToString(CultureInfo.InvariantCulture));
                sb.Append("\"/>");
                sb.Append(Tag.LINE_RETURN);
            }
            return sb.ToString();
        }
    }
}
