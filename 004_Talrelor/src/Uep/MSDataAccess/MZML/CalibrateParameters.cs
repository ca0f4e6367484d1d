/*
 * Holds calibration settings and fills them from an XML element in which every attribute is
 * optional. Each attribute is trimmed and, when non-empty, parsed over its field. An absent
 * attribute yields an empty string from GetAttribute and so leaves the field initializer's default
 * in place. The parameterless constructor keeps all defaults, and the properties allow any value
 * to be replaced afterwards.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [DataContract]
    public class CalibrateParameters
    {
        /// <summary>
        /// The two codes the XML constructor can store in thresholdType, chosen from the
        /// THRESHOLD_TYPE attribute text.
        /// </summary>
        public const int THRESHOLD_TYPE_PERCENTAGE = 1;
        public const int THRESHOLD_TYPE_COUNTS = 2;

        /// <summary>
        /// These defaults apply whenever the matching attribute is missing or blank, not only with
        /// the parameterless constructor.
        /// </summary>
        private const int LOCKSPRAY_SCANS_DEF = 2;
        private const double TOF_RESOLUTION_DEF = 5000;
        private const double MASS_WINDOW_DEF = 0.1;
        private const double NP_MULTIPLIER_DEF = 1.0;
        private const int THRESHOLD_DEF = 0;
        private const int THRESHOLD_TYPE_DEF = THRESHOLD_TYPE_PERCENTAGE;

        [DataMember]
        private int lockSprayScans = LOCKSPRAY_SCANS_DEF;
        [DataMember]
        private double extLockMass = 0.0;
        [DataMember]
        private double intLockMass1 = 0.0;
        [DataMember]
        private double intLockMass2 = 0.0;
        [DataMember]
        private double massWindow = MASS_WINDOW_DEF;
        [DataMember]
        private double tofResolution = TOF_RESOLUTION_DEF;
        [DataMember]
        private double npMultiplier = NP_MULTIPLIER_DEF;
        [DataMember]
        private int threshold = THRESHOLD_DEF;
        [DataMember]
        private int thresholdType = THRESHOLD_TYPE_DEF;

        public CalibrateParameters()
        {
        }

        /// <summary>
        /// A present but malformed value, such as 'high' for TOF_RESOLUTION, makes double.Parse or
        /// int.Parse throw FormatException. Construction then fails instead of falling back to the
        /// default.
        /// </summary>
        public CalibrateParameters(XmlElement calElt)
        {
            string data;
            data = calElt.GetAttribute("TOF_RESOLUTION").Trim();
            if (data != null && (!"".Equals(data)))
            {
                // Invariant-culture parsing keeps '.' as the decimal separator regardless of
                // machine locale, so '0.05' reads as 0.05 everywhere.
                tofResolution = double.Parse(data, CultureInfo.InvariantCulture);
            }

            data = calElt.GetAttribute("NP_MULTIPLIER").Trim();
            if (data != null && (!"".Equals(data)))
            {
                npMultiplier = double.Parse(data, CultureInfo.InvariantCulture);
            }

            data = calElt.GetAttribute("LOCK_MASS_EXT").Trim();
            if (data != null && (!"".Equals(data)))
            {
                extLockMass = double.Parse(data, CultureInfo.InvariantCulture);
            }

            data = calElt.GetAttribute("LOCK_MASS_INT_1").Trim();
            if (data != null && (!"".Equals(data)))
            {
                intLockMass1 = double.Parse(data, CultureInfo.InvariantCulture);
            }

            data = calElt.GetAttribute("LOCK_MASS_INT_2").Trim();
            if (data != null && (!"".Equals(data)))
            {
                intLockMass2 = double.Parse(data, CultureInfo.InvariantCulture);
            }

            // TOLERANCE fills massWindow, exposed as MassWindow, so the XML name and the property
            // name differ.
            data = calElt.GetAttribute("TOLERANCE").Trim();
            if (data != null && (!"".Equals(data)))
            {
                massWindow = double.Parse(data, CultureInfo.InvariantCulture);
            }

            // LOCKSPRAY_AVG_SCANS fills lockSprayScans, which otherwise stays at 2.
            data = calElt.GetAttribute("LOCKSPRAY_AVG_SCANS").Trim();
            if (data != null && (!"".Equals(data)))
            {
                lockSprayScans = int.Parse(data);
            }

            data = calElt.GetAttribute("THRESHOLD").Trim();
            if (data != null && (!"".Equals(data)))
            {
                threshold = int.Parse(data);
            }

            // Matching ignores case: 'counts' or 'COUNTS' selects THRESHOLD_TYPE_COUNTS (2) and
            // 'percentage' selects 1. Any other or missing value leaves the default,
            // THRESHOLD_TYPE_PERCENTAGE.
            data = calElt.GetAttribute("THRESHOLD_TYPE").Trim();
            if ((data != null) && (!data.Equals("")) && (data.Equals("Percentage", StringComparison.InvariantCultureIgnoreCase)))
            {
                thresholdType = THRESHOLD_TYPE_PERCENTAGE;
            } else if ((data != null) && (!"".Equals(data)) && (data.Equals("Counts", StringComparison.InvariantCultureIgnoreCase)))
            {
                thresholdType = THRESHOLD_TYPE_COUNTS;
            }
        }

        public int LockSprayScans
        {
            get { return lockSprayScans; }
            set { lockSprayScans = value; }
        }

        public double ExtLockMass
        {
            get { return extLockMass; }
            set { extLockMass = value; }
        }

        public double IntLockMass1
        {
            get { return intLockMass1; }
            set { intLockMass1 = value; }
        }

        public double IntLockMass2
        {
            get { return intLockMass2; }
            set { intLockMass2 = value; }
        }

        public double MassWindow
        {
            get { return massWindow; }
            set { massWindow = value; }
        }

        public double TOFResolution
        {
            get { return tofResolution; }
            set { tofResolution = value; }
        }

        public double NPMultiplier
        {
            get { return npMultiplier; }
            set { npMultiplier = value; }
        }

        public int Threshold
        {
            get { return threshold; }
            set { threshold = value; }
        }

        public int ThresholdType
        {
            get { return thresholdType; }
            set { thresholdType = value; }
        }
    }
}
