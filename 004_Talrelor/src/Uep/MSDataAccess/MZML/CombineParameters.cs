/*
 * Holds settings for combining scans and fills them from an XML element whose METHOD attribute
 * chooses one of four modes. The constructor first maps METHOD to a COMBINE_* code. It then reads
 * only the child element that belongs to that mode, so the fields of the other modes keep their
 * defaults. An unrecognized METHOD, or a chosen mode without exactly one matching child element,
 * throws ProcessingParametersException. The parameterless constructor starts in COMBINE_ALL with
 * every default.
 */
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [DataContract]
    public class CombineParameters
    {
        /// <summary>
        /// Values that combineMethod can hold, exposed through CombineMethod; the XML constructor
        /// produces only these four.
        /// </summary>
        public const int COMBINE_ALL = 0;
        public const int COMBINE_USER_SELECT = 1;
        public const int COMBINE_AUTO = 2;
        public const int COMBINE_CENTERED = 3;

        /// <summary>
        /// These defaults survive XML parsing whenever the selected mode does not read them. For
        /// example, with METHOD 'All', startScan and endScan both stay 1.
        /// </summary>
        private static int START_SCAN_DEF = 1;
        private static int END_SCAN_DEF = 1;
        private static int SCANS_HALF_WIDTH_DEF = 2;
        private static double LOW_MASS_CUTOFF_DEF = 900;
        private static double LOW_MASS_THRESHOLD_DEF = 1500;
        private static double LOW_INTENSITY_THRESHOLD_DEF = 2;
        private static double HIGH_INTENSITY_THRESHOLD_DEF = 100;
        private static int COMBINE_METHOD_DEF = COMBINE_ALL;

        [DataMember]
        private int startScan = START_SCAN_DEF;

        [DataMember]
        private int endScan = END_SCAN_DEF;

        [DataMember]
        private int scansHalfWidth = SCANS_HALF_WIDTH_DEF;

        [DataMember]
        private double lowMassCutoff = LOW_MASS_CUTOFF_DEF;

        [DataMember]
        private double lowMassThreshold = LOW_MASS_THRESHOLD_DEF;

        [DataMember]
        private double lowIntensityThreshold = LOW_INTENSITY_THRESHOLD_DEF;

        [DataMember]
        private double highIntensityThreshold = HIGH_INTENSITY_THRESHOLD_DEF;

        [DataMember]
        private int combineMethod = COMBINE_METHOD_DEF;

        public CombineParameters()
        {
            combineMethod = COMBINE_ALL;
        }

        /// <summary>
        /// METHOD is trimmed, then compared case-sensitively: ' Centered ' maps to
        /// COMBINE_CENTERED, while 'centered' or an absent attribute falls through to the
        /// exception.
        /// </summary>
        public CombineParameters(XmlElement combineElt)
        {
            if (combineElt.GetAttribute("METHOD").Trim().Equals("All"))
            {
                combineMethod = COMBINE_ALL;
            }
            else if (combineElt.GetAttribute("METHOD").Trim().Equals("User-input"))
            {
                combineMethod = COMBINE_USER_SELECT;
            }
            else if (combineElt.GetAttribute("METHOD").Trim().Equals("Auto-select"))
            {
                combineMethod = COMBINE_AUTO;
            }
            else if (combineElt.GetAttribute("METHOD").Trim().Equals("Centered"))
            {
                combineMethod = COMBINE_CENTERED;
            }
            else
            {
                throw new ProcessingParametersException("Unsupported Combine Type");
            }

            // The switch covers every code the chain above can assign, so each path either reads
            // its parameters here or has already thrown.
            switch (combineMethod)
            {
                case COMBINE_ALL:
                    break;
                case COMBINE_USER_SELECT:
                    // GetElementsByTagName counts descendants at any depth, and both zero and
                    // several matches raise the same exception.
                    var userInputNodes = combineElt.GetElementsByTagName("USER_INPUT");
                    if (userInputNodes.Count != 1)
                    {
                        throw new ProcessingParametersException("No combine range specified.");
                    }
                    var inputElt = (XmlElement)userInputNodes.Item(0);

                    // FIRST and LAST must be integers; int.Parse throws FormatException when
                    // either is missing.
                    this.startScan = int.Parse(inputElt.GetAttribute("FIRST").Trim());
                    this.endScan = int.Parse(inputElt.GetAttribute("LAST").Trim());
                    break;
                case COMBINE_AUTO:
                    var autoSelectNodes = combineElt.GetElementsByTagName("AUTO_SELECT");
                    if (autoSelectNodes.Count != 1)
                    {
                        throw new ProcessingParametersException("No Auto-Select parameters defined.");
                    }
                    var autoElt = (XmlElement)autoSelectNodes.Item(0);

                    // The three thresholds use invariant-culture parsing, so '1500.5' reads the
                    // same under any locale.
                    lowMassThreshold = double.Parse(autoElt.GetAttribute("LOW_MASS_THRESHOLD").Trim(), CultureInfo.InvariantCulture);
                    lowIntensityThreshold = double.Parse(autoElt.GetAttribute("LOW_INTENSITY_THRESHOLD").Trim(), CultureInfo.InvariantCulture);
                    highIntensityThreshold = double.Parse(autoElt.GetAttribute("HIGH_INTENSITY_THRESHOLD").Trim(), CultureInfo.InvariantCulture);
                    break;
                case COMBINE_CENTERED:
                    var centeredNodes = combineElt.GetElementsByTagName("CENTERED");
                    if (centeredNodes.Count != 1)
                    {
                        throw new ProcessingParametersException("No Centered parameters defined.");
                    }
                    var centElt = (XmlElement)centeredNodes.Item(0);

                    // WIDTH is parsed without Trim, but int.Parse's default style already allows
                    // leading and trailing whitespace.
                    scansHalfWidth = int.Parse(centElt.GetAttribute("WIDTH"));
                    break;
            }
        }

        public int CombineMethod
        {
            get { return combineMethod; }
            set { combineMethod = value; }
        }

        public int StartScan
        {
            get { return startScan; }
            set { startScan = value; }
        }

        public int EndScan
        {
            get { return endScan; }
            set { endScan = value; }
        }

        public double LowIntensityThreshold
        {
            get { return lowIntensityThreshold; }
            set { lowIntensityThreshold = value; }
        }

        public double HighIntensityThreshold
        {
            get { return highIntensityThreshold; }
            set { highIntensityThreshold = value; }
        }

        public double LowMassThreshold
        {
            get { return lowMassThreshold; }
            set { lowMassThreshold = value; }
        }

    }
}
