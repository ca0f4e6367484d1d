/*
 * Holds chromatogram peak settings and fills them from an XML element. MIN_PEAK_WIDTH,
 * MAX_PEAK_WIDTH, EXPECTED_PEAK_WIDTH and THRESHOLD must be present and numeric. START, STOP, the
 * two unit attributes and AUTOMATIC_THRESHOLDS are optional and keep their defaults when blank.
 * Unit strings map to the private TIME and SCANS codes, which callers see only as the integers 1
 * and 2 through PeakWidthUnit and RangeUnit.
 */
using System.Globalization;
using System.Xml;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [DataContract]
    public class ChromatogramParameters
    {
        /// <summary>
        /// Codes stored in peakWidthUnit and rangeUnit; both fields default to SCANS (2).
        /// </summary>
        private static int TIME = 1; // retention-time units
        private static int SCANS = 2; // scan units
        
        private static double MIN_PEAK_WIDTH_DEF = 3;
        private static double MAX_PEAK_WIDTH_DEF = 100;
        private static double EXPECTED_PEAK_WIDTH_DEF = 7;
        private static int PEAK_WIDTH_UNIT_DEF = SCANS;
        private static double START_DEF = 0;
        private static double STOP_DEF = 0;
        private static int RANGE_UNIT_DEF = SCANS;
        private static int THRESHOLD_DEF = 20;
        private static bool AUTOMATIC_THRESHOLDS_DEF = false;

        /// <summary>
        /// Scratch holder for the optional attribute currently being parsed. It has no DataMember
        /// attribute, so it is not part of the serialized contract.
        /// </summary>
        private string buff;

        [DataMember]
        private double minPeakWidth = MIN_PEAK_WIDTH_DEF;

        [DataMember]
        private double maxPeakWidth = MAX_PEAK_WIDTH_DEF;

        [DataMember]
        private double expectedPeakWidth = EXPECTED_PEAK_WIDTH_DEF;

        [DataMember]
        private int peakWidthUnit = PEAK_WIDTH_UNIT_DEF;

        [DataMember]
        private double start = START_DEF;

        [DataMember]
        private double stop = STOP_DEF;

        [DataMember]
        private int rangeUnit = RANGE_UNIT_DEF;

        [DataMember]
        private int threshold = THRESHOLD_DEF;

        [DataMember]
        private bool automaticThresholds = AUTOMATIC_THRESHOLDS_DEF;

        public ChromatogramParameters()
        {
        }

        /// <summary>
        /// The required attributes are parsed first, so a missing one throws FormatException before
        /// any optional value is read.
        /// </summary>
        public ChromatogramParameters(XmlElement chromElt)
        {
            minPeakWidth = double.Parse(chromElt.GetAttribute("MIN_PEAK_WIDTH").Trim(), CultureInfo.InvariantCulture);
            maxPeakWidth = double.Parse(chromElt.GetAttribute("MAX_PEAK_WIDTH").Trim(), CultureInfo.InvariantCulture);
            expectedPeakWidth = double.Parse(chromElt.GetAttribute("EXPECTED_PEAK_WIDTH").Trim(), CultureInfo.InvariantCulture);
            threshold = int.Parse(chromElt.GetAttribute("THRESHOLD").Trim());

            // START and STOP keep their default of 0 when the attribute is absent or blank.
            buff = chromElt.GetAttribute("START").Trim();
            if (!string.IsNullOrEmpty(buff))
            {
                start = double.Parse(buff.Trim(), CultureInfo.InvariantCulture);
            }

            buff = chromElt.GetAttribute("STOP").Trim();
            if (!string.IsNullOrEmpty(buff))
            {
                stop = double.Parse(buff.Trim(), CultureInfo.InvariantCulture);
            }

            // Matching is exact and case-sensitive: 'RT' selects TIME and 'SCANS' selects SCANS.
            // Anything else, such as 'rt' or 'MINUTES', silently keeps the SCANS default.
            buff = chromElt.GetAttribute("PEAK_WIDTH_UNIT").Trim();
            if (!string.IsNullOrEmpty(buff))
            {
                if (buff.Equals("SCANS"))
                {
                    peakWidthUnit = SCANS;
                }
                else if (buff.Equals("RT"))
                {
                    peakWidthUnit = TIME;
                }
            }

            // Same mapping as PEAK_WIDTH_UNIT, stored in rangeUnit instead.
            buff = chromElt.GetAttribute("RANGE_UNIT").Trim();
            if (!string.IsNullOrEmpty(buff))
            {
                if (buff.Equals("SCANS"))
                {
                    rangeUnit = SCANS;
                }
                else if (buff.Equals("RT"))
                {
                    rangeUnit = TIME;
                }
            }

            // bool.Parse accepts 'true' or 'false' in any letter case. Other text, such as 'yes'
            // or '1', throws FormatException.
            buff = chromElt.GetAttribute("AUTOMATIC_THRESHOLDS").Trim();
            if (!string.IsNullOrEmpty(buff))
            {
                automaticThresholds = bool.Parse(buff);
            }
        }

        public double MinPeakWidth
        {
            get { return minPeakWidth; }
            set { minPeakWidth = value; }
        }

        public double MaxPeakWidth
        {
            get { return maxPeakWidth; }
            set { maxPeakWidth = value; }
        }

        public double ExpectedPeakWidth
        {
            get { return expectedPeakWidth; }
            set { expectedPeakWidth = value; }
        }

        public int PeakWidthUnit
        {
            get { return peakWidthUnit; }
            set { peakWidthUnit = value; }
        }

        public double Start
        {
            get { return start; }
            set { start = value; }
        }

        public double Stop
        {
            get { return stop; }
            set { stop = value; }
        }

        public int RangeUnit
        {
            get { return rangeUnit; }
            set { rangeUnit = value; }
        }

        public int Threshold
        {
            get { return threshold; }
            set { threshold = value; }
        }

        public bool AutomaticThresholds
        {
            get { return automaticThresholds; }
            set { automaticThresholds = value; }
        }
    }
}
