/*
 * Holds ES-MS processing settings as parsed sub-parameter objects and renders them as mzData
 * userParam lines for the survey level. The parsing constructor sets the deisotoping method to
 * none. ParseDocument then validates element counts and builds the chromatogram, calibration,
 * MaxentLite and 3D parameter objects, drawing the last three from the single LEVEL element.
 * GetSurveyMzDataXML uses DeisoMethod to decide whether MaxEntLiteParameters is read, so the two
 * must stay consistent. Daughter mzData output throws, and both mzML methods return null.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Only the public properties carry DataMember, so serialization goes through them rather than
    /// through the private backing fields.
    /// </summary>
    [DataContract()]
    public class ESMSParameters : ProcessingParameters
    {
        #region Variables

        private MaxEntLiteParameters _MaxEntLiteParameters;
        private CalibrateParameters _CalibrateParameters;
        private ChromatogramParameters _ChromatogramParameters;
        private ThreeDimParameters _ThreeDimParameters;
        /// <summary>
        /// ParseDocument assigns only the base-class constants DEISO_NONE or DEISO_MAXENT_LITE
        /// here. It sets DEISO_MAXENT_LITE only together with a non-null MaxEntLiteParameters.
        /// </summary>
        private int _DeisoMethod;
        #endregion

        #region Properties
        [DataMemberAttribute]
        public MaxEntLiteParameters MaxEntLiteParameters { get { return _MaxEntLiteParameters; } set { _MaxEntLiteParameters = value; } }
        [DataMemberAttribute]
        public CalibrateParameters CalibrateParameters { get { return _CalibrateParameters; } set { _CalibrateParameters = value; } }
        [DataMemberAttribute]
        public ChromatogramParameters ChromatogramParameters { get { return _ChromatogramParameters; } set { _ChromatogramParameters = value; } }
        [DataMemberAttribute]
        public ThreeDimParameters ThreeDimParameters { get { return _ThreeDimParameters; } set { _ThreeDimParameters = value; } }
        [DataMemberAttribute]
        public int DeisoMethod { get { return _DeisoMethod; } set { _DeisoMethod = value; } }
        #endregion

		/// <summary>
		/// Starts with no deisotoping, so the survey output writes "None" and skips the MaxentLite
		/// lines until the method is changed.
		/// </summary>
		public ESMSParameters()
			: base()
		{
            DeisoMethod = DEISO_NONE;
		}

        public ESMSParameters(String id, String name)
            : base(id, name)
        {
            DeisoMethod = DEISO_NONE;
        }

        /// <summary>
        /// DeisoMethod is set before parsing, so a LEVEL without a DEISOTOPE element ends up as
        /// none. Any exception from ParseDocument escapes the constructor.
        /// </summary>
        public ESMSParameters(String id, String name, XmlDocument xmlProcDoc, String rawDataPath, InetAddress rawDataLocation)
            : base(id, name)
        {
            _rawDataPath = rawDataPath;
            _rawDataLocation = rawDataLocation;
            this.DeisoMethod = DEISO_NONE;
            this.ParseDocument(xmlProcDoc);
        }

        /// <summary>
        /// PROCESSING_PARAMETERS, CHROMATOGRAM and LEVEL are counted across the whole document, and
        /// each must occur exactly once. CALIBRATE, DEISOTOPE and SELECT_3D are searched only among
        /// the LEVEL element's descendants.
        /// </summary>
        private void ParseDocument(XmlDocument xmlProcDoc)
        {
            XmlNodeList procParamNodes = xmlProcDoc.GetElementsByTagName("PROCESSING_PARAMETERS");
            if (procParamNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of PROCESSING_PARAMETERS nodes");
            }
            XmlNodeList chromatogramNodes = xmlProcDoc.GetElementsByTagName("CHROMATOGRAM");

            if (chromatogramNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of CHROMATOGRAMs");
            }
            if (chromatogramNodes.Count == 1)
            {
                this.ChromatogramParameters = new ChromatogramParameters((XmlElement)chromatogramNodes.Item(0));
            }
            XmlNodeList levelNodes = xmlProcDoc.GetElementsByTagName("LEVEL");

            if (levelNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of LEVELs");
            }
            XmlElement levelNode = (XmlElement)levelNodes.Item(0);
            if (levelNode != null)
            {
                // Zero or one CALIBRATE under LEVEL is accepted. With zero, CalibrateParameters
                // keeps its prior value, which is null after construction.
                XmlNodeList calibrateNodes = levelNode.GetElementsByTagName("CALIBRATE");
                if (calibrateNodes.Count > 1)
                {
                    throw new ProcessingParametersException("Wrong number of CALIBRATE nodes");
                }
                if (calibrateNodes.Count == 1)
                {
                    this.CalibrateParameters = new CalibrateParameters((XmlElement)calibrateNodes.Item(0));
                }
                
            }
            if (levelNode != null)
            {
                XmlNodeList deisotopeNodes = levelNode.GetElementsByTagName("DEISOTOPE");
                // No DEISOTOPE means no deisotoping, and more than one throws. Exactly one must
                // carry METHOD="MaxentLite", matched exactly and case-sensitively, and contain
                // exactly one MAXENT_LITE descendant; any other method throws.
                switch (deisotopeNodes.Count)
                {
                    case 0:
                        DeisoMethod = DEISO_NONE;
                        break;
                    case 1:
                        XmlElement curnode = (XmlElement)deisotopeNodes.Item(0);
                        if (curnode != null && "MaxentLite".Equals(curnode.GetAttribute("METHOD")))
                        {
                            DeisoMethod = DEISO_MAXENT_LITE;
                            XmlNodeList maxentLiteNodes = curnode.GetElementsByTagName("MAXENT_LITE");
						    if (maxentLiteNodes.Count != 1)
						    {
							    throw new ProcessingParametersException("Wrong number of MAXENT_LITE nodes in deisotope");
						    }
						    this.MaxEntLiteParameters = new MaxEntLiteParameters((XmlElement)maxentLiteNodes.Item(0));
                        }
                        else
                        {
                            throw new ProcessingParametersException("Unsupported deisotoping method");
                        }
						break;
					default:
						throw new ProcessingParametersException("Too many deisotope nodes");
				}
			}
			if (levelNode != null)
			{
				XmlNodeList threeDimNodes = levelNode.GetElementsByTagName("SELECT_3D");
				// A missing SELECT_3D sets ThreeDimParameters to null, and more than one throws.
				switch (threeDimNodes.Count)
				{
					case 0:
						this.ThreeDimParameters = null;
						break;
					case 1:
						this.ThreeDimParameters = new ThreeDimParameters((XmlElement)threeDimNodes.Item(0));
						break;
					default:
						throw new ProcessingParametersException("Too many SELECT_3D nodes");
				}
			}
		}

        /// <summary>
        /// Daughter-level mzData is not produced for this type; callers get
        /// UnsupportedOperationException instead.
        /// </summary>
        public override String GetDaughterMzDataXML(String strIndent)
        {
            throw new UnsupportedOperationException("Not supported for ESMSParameters");
        }

        /// <summary>
        /// Returns null, as GetSurveyMzML does, so no mzML text is built for ES-MS settings.
        /// </summary>
        public override String GetDaughterMzML()
        {
            return null;
        }

        /// <summary>
        /// The MaxentLite threshold and subtraction lines follow only when a MaxentLite step was
        /// parsed; with DeisoMethod 0 the method line says None.
        /// </summary>
        public override String GetSurveyMzDataXML(String strIndent)
        {
            StringBuilder xmlSb = new StringBuilder();
            xmlSb.Append(MzParameterConverter.Convert(this.ChromatogramParameters, strIndent));


            // Calibration settings are rendered with the TOF method selector.
            xmlSb.Append(MzParameterConverter.Convert(this.CalibrateParameters, strIndent, MzParameterConverter.TOF));
            xmlSb.Append(strIndent + MzDataConverter.getUserParam("Deisotope Method", DeisoMethod == DEISO_MAXENT_LITE ? "MaxentLite" : "None") + Tag.LINE_RETURN);
            if (DeisoMethod == DEISO_MAXENT_LITE)
            {
                // The threshold is formatted with the invariant culture, so its text does not vary
                // with the machine's locale.
                xmlSb.Append(strIndent + MzDataConverter.getUserParam("MaxentLite Threshold",
                                                            Convert.ToString(this.MaxEntLiteParameters.Threshold, CultureInfo.InvariantCulture)) + Tag.LINE_RETURN);
                xmlSb.Append(MzParameterConverter.Convert(this.MaxEntLiteParameters.SubtractParameters, strIndent));
            }
            return xmlSb.ToString();
        }

        public override String GetSurveyMzML()
        {
            
            return null;
        }

        public override String ToXml()
        {
            return XmlAccessor.SerializeDataContract(this);
        }

        public static ESMSParameters FromXml(string xml)
        {
            return XmlAccessor.DeserializeDataContract<ESMSParameters>(xml);
        }
    }
}
