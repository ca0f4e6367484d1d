/*
 * Reads PSD processing settings from an XML processing document and turns them into mzData and
 * mzML parameter text for the survey (level 0) and daughter (level 1) scans. The full constructor
 * stores the raw-data path and location. ParseDocument then picks out the two LEVEL elements and
 * builds four parameter objects: calibration and MaxentLite settings for the survey level, and
 * mass-measure and PSD peak-matching settings for the daughter level. The mzData and mzML methods
 * pass those objects to converter classes, so they rely on the properties having been filled by
 * parsing or by deserialization. ToXml and FromXml round-trip the four properties through
 * data-contract serialization.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class MaldiPSDParameters : ProcessingParameters
    {
        #region Membership data
        /// <summary>
        /// All four fields stay null when the parameterless or id-and-name constructor is used.
        /// GetSurveyMzDataXML reads members of SurveyMaxEntLiteParameters directly, so it throws
        /// NullReferenceException while that property is null.
        /// </summary>
        private CalibrateParameters surveyCalibrateParameters;
        private MaxEntLiteParameters surveyMaxEntLiteParameters;
        private MassMeasureParameters daughterMassMeasureParameters;

        private PSDPeakMatchingParameters daughterPSDPeakMatchingParameters;
        #endregion

        #region Constructor

        public MaldiPSDParameters() : base()
        {
        }
        #endregion

        #region Public

        [System.Runtime.Serialization.DataMemberAttribute]
        public CalibrateParameters SurveyCalibrateParameters
        {
            get
            {
                return this.surveyCalibrateParameters;
            }
            set
            {
                this.surveyCalibrateParameters = value;
            }
        }


        [System.Runtime.Serialization.DataMemberAttribute]
        public MaxEntLiteParameters SurveyMaxEntLiteParameters
        {
            get
            {
                return this.surveyMaxEntLiteParameters;
            }
            set
            {
                this.surveyMaxEntLiteParameters = value;
            }
        }


        [System.Runtime.Serialization.DataMemberAttribute]
        public MassMeasureParameters DaughterMassMeasureParameters
        {
            get
            {
                return this.daughterMassMeasureParameters;
            }
            set
            {
                this.daughterMassMeasureParameters = value;
            }
        }


        [System.Runtime.Serialization.DataMemberAttribute]
        public PSDPeakMatchingParameters DaughterPSDPeakMatchingParameters
        {
            get
            {
                return this.daughterPSDPeakMatchingParameters;
            }
            set
            {
                this.daughterPSDPeakMatchingParameters = value;
            }
        }
        #endregion

        #region Constructor

        public MaldiPSDParameters(string id, String name, XmlDocument xmlProcDoc, string rawDataPath, InetAddress rawDataLocation) : base(id, name)
        {
            this._rawDataPath = rawDataPath;
            this._rawDataLocation = rawDataLocation;
            // ParseDocument throws ProcessingParametersException on the first structural mismatch,
            // which aborts construction.
            ParseDocument(xmlProcDoc);


        }

        /// <summary>
        /// GetElementsByTagName searches all descendants, so every count checked here includes
        /// nested elements of the same name, not just direct children. Zero matches and two matches
        /// both throw.
        /// </summary>
        private void ParseDocument(XmlDocument doc)
        {
            // Exactly one PROCESSING_PARAMETERS element must exist anywhere in the document. The
            // LEVEL search below runs from the document root, not from that element.
            XmlNodeList procParamsNodes = doc.GetElementsByTagName("PROCESSING_PARAMETERS");
            if (procParamsNodes.Count != 1)
                throw new ProcessingParametersException("Wrong number of PROCESSING_PARAMETERS nodes");

            XmlNodeList levelNodes = doc.GetElementsByTagName("LEVEL");
            if ((levelNodes == null) || (levelNodes.Count != 2))
                throw new ProcessingParametersException("Wrong number of LEVELs");
            // Example: FRAGMENTATION_LEVEL " 0" then "1" keeps document order, because Trim makes
            // " 0" match. "1" then "0" swaps the two elements. Only the first element's attribute
            // is read, so any other first value, including a missing attribute, makes the second
            // LEVEL the survey level.
            XmlElement xeLevel0 = null, xeLevel1 = null;
            XmlElement xeLevel = (XmlElement)levelNodes.Item(0);
            if ((xeLevel != null) && xeLevel.GetAttribute("FRAGMENTATION_LEVEL").Trim().Equals("0"))
            {
                xeLevel0 = xeLevel;
                xeLevel1 = (XmlElement)levelNodes.Item(1);
            }
            else
            {
                xeLevel0 = (XmlElement)levelNodes.Item(1);
                xeLevel1 = xeLevel;
            }

            // Level 0
            XmlNodeList calibrateNodes, deisotopeNodes, maxEntLiteNodes, massMeasureNodes, psdMatchingNodes;
            if (xeLevel0 != null)
            {
                calibrateNodes = xeLevel0.GetElementsByTagName("CALIBRATE");
                // Exactly one CALIBRATE element anywhere under level 0 is accepted.
                if (calibrateNodes.Count != 1) throw new ProcessingParametersException("Wrong number of CALIBRATE nodes for fragmentation level 0");
                SurveyCalibrateParameters = new CalibrateParameters((XmlElement)calibrateNodes.Item(0));
            }




            if (xeLevel0 != null)
            {
                deisotopeNodes = xeLevel0.GetElementsByTagName("DEISOTOPE");
                if (deisotopeNodes.Count != 1) throw new ProcessingParametersException("Wrong number of DEISOTOPE nodes for fragmentation level 0");
                XmlElement deisotopeElement = (XmlElement)deisotopeNodes.Item(0);
                // A missing METHOD attribute gives an empty string and fails this test.
                // "maxentlite" in any letter case passes.
                if ((deisotopeElement != null) && !deisotopeElement.GetAttribute("METHOD").Equals("MaxentLite", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new ProcessingParametersException("Wrong deisotope method for fragmentation level 0, should be Maxent Lite");
                }

                if (deisotopeElement != null)
                {
                    // MAXENT_LITE is counted only under DEISOTOPE, so one elsewhere in level 0
                    // does not take part in the check.
                    maxEntLiteNodes = deisotopeElement.GetElementsByTagName("MAXENT_LITE");
                    if (maxEntLiteNodes.Count != 1) throw new ProcessingParametersException("Wrong number of MAXENT_LITE nodes for fragmentation level 0");
                    XmlElement maxEntLiteElm = (XmlElement)maxEntLiteNodes.Item(0);
                    SurveyMaxEntLiteParameters = new MaxEntLiteParameters(maxEntLiteElm);
                }
            }


            if (xeLevel1 != null)
            {
                massMeasureNodes = xeLevel1.GetElementsByTagName("MASS_MEASURE");
                if (massMeasureNodes.Count != 1) throw new ProcessingParametersException("Wrong number of MASS_MEASURE nodes for fragmentation level 1");
                DaughterMassMeasureParameters = new MassMeasureParameters((XmlElement)massMeasureNodes.Item(0));
            }


            // A null daughter level is reported as a wrong count here, while the blocks above skip
            // a null level.
            psdMatchingNodes = xeLevel1 == null ? null : xeLevel1.GetElementsByTagName("PSD_PEAK_MATCHING");
            if ((psdMatchingNodes == null) || (psdMatchingNodes.Count != 1))
                throw new ProcessingParametersException("Wrong number of PSD_PEAK_MATCHING nodes for fragmentation level 1");
            XmlElement psdPeakMatchingElm = (XmlElement)psdMatchingNodes.Item(0);
            DaughterPSDPeakMatchingParameters = new PSDPeakMatchingParameters(psdPeakMatchingElm);

        }




        public MaldiPSDParameters(string id, String name) : base(id, name) { }

        #endregion Constructor

        #region Override

        /// <summary>
        /// Daughter mzData text: mass-measure settings first, then PSD peak-matching settings, both
        /// at the caller's indent.
        /// </summary>
        public override string GetDaughterMzDataXML(string strIndent)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(MzParameterConverter.Convert(DaughterMassMeasureParameters, strIndent));
            sb.Append(MzParameterConverter.Convert(DaughterPSDPeakMatchingParameters, strIndent));
            return sb.ToString();
        }

        public override string GetDaughterMzML()
        {
            StringBuilder sb = new StringBuilder();
            // The first argument is 1 here and 0 in GetSurveyMzML, matching the daughter and
            // survey levels that ParseDocument fills.
            sb.Append(MzMLParameterConverter.Convert(1, DaughterMassMeasureParameters));
            sb.Append(MzMLParameterConverter.Convert(1, DaughterPSDPeakMatchingParameters));
            return sb.ToString();
        }

        /// <summary>
        /// Survey mzData text comes in this order: calibration settings, then two userParam lines
        /// (the deisotope method and the threshold), then the subtract settings held inside the
        /// MaxentLite parameters. Each userParam line starts with the indent and ends with
        /// Tag.LINE_RETURN. The method name is written as a fixed string because ParseDocument
        /// accepts no other method.
        /// </summary>
        public override string GetSurveyMzDataXML(string strIndent)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(MzParameterConverter.Convert(SurveyCalibrateParameters, strIndent, MzParameterConverter.PSD));
            sb.Append(strIndent + MzDataConverter.getUserParam("Deisotope Method", "MaxentLite") + Tag.LINE_RETURN);
            // Converted with the invariant culture, so the threshold has a decimal point on any
            // machine.
            sb.Append(strIndent + MzDataConverter.getUserParam("MaxentLite Threshold", Convert.ToString(SurveyMaxEntLiteParameters.Threshold, CultureInfo.InvariantCulture)) + Tag.LINE_RETURN);
            // SubtractParameters comes from the MaxentLite object, so the subtract settings appear
            // only in the survey output.
            sb.Append(MzParameterConverter.Convert(SurveyMaxEntLiteParameters.SubtractParameters, strIndent));
            return sb.ToString();
        }

        public override string GetSurveyMzML()
        {
            StringBuilder sb = new StringBuilder();
            // The PSD type is passed only for the calibration settings; the data-format output
            // passes the same PSD constant.
            sb.Append(MzMLParameterConverter.Convert(0, SurveyCalibrateParameters, MzMLParameterConverter.PSD));
            // The whole MaxentLite object goes to the converter here, while the mzData method
            // writes the method and threshold lines itself.
            sb.Append(MzMLParameterConverter.Convert(0, SurveyMaxEntLiteParameters));
            return sb.ToString();
        }

        /// <summary>
        /// Writes the four DataMember properties declared here plus any the base class marks. The
        /// raw-data path and location set by the full constructor are not marked in this class.
        /// </summary>
        public override string ToXml()
        {
            return XmlAccessor.SerializeDataContract(this);
        }

        /// <summary>
        /// Builds the instance from XML without running ParseDocument, so none of its structural
        /// checks apply to deserialized objects.
        /// </summary>
        public static MaldiPSDParameters FromXml(string xml)
        {
            return XmlAccessor.DeserializeDataContract<MaldiPSDParameters>(xml);
        }
        #endregion
    }
}
