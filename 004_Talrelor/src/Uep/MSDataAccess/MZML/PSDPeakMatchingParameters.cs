/*
 * Holds post-source-decay matching settings, built empty for setters or from an XML element, and
 * persisted through the DataMember private fields. The XML constructor requires all five numeric
 * and boolean attributes and takes the calibration file from at most one CAL_INI_FILE element.
 * MzParameterConverter writes every field, including the calibration path and text, as mzData
 * params.
 */
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Post-source-decay fragment matching: windows and thresholds, and the calibration file it
    /// uses (path and text).
    /// </summary>
    [DataContract]
    public class PSDPeakMatchingParameters
    {
        [DataMember]
        private double fragIntenThreshold;

        [DataMember]
        private double fragMatchWindow;

        [DataMember]
        private int numberOfPrecursors;

        [DataMember]
        private double precursorMatchWindow;

        [DataMember]
        private bool monoisoFragMass;

        /// <summary>
        /// Empty rather than null. Without a CAL_INI_FILE element, both calibration fields stay
        /// empty strings.
        /// </summary>
        [DataMember]
        private string calIniPath = "";

        [DataMember]
        private string calIniContents = "";

        public PSDPeakMatchingParameters()
        {
        }

        /// <summary>
        /// Reads a PSD_PEAK_MATCHING element; its numeric attributes are required. The optional
        /// CAL_INI_FILE child gives the file's PATH attribute and its contents as element text.
        /// </summary>
        public PSDPeakMatchingParameters(XmlElement matchElt)
        {
            // A missing attribute gives an empty string from GetAttribute, which Parse rejects
            // with FormatException. Doubles use the invariant culture, so "." is always the
            // decimal separator.
            fragIntenThreshold = double.Parse(matchElt.GetAttribute("FRAGMENT_INTENSITY_THRESHOLD").Trim(), CultureInfo.InvariantCulture);
            fragMatchWindow = double.Parse(matchElt.GetAttribute("FRAGMENT_MATCH_WINDOW").Trim(), CultureInfo.InvariantCulture);
            numberOfPrecursors = int.Parse(matchElt.GetAttribute("NUM_PRECURSORS").Trim());
            precursorMatchWindow = double.Parse(matchElt.GetAttribute("PRECURSOR_MATCH_WINDOW").Trim(), CultureInfo.InvariantCulture);
            // bool.Parse accepts "true" or "false" in any case and throws on anything else,
            // including an empty value.
            monoisoFragMass = bool.Parse(matchElt.GetAttribute("REPORT_MONOISO_FRAGMENT_MASSES").Trim());

            // GetElementsByTagName searches descendants at any depth, so a CAL_INI_FILE nested
            // deeper than a direct child also counts.
            var iniNodes = matchElt.GetElementsByTagName("CAL_INI_FILE");
            // Two or more matches throw. Zero matches leave both path and contents empty.
            if (iniNodes.Count > 1)
            {
                throw new ProcessingParametersException("Too many CAL_INI_FILE nodes");
            }
            if (iniNodes.Count == 1)
            {
                var iniElt = (XmlElement)iniNodes.Item(0);
                calIniPath = iniElt.GetAttribute("PATH").Trim();
                // InnerText joins all text under the element and is not trimmed, unlike the PATH
                // attribute.
                calIniContents = iniElt.InnerText;
            }
        }

        public double FragIntenThreshold
        {
            get { return fragIntenThreshold; }
            set { fragIntenThreshold = value; }
        }

        public double FragMatchWindow
        {
            get { return fragMatchWindow; }
            set { fragMatchWindow = value; }
        }

        public int NumberOfPrecursors
        {
            get { return numberOfPrecursors; }
            set { numberOfPrecursors = value; }
        }

        public double PrecursorMatchWindow
        {
            get { return precursorMatchWindow; }
            set { precursorMatchWindow = value; }
        }

        public bool MonoisoFragMass
        {
            get { return monoisoFragMass; }
            set { monoisoFragMass = value; }
        }

        public string CalIniPath
        {
            get { return calIniPath; }
            set { calIniPath = value; }
        }

        public string CalIniContents
        {
            get { return calIniContents; }
            set { calIniContents = value; }
        }
    }
}
