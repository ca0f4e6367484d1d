/*
 * Holds the settings of one APEX3D processing step as plain strings, reads them once from a
 * processing-parameters XmlDocument, and writes them back out as userParam lines for mzData and
 * mzML. The parsing constructor stores the raw-data path and location, then calls ParseDocument,
 * which demands exactly one element for each setting and copies that element's VALUE attribute
 * into a field. The instrument mode, read first, decides whether the high-energy threshold element
 * is required. The four output methods read those same fields in one fixed order, and the survey
 * and daughter variants produce identical text. ToXml and FromXml round-trip the DataMember fields
 * as text through XmlAccessor.
 */
using System;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Only the fields marked DataMember take part in ToXml and FromXml. The static name constants
    /// and the VALUE key are not serialized.
    /// </summary>
    [DataContract()]
    public class Apex3DParameters : ProcessingParameters
    {
        /// <summary>
        /// Every setting is kept exactly as the attribute text that was read, with no numeric
        /// parsing or range check. A setting that is never parsed or assigned stays null.
        /// </summary>
        [DataMember]
        String _peakWidth;
        [DataMember]
        String _msResolution;
        [DataMember]
        String _lockmass1;
        [DataMember]
        String _lockmass2;
        [DataMember]
        String _lockmassWindow;
        [DataMember]
        String _lowEnergyThreshold;
        [DataMember]
        String _highEnergyThreshold;
        [DataMember]
        String _elutionTimeStart;
        [DataMember]
        String _elutionTimeEnd;
        [DataMember]
        String _intensityThreshold;
        /// <summary>
        /// Starts true. ParseDocument clears it for an Electrospray-MS instrument mode, and the
        /// property setter can change it.
        /// </summary>
        [DataMember]
        bool _processHighEnergyData = true;

        /// <summary>
        /// Name of the attribute read from every parameter element in ParseDocument.
        /// </summary>
        private static string VALUE = "VALUE";

        /// <summary>
        /// These display names go into the name attribute of each userParam line; in mzML output
        /// they follow the prefix "Level 0 APEX3D ". They are public and not readonly, so assigning
        /// one changes the names written by every instance.
        /// </summary>
        public static string PEAK_WIDTH = "Chromatographic Peak Width";
        public static string MS_RESOLUTION = "MS TOF Resolution";
        public static string LOCKMASS1 = "Lock Mass for Charge 1";
        public static string LOCKMASS2 = "Lock Mass for Charge 2";
        public static string LOW_ENERGY_THRESHOLD = "Low Energy Threshold";
        public static string HIGH_ENERGY_THRESHOLD = "Elevated Energy Threshold";
        public static string ELUTION_TIME_START = "Elution Start Time";
        public static string ELUTION_TIME_END = "Elution End Time";
        public static string INTENSITY_THRESHOLD = "Intensity Threshold";
        /// <summary>
        /// Declared near the end of the list, but written fifth by both output methods, right after
        /// the two lock masses.
        /// </summary>
        public static string LOCKMASS_WINDOW = "Lock Mass Window";
        public static string AUTO = "Automatic";

		/// <summary>
		/// Leaves every string setting null and the high-energy flag true, so values must be
		/// assigned through the properties before output has anything to show.
		/// </summary>
		public Apex3DParameters()
			: base()
		{
		}

        /// <summary>
        /// Order matters here: the raw-data path and location are stored first, then ParseDocument
        /// fills the settings. Any ProcessingParametersException it throws escapes the constructor,
        /// so no partly parsed instance is returned to the caller.
        /// </summary>
        public Apex3DParameters(String id, String name, XmlDocument xmlProcDoc, String rawDataPath, InetAddress rawDataLocation) 
            : base(id, name)
        {
            _rawDataPath = rawDataPath;
            _rawDataLocation = rawDataLocation;
            this.ParseDocument(xmlProcDoc);
        }

        /// <summary>
        /// Sets only the identity. All settings stay null until they are assigned through the
        /// properties.
        /// </summary>
        public Apex3DParameters(String id, String name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Looks up each element by tag name across the whole document, not under a particular
        /// parent, and requires exactly one match. Zero or two matches throw
        /// ProcessingParametersException. For example, two MS_RESOLUTION elements anywhere give a
        /// count of 2, so parsing stops before the lock masses are read, and the peak width
        /// assigned earlier stays set.
        /// </summary>
        private void ParseDocument(XmlDocument doc)
        {
            XmlNodeList procParamNodes = doc.GetElementsByTagName("PROCESSING_PARAMETERS");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"PROCESSING_PARAMETERS\" nodes");
            }
            // Count is exactly 1 at this point, so Item(0) returns that element.
            XmlElement procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                // This must run before the HIGH_ENERGY_THRESHOLD lookup, because the flag set here
                // decides whether that element is required.
                String instrMode = procParamNode.GetAttribute("INSTRUMENT_MODE");
                // The comparison is exact and case-sensitive. Any other mode, including a missing
                // attribute (GetAttribute returns an empty string), leaves high-energy processing
                // on.
                if ("Electrospray-MS".Equals(instrMode))
                {
                    _processHighEnergyData = false;
                }
            }
            procParamNodes = doc.GetElementsByTagName("PEAK_WIDTH");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"APEX3D\" nodes");
            }

            procParamNodes = doc.GetElementsByTagName("PEAK_WIDTH");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"PEAK_WIDTH\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                // GetAttribute returns an empty string, not null, when VALUE is absent. An element
                // without VALUE therefore gives an empty setting rather than an error.
                this._peakWidth = procParamNode.GetAttribute(VALUE);
            }

            procParamNodes = doc.GetElementsByTagName("MS_RESOLUTION");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"MS_RESOLUTION\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                this._msResolution = procParamNode.GetAttribute(VALUE);
            }

            procParamNodes = doc.GetElementsByTagName("LOCKMASS_CHARGE_1");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"LOCKMASS_CHARGE_1\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                this._lockmass1 = procParamNode.GetAttribute(VALUE);
            }

            procParamNodes = doc.GetElementsByTagName("LOCKMASS_CHARGE_2");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"LOCKMASS_CHARGE_2\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                this._lockmass2 = procParamNode.GetAttribute(VALUE);
            }

            // The LOCKMASS_TOLERANCE element feeds the lock-mass window setting, which is written
            // out under the "Lock Mass Window" name.
            procParamNodes = doc.GetElementsByTagName("LOCKMASS_TOLERANCE");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"LOCKMASS_TOLERANCE\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                this._lockmassWindow = procParamNode.GetAttribute(VALUE);
            }


            procParamNodes = doc.GetElementsByTagName("LOW_ENERGY_THRESHOLD");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"LOW_ENERGY_THRESHOLD\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                this._lowEnergyThreshold = procParamNode.GetAttribute(VALUE);
            }

            procParamNodes = doc.GetElementsByTagName("HIGH_ENERGY_THRESHOLD");
            // The count check is skipped when high-energy processing is off, so for
            // Electrospray-MS this element may be missing or repeated without error.
            if (procParamNodes.Count != 1 && this._processHighEnergyData)
            {
                throw new ProcessingParametersException("Wrong number of \"HIGH_ENERGY_THRESHOLD\" nodes");
            }
            // With processing off nothing is read, and _highEnergyThreshold keeps its earlier
            // value, which is null for a freshly constructed instance.
            if (this._processHighEnergyData)
            {
                procParamNode = (XmlElement)procParamNodes.Item(0);
                if (procParamNode != null)
                {
                    this._highEnergyThreshold = procParamNode.GetAttribute(VALUE);
                }                
            }
            

            // STARTING_RT and ENDING_RT supply the elution start and end times. The two values are
            // stored independently, with no check on their order.
            procParamNodes = doc.GetElementsByTagName("STARTING_RT");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"STARTING_RT\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                this._elutionTimeStart = procParamNode.GetAttribute(VALUE);
            }

            procParamNodes = doc.GetElementsByTagName("ENDING_RT");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"ENDING_RT\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                this._elutionTimeEnd = procParamNode.GetAttribute(VALUE);
            }

            // BIN_INTEN_THRESHOLD supplies the intensity threshold, which is the last setting
            // written by both output methods.
            procParamNodes = doc.GetElementsByTagName("BIN_INTEN_THRESHOLD");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of \"BIN_INTEN_THRESHOLD\" nodes");
            }
            procParamNode = (XmlElement)procParamNodes.Item(0);
            if (procParamNode != null)
            {
                this._intensityThreshold = procParamNode.GetAttribute(VALUE);
            }

        }
        

        /// <summary>
        /// Delegates to the survey form, so daughter and survey mzData output are identical,
        /// including the indent on each line.
        /// </summary>
        public override String GetDaughterMzDataXML(String strIndent)
        {
            return GetSurveyMzDataXML(strIndent);
        }

        /// <summary>
        /// Likewise returns the survey mzML text unchanged.
        /// </summary>
        public override String GetDaughterMzML()
        {
            return GetSurveyMzML();
        }

        /// <summary>
        /// Emits ten self-closing userParam elements, one per setting, each starting with strIndent
        /// and ending with Tag.LINE_RETURN. Values are appended as stored, and appending a null
        /// string adds nothing, so an unread high-energy threshold yields value="". Example: an
        /// indent of two spaces and a peak width of "0.2" give the first line   &lt;userParam
        /// name="Chromatographic Peak Width" value="0.2" /&gt;.
        /// </summary>
        public override String GetSurveyMzDataXML(String strIndent)
        {
            StringBuilder xmlSb = new StringBuilder();
            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(PEAK_WIDTH);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_peakWidth);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(MS_RESOLUTION);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_msResolution);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(LOCKMASS1);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_lockmass1);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(LOCKMASS2);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_lockmass2);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(LOCKMASS_WINDOW);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_lockmassWindow);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(LOW_ENERGY_THRESHOLD);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_lowEnergyThreshold);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(HIGH_ENERGY_THRESHOLD);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_highEnergyThreshold);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(ELUTION_TIME_START);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_elutionTimeStart);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(ELUTION_TIME_END);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_elutionTimeEnd);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append(strIndent);
            xmlSb.Append("<userParam name=\"");
            xmlSb.Append(INTENSITY_THRESHOLD);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_intensityThreshold);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);
            return xmlSb.ToString();
        }

        /// <summary>
        /// Writes the same ten settings in the same order as the mzData form, but with no
        /// indentation and with every name prefixed, giving for example name="Level 0 APEX3D MS TOF
        /// Resolution".
        /// </summary>
        public override String GetSurveyMzML()
        {
            StringBuilder xmlSb = new StringBuilder();

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(PEAK_WIDTH);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_peakWidth);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(MS_RESOLUTION);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_msResolution);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(LOCKMASS1);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_lockmass1);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(LOCKMASS2);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_lockmass2);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(LOCKMASS_WINDOW);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_lockmassWindow);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(LOW_ENERGY_THRESHOLD);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_lowEnergyThreshold);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(HIGH_ENERGY_THRESHOLD);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_highEnergyThreshold);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(ELUTION_TIME_START);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_elutionTimeStart);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(ELUTION_TIME_END);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_elutionTimeEnd);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);

            xmlSb.Append("<userParam name=\"Level 0 APEX3D ");
            xmlSb.Append(INTENSITY_THRESHOLD);
            xmlSb.Append("\" value=\"");
            xmlSb.Append(_intensityThreshold);
            xmlSb.Append("\" />");
            xmlSb.Append(Tag.LINE_RETURN);
            return xmlSb.ToString();
        }

        /// <summary>
        /// Serializes the DataMember fields, including the high-energy flag, through XmlAccessor.
        /// FromXml below rebuilds an instance from that text, not from a processing-parameters
        /// document.
        /// </summary>
        public override String ToXml()
        {
            return XmlAccessor.SerializeDataContract(this);
        }

        public static Apex3DParameters FromXml(string xml)
        {
            return XmlAccessor.DeserializeDataContract<Apex3DParameters>(xml);
        }

        #region Member Variables
        /// <summary>
        /// The setters store text with no validation. The output methods read the fields directly,
        /// so any value set here appears in the next generated text.
        /// </summary>
        public String PeakWidth
        {
            set { this._peakWidth = value; }
            get { return this._peakWidth; }
        }
        public String MsResolution
        {
            set { this._msResolution = value; }
            get { return this._msResolution; }
        }
        public String LockMass1
        {
            set { this._lockmass1 = value; }
            get { return this._lockmass1; }
        }
        public String LockMass2
        {
            set { this._lockmass2 = value; }
            get { return this._lockmass2; }
        }
        public String LockMassWindow
        {
            set { this._lockmassWindow = value; }
            get { return this._lockmassWindow; }
        }
        public String LowEnergyThreshold
        {
            set { this._lowEnergyThreshold = value; }
            get { return this._lowEnergyThreshold; }
        }

        public String HighEnergyThreshold
        {
            set { this._highEnergyThreshold = value; }
            get { return this._highEnergyThreshold; }
        }
        public String ElutionTimeStart
        {
            set { this._elutionTimeStart = value; }
            get { return this._elutionTimeStart; }
        }
        public String ElutionTimeEnd
        {
            set { this._elutionTimeEnd = value; }
            get { return this._elutionTimeEnd; }
        }
        public String IntensityThreshold
        {
            set { this._intensityThreshold = value; }
            get { return this._intensityThreshold; }
        }

        /// <summary>
        /// Changing this flag after parsing leaves the stored settings and the output as they are,
        /// because the output methods always write the high-energy line.
        /// </summary>
        public bool ProcessHighEnergyData
        {
            set { _processHighEnergyData = value; }
            get { return _processHighEnergyData; }
        }
        #endregion
    }
}
