/*
 * Holds a set of processing parameters, either with its field defaults or filled from an XML
 * element. The XML constructor reads six required integer attributes from the element. It builds
 * optional background-subtraction settings from at most one BACKGROUND_SUBTRACT descendant. It
 * turns zero, one or two PEAK_SHAPE descendants into a low and a high mass/width pair.
 * DataContract members make the values serializable, and the properties allow unchecked reads and
 * writes, so callers may replace any parsed value afterwards.
 */
using System.Globalization;
using System.Xml;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [DataContract]
    public class BayesSprayParameters
    {
        /// <summary>
        /// The parameterless constructor keeps these values. The XML constructor overwrites every
        /// field except autoPeakWidth, and subtractParameters when no BACKGROUND_SUBTRACT exists.
        /// For example, HIGH_MASS_DEF's 3000 becomes 0 whenever fewer than two peak shapes are
        /// given.
        /// </summary>
        private static bool AUTO_PEAK_WIDTH_DEF = true;
        private static double LOW_MASS_DEF = 0.0;
        private static double HIGH_MASS_DEF = 3000.0;
        private static double LOW_WIDTH_DEF = 0.0;
        private static double HIGH_WIDTH_DEF = 0.0;
        private static int MIN_NUM_CHARGES_DEF = 0;
        private static int MAX_NUM_CHARGES_DEF = 0;
        private static int MAX_FEATURES_DEF = 0;
        private static int OBJECTS_DEF = 0;
        private static int XPLORE_DEF = 0;
        private static int INSTRUMENT_TOF_DEF = 1;

        /// <summary>
        /// Stays null when the XML has no BACKGROUND_SUBTRACT element, so readers of
        /// SubtractParameters must handle null.
        /// </summary>
        [DataMember]
        private SubtractParameters subtractParameters = null;

        [DataMember]
        private bool autoPeakWidth = AUTO_PEAK_WIDTH_DEF;

        [DataMember]
        private double lowMass = LOW_MASS_DEF;

        [DataMember]
        private double highMass = HIGH_MASS_DEF;

        [DataMember]
        private double lowWidth = LOW_WIDTH_DEF;

        [DataMember]
        private double highWidth = HIGH_WIDTH_DEF;

        [DataMember]
        private int minNumCharges = MIN_NUM_CHARGES_DEF;

        [DataMember]
        private int maxNumCharges = MAX_NUM_CHARGES_DEF;

        [DataMember]
        private int maxFeatures = MAX_FEATURES_DEF;

        [DataMember]
        private int objects = OBJECTS_DEF;

        [DataMember]
        private int xplore = XPLORE_DEF;

        [DataMember]
        private int instrument = INSTRUMENT_TOF_DEF;

        public BayesSprayParameters()
        {
        }

        /// <summary>
        /// MIN_NO_OF_CHARGES, MAX_NO_OF_CHARGES, MAX_FEATURES, OBJECTS, XPLORE and INSTRUMENT are
        /// required. GetAttribute returns an empty string for a missing attribute, and int.Parse
        /// then throws FormatException, which aborts construction.
        /// </summary>
        public BayesSprayParameters(XmlElement maxEntElt)
        {
            // GetElementsByTagName searches all descendants, not only direct children, so nested
            // elements with these names also count toward the limits checked below.
            var subtractNodes = maxEntElt.GetElementsByTagName("BACKGROUND_SUBTRACT");
            var peakShapes = maxEntElt.GetElementsByTagName("PEAK_SHAPE");

            // Zero subtract elements is allowed and leaves subtractParameters null; two or more
            // are rejected.
            if (subtractNodes.Count == 1)
            {
                var subtractElt =
                    (XmlElement)subtractNodes.Item(0);
                this.subtractParameters = new SubtractParameters(subtractElt);
            }
            else if (subtractNodes.Count > 1)
            {
                throw new ProcessingParametersException("Too many subtract nodes");
            }

            minNumCharges = int.Parse(maxEntElt.GetAttribute("MIN_NO_OF_CHARGES").Trim());
            maxNumCharges = int.Parse(maxEntElt.GetAttribute("MAX_NO_OF_CHARGES").Trim());
            maxFeatures = int.Parse(maxEntElt.GetAttribute("MAX_FEATURES").Trim());
            objects = int.Parse(maxEntElt.GetAttribute("OBJECTS").Trim());
            xplore = int.Parse(maxEntElt.GetAttribute("XPLORE").Trim());
            instrument = int.Parse(maxEntElt.GetAttribute("INSTRUMENT").Trim());

            // Peak shapes are normalised into a low pair and a high pair. Slots that no shape
            // fills are set to 0 instead of keeping their defaults.
            switch (peakShapes.Count)
            {
                case 0:
                    lowMass = 0;
                    lowWidth = 0;
                    highMass = 0;
                    highWidth = 0;
                    break;
                // With a single shape, its MASS and WIDTH1 go into the low pair and both high
                // values are 0.
                case 1:
                    var peakElt = (XmlElement)peakShapes.Item(0);
                    // Invariant-culture parsing keeps '.' as the decimal separator on any machine
                    // locale, so '1200.5' always reads as 1200.5.
                    lowMass = double.Parse(peakElt.GetAttribute("MASS").Trim(), CultureInfo.InvariantCulture);
                    lowWidth = double.Parse(peakElt.GetAttribute("WIDTH1").Trim(), CultureInfo.InvariantCulture);
                    highMass = 0;
                    highWidth = 0;
                    break;
                // Two shapes are ordered by MASS regardless of document order, and each width
                // stays with its own mass. Example: first MASS 1200 WIDTH1 4 and second MASS 800
                // WIDTH1 2 give lowMass 800, lowWidth 2, highMass 1200, highWidth 4. Equal masses
                // take the else branch, so the second element becomes the low pair.
                case 2:
                    var peakElt1 = (XmlElement)peakShapes.Item(0);
                    var peakElt2 = (XmlElement)peakShapes.Item(1);
                    var first = double.Parse(peakElt1.GetAttribute("MASS").Trim(), CultureInfo.InvariantCulture);
                    var second = double.Parse(peakElt2.GetAttribute("MASS").Trim(), CultureInfo.InvariantCulture);
                    if (first < second)
                    {
                        lowMass = first;
                        lowWidth = double.Parse(peakElt1.GetAttribute("WIDTH1").Trim(), CultureInfo.InvariantCulture);
                        highMass = second;
                        highWidth = double.Parse(peakElt2.GetAttribute("WIDTH1").Trim(), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        lowMass = second;
                        lowWidth = double.Parse(peakElt2.GetAttribute("WIDTH1").Trim(), CultureInfo.InvariantCulture);
                        highMass = first;
                        highWidth = double.Parse(peakElt1.GetAttribute("WIDTH1").Trim(), CultureInfo.InvariantCulture);
                    }
                    break;
                // Three or more PEAK_SHAPE descendants are rejected, since only a low and a high
                // slot exist.
                default:
                    throw new ProcessingParametersException("More than two peak widths");
            }
        }

        public SubtractParameters SubtractParameters
        {
            get { return this.subtractParameters; }
            set { this.subtractParameters = value; }
        }

        public bool AutoPeakWidth
        {
            get { return autoPeakWidth; }
            set { autoPeakWidth = value; }
        }

        public double LowMass
        {
            get { return lowMass; }
            set { lowMass = value; }
        }

        public double HighMass
        {
            get { return highMass; }
            set { highMass = value; }
        }

        public double LowWidth
        {
            get { return lowWidth; }
            set { lowWidth = value; }
        }

        public double HighWidth
        {
            get { return highWidth; }
            set { highWidth = value; }
        }

        public int MinNumCharges
        {
            get { return minNumCharges; }
            set { minNumCharges = value; }
        }

        public int MaxNumCharges
        {
            get { return maxNumCharges; }
            set { maxNumCharges = value; }
        }

        public int MaxFeatures
        {
            get { return maxFeatures; }
            set { maxFeatures = value; }
        }

        public int Objects
        {
            get { return objects; }
            set { objects = value; }
        }

        public int Xplore
        {
            get { return xplore; }
            set { xplore = value; }
        }

        public int Instrument
        {
            get { return instrument; }
            set { instrument = value; }
        }
    }
}
