/*
 * Holds MaxEnt Lite settings, filled either through setters after the parameterless constructor or
 * from an XML element. The private fields carry DataMember, so a DataContractSerializer persists
 * them. MzParameterConverter writes these properties as mzData parameters when MaxEnt Lite is the
 * deisotoping method.
 */
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// MaxEnt Lite deisotoping: charge range, intensity threshold (or automatic thresholds) and an
    /// optional background subtraction.
    /// </summary>
    [DataContract]
    public class MaxEntLiteParameters
    {
        /// <summary>
        /// Starts null. The XML constructor replaces it with whatever
        /// SubtractParameters.ReadOptional returns.
        /// </summary>
        [DataMember]
        private SubtractParameters subtractParameters = null;

        /// <summary>
        /// Stays false when AUTOMATIC_THRESHOLDS is missing or blank.
        /// </summary>
        [DataMember]
        private bool autoThreshold = false;

        [DataMember]
        private int maximumCharges;

        [DataMember]
        private int minimumCharges;

        [DataMember]
        private double threshold;

        public MaxEntLiteParameters()
        {
        }

        /// <summary>
        /// Reads a MAXENT_LITE element; the charge and threshold attributes are required,
        /// AUTOMATIC_THRESHOLDS is optional.
        /// </summary>
        public MaxEntLiteParameters(XmlElement maxEntElt)
        {
            subtractParameters = SubtractParameters.ReadOptional(maxEntElt);
            // GetAttribute returns an empty string for a missing attribute, so a missing required
            // attribute makes int.Parse throw FormatException. The integer parses use the current
            // culture.
            maximumCharges = int.Parse(maxEntElt.GetAttribute("MAX_NO_OF_CHARGES").Trim());
            minimumCharges = int.Parse(maxEntElt.GetAttribute("MIN_CHARGES_REPORT").Trim());
            // Invariant culture makes "0.5" parse the same on machines whose decimal separator is
            // a comma.
            threshold = double.Parse(maxEntElt.GetAttribute("THRESHOLD").Trim(), CultureInfo.InvariantCulture);
            string auto = maxEntElt.GetAttribute("AUTOMATIC_THRESHOLDS").Trim();
            // Empty after Trim means missing or blank. Otherwise bool.Parse accepts "true" or
            // "false" in any case and throws on anything else.
            if (auto.Length > 0)
            {
                autoThreshold = bool.Parse(auto);
            }
        }

        public SubtractParameters SubtractParameters
        {
            get { return subtractParameters; }
            set { subtractParameters = value; }
        }

        public bool AutoThreshold
        {
            get { return autoThreshold; }
            set { autoThreshold = value; }
        }

        public int MaximumCharges
        {
            get { return maximumCharges; }
            set { maximumCharges = value; }
        }

        public int MinimumCharges
        {
            get { return minimumCharges; }
            set { minimumCharges = value; }
        }

        public double Threshold
        {
            get { return threshold; }
            set { threshold = value; }
        }
    }
}
